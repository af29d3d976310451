/* Stand-in for the fax engine's client SDK CASFax.dll (sdkOpen, sdkClose, sdkProcessXML,
 * parse_product_key). It answers the <TAGLIST> commands of the setup program (006) and FaxAdmin
 * (005), keeps the engine's configuration, service state and fax queues in files under one folder
 * (CASFAX_DATA_DIR, else CASFaxData beside this library), and its only device is a null fax: while
 * the service runs, each call first sends every queued message that has a port. The licence check
 * refuses every key. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <libgen.h>
#include <limits.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define NQ 5
static const char *q_names[NQ] = { "Q_ID_RECEIVED", "Q_ID_RECEIVING", "Q_ID_SEND", "Q_ID_SENDING", "Q_ID_SENT" };
static const char *q_count_tags[NQ] = { "RCVD", "RCVING", "PENDING", "SENDING", "SENT" };
enum { Q_RECEIVED, Q_RECEIVING, Q_SEND, Q_SENDING, Q_SENT };

enum { SERVICE_STOPPED = 1, SERVICE_RUNNING = 4 };
#define E_REQUEST 1UL
#define E_UNKNOWN_COMMAND 2UL
#define E_NOT_FOUND 3UL
#define E_FILE 4UL
#define E_SERVICE_STOPPED 4294967295UL

/* The configuration the engine ships with: one IP fax port, no product key. */
static const char default_config[] =
	"<VALUE name=\"product key\" type=\"REG_SZ\">none</VALUE>"
	"<KEY name=\"IcanFax\">"
		"<VALUE name=\"csid\" type=\"REG_SZ\"></VALUE>"
		"<VALUE name=\"dial_prefix\" type=\"REG_SZ\"></VALUE>"
		"<VALUE name=\"order\" type=\"REG_SZ\">IPF_PORT_0001</VALUE>"
		"<KEY name=\"IPF_PORT_0001\">"
			"<VALUE name=\"mode\" type=\"REG_SZ\">fax_in,fax_out</VALUE>"
			"<VALUE name=\"fax_driver_name\" type=\"REG_SZ\">IP_FAX</VALUE>"
		"</KEY>"
	"</KEY>"
	"<KEY name=\"IP_FAX\">"
		"<VALUE name=\"csid\" type=\"REG_SZ\"></VALUE>"
		"<VALUE name=\"dial_prefix\" type=\"REG_SZ\"></VALUE>"
		"<KEY name=\"IPF_PORT_0001\"></KEY>"
	"</KEY>"
	"<KEY name=\"WLoader\">"
		"<KEY name=\"LOAD1\">"
			"<VALUE name=\"ip fax driver\" type=\"REG_SZ\">IP_Fax.dll</VALUE>"
		"</KEY>"
	"</KEY>";

/* ---- growing text buffer ---- */
typedef struct { char *s; size_t n, cap; } buf;

static void put(buf *b, const char *s, size_t n)
{
	if (b->n + n + 1 > b->cap) {
		b->cap = (b->n + n + 1) * 2;
		b->s = realloc(b->s, b->cap);
	}
	memcpy(b->s + b->n, s, n);
	b->n += n;
	b->s[b->n] = 0;
}

static void puts_(buf *b, const char *s) { put(b, s, strlen(s)); }

static void printf_(buf *b, const char *fmt, ...)
{
	char tmp[PATH_MAX + 256];
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(tmp, sizeof tmp, fmt, ap);
	va_end(ap);
	puts_(b, tmp);
}

static void put_escaped(buf *b, const char *s)
{
	for (; *s; s++) {
		if (*s == '&') puts_(b, "&amp;");
		else if (*s == '<') puts_(b, "&lt;");
		else if (*s == '>') puts_(b, "&gt;");
		else put(b, s, 1);
	}
}

/* <TAG>text</TAG>, the text escaped */
static void put_element(buf *b, const char *tag, const char *text)
{
	printf_(b, "<%s>", tag);
	put_escaped(b, text);
	printf_(b, "</%s>", tag);
}

static void put_utf8(buf *b, unsigned long cp)
{
	char c[4];
	size_t n;
	if (cp < 0x80) { c[0] = (char)cp; n = 1; }
	else if (cp < 0x800) { c[0] = (char)(0xC0 | cp >> 6); c[1] = (char)(0x80 | (cp & 0x3F)); n = 2; }
	else if (cp < 0x10000) { c[0] = (char)(0xE0 | cp >> 12); c[1] = (char)(0x80 | ((cp >> 6) & 0x3F)); c[2] = (char)(0x80 | (cp & 0x3F)); n = 3; }
	else { c[0] = (char)(0xF0 | cp >> 18); c[1] = (char)(0x80 | ((cp >> 12) & 0x3F)); c[2] = (char)(0x80 | ((cp >> 6) & 0x3F)); c[3] = (char)(0x80 | (cp & 0x3F)); n = 4; }
	put(b, c, n);
}

static char *done(buf *b) { if (!b->s) put(b, "", 0); return b->s; }

/* ---- XML: elements are found by scanning the text, entities decoded on reading ---- */
typedef struct { const char *start, *name, *inner, *inner_end, *end; size_t name_len; } elem;

/* After a comment, processing instruction, CDATA or declaration starting at p; NULL for a tag */
static const char *skip_markup(const char *p, const char *lim)
{
	const char *q = NULL;
	if (!strncmp(p, "<!--", 4)) { q = memmem(p + 4, lim - p - 4, "-->", 3); if (q) q += 3; }
	else if (!strncmp(p, "<![CDATA[", 9)) { q = memmem(p + 9, lim - p - 9, "]]>", 3); if (q) q += 3; }
	else if (!strncmp(p, "<?", 2)) { q = memmem(p + 2, lim - p - 2, "?>", 2); if (q) q += 2; }
	else if (!strncmp(p, "<!", 2)) { q = memchr(p, '>', lim - p); if (q) q += 1; }
	else return NULL;
	return q ? q : lim;
}

/* The '>' that ends the tag starting at p, quoted attribute values skipped */
static const char *tag_close(const char *p, const char *lim)
{
	char quote = 0;
	for (; p < lim; p++) {
		if (quote) { if (*p == quote) quote = 0; }
		else if (*p == '"' || *p == '\'') quote = *p;
		else if (*p == '>') return p;
	}
	return NULL;
}

/* The next element from p on, before the end tag of the parent or lim */
static int next_elem(const char *p, const char *lim, elem *e)
{
	const char *q, *gt;
	int depth = 1;
	for (;;) {
		if (!p || p >= lim || !(p = memchr(p, '<', lim - p)))
			return 0;
		if ((q = skip_markup(p, lim)) != NULL) { p = q; continue; }
		if (p[1] == '/')
			return 0;
		break;
	}
	e->start = p;
	e->name = p + 1;
	e->name_len = strcspn(e->name, " \t\r\n/>");
	if (!(gt = tag_close(p, lim)))
		return 0;
	e->inner = e->inner_end = e->end = gt + 1;
	if (gt[-1] == '/')
		return 1;
	for (q = gt + 1; q < lim && (q = memchr(q, '<', lim - q)) != NULL; q = gt + 1) {
		const char *r = skip_markup(q, lim);
		if (r) { gt = r - 1; continue; }
		if (!(gt = tag_close(q, lim)))
			return 0;
		if (q[1] == '/') {
			if (--depth == 0) { e->inner_end = q; e->end = gt + 1; return 1; }
		}
		else if (gt[-1] != '/')
			depth++;
	}
	return 0;
}

static int is(const elem *e, const char *name)
{
	return e->name_len == strlen(name) && !memcmp(e->name, name, e->name_len);
}

static char *decode(const char *s, size_t n)
{
	static const struct { const char *ent; char c; } ents[] =
		{ { "&lt;", '<' }, { "&gt;", '>' }, { "&amp;", '&' }, { "&quot;", '"' }, { "&apos;", '\'' } };
	buf b = { 0 };
	size_t i, k;
	for (i = 0; i < n; i++) {
		if (s[i] == '&') {
			for (k = 0; k < 5; k++)
				if (!strncmp(s + i, ents[k].ent, strlen(ents[k].ent)))
					break;
			if (k < 5) { put(&b, &ents[k].c, 1); i += strlen(ents[k].ent) - 1; continue; }
			if (s[i + 1] == '#') {
				char *end;
				unsigned long cp = s[i + 2] == 'x' ? strtoul(s + i + 3, &end, 16) : strtoul(s + i + 2, &end, 10);
				if (*end == ';') { put_utf8(&b, cp); i = end - s; continue; }
			}
		}
		put(&b, s + i, 1);
	}
	return done(&b);
}

static int find_child(const elem *parent, const char *name, elem *c)
{
	const char *p;
	for (p = parent->inner; next_elem(p, parent->inner_end, c); p = c->end)
		if (is(c, name))
			return 1;
	return 0;
}

/* The text of the child element, or NULL when it is missing */
static char *child_text(const elem *parent, const char *name)
{
	elem c;
	return find_child(parent, name, &c) ? decode(c.inner, c.inner_end - c.inner) : NULL;
}

static char *attr(const elem *e, const char *name)
{
	const char *p = e->name + e->name_len, *lim = e->inner, *an, *v;
	size_t alen;
	char quote;
	while (p < lim) {
		while (p < lim && strchr(" \t\r\n", *p)) p++;
		an = p;
		while (p < lim && !strchr("= \t\r\n/>", *p)) p++;
		alen = p - an;
		while (p < lim && strchr(" \t\r\n", *p)) p++;
		if (p >= lim || *p != '=')
			return NULL;
		for (p++; p < lim && strchr(" \t\r\n", *p); p++);
		if (p >= lim || (*p != '"' && *p != '\''))
			return NULL;
		quote = *p;
		v = ++p;
		if (!(p = memchr(p, quote, lim - p)))
			return NULL;
		if (alen == strlen(name) && !memcmp(an, name, alen))
			return decode(v, p - v);
		p++;
	}
	return NULL;
}

/* The registry KEY child of parent with this name attribute */
static int find_key(const elem *parent, const char *key_name, elem *k)
{
	const char *p;
	for (p = parent->inner; next_elem(p, parent->inner_end, k); p = k->end) {
		if (is(k, "KEY")) {
			char *n = attr(k, "name");
			int match = n && !strcmp(n, key_name);
			free(n);
			if (match)
				return 1;
		}
	}
	return 0;
}

static char *reg_value(const elem *key, const char *value_name)
{
	const char *p;
	elem v;
	for (p = key->inner; next_elem(p, key->inner_end, &v); p = v.end) {
		if (is(&v, "VALUE")) {
			char *n = attr(&v, "name");
			int match = n && !strcmp(n, value_name);
			free(n);
			if (match)
				return decode(v.inner, v.inner_end - v.inner);
		}
	}
	return NULL;
}

/* ---- files under the data folder ---- */
static char data_dir[PATH_MAX];
static char msg[PATH_MAX + 256];	/* STATUS text of a failed command */

static unsigned long fail(unsigned long num, const char *fmt, ...)
{
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(msg, sizeof msg, fmt, ap);
	va_end(ap);
	return num;
}

static const char *path(const char *fmt, ...)
{
	static char p[4][2 * PATH_MAX + 2];
	static int i;
	char rel[PATH_MAX];
	va_list ap;
	va_start(ap, fmt);
	vsnprintf(rel, sizeof rel, fmt, ap);
	va_end(ap);
	i = (i + 1) % 4;
	snprintf(p[i], sizeof p[i], "%s/%s", data_dir, rel);
	return p[i];
}

static char *read_file(const char *fn)
{
	FILE *f = fopen(fn, "rb");
	buf b = { 0 };
	char tmp[8192];
	size_t n;
	if (!f)
		return NULL;
	while ((n = fread(tmp, 1, sizeof tmp, f)) > 0)
		put(&b, tmp, n);
	fclose(f);
	return done(&b);
}

static int write_file(const char *fn, const char *s)
{
	char tmp[PATH_MAX + 80];
	FILE *f;
	snprintf(tmp, sizeof tmp, "%s.tmp", fn);
	if (!(f = fopen(tmp, "wb")))
		return -1;
	fputs(s, f);
	if (fclose(f) != 0)
		return -1;
	return rename(tmp, fn);
}

static int copy_file(const char *from, const char *to)
{
	FILE *in = fopen(from, "rb"), *out;
	char tmp[8192];
	size_t n;
	int rc = 0;
	if (!in)
		return -1;
	if (!(out = fopen(to, "wb"))) { fclose(in); return -1; }
	while ((n = fread(tmp, 1, sizeof tmp, in)) > 0)
		if (fwrite(tmp, 1, n, out) != n) { rc = -1; break; }
	fclose(in);
	if (fclose(out) != 0)
		rc = -1;
	return rc;
}

static void remove_dir(const char *dir)
{
	DIR *d = opendir(dir);
	struct dirent *de;
	char fn[PATH_MAX + 300];
	if (d) {
		while ((de = readdir(d)) != NULL) {
			if (strcmp(de->d_name, ".") && strcmp(de->d_name, "..")) {
				snprintf(fn, sizeof fn, "%s/%s", dir, de->d_name);
				unlink(fn);
			}
		}
		closedir(d);
	}
	rmdir(dir);
}

/* ---- engine state: service state, next message handle, queue change counts ---- */
static struct { long service, next_handle, change[NQ]; } st;

static void load_state(void)
{
	FILE *f = fopen(path("state"), "r");
	st.service = SERVICE_STOPPED;
	st.next_handle = 1;
	memset(st.change, 0, sizeof st.change);
	if (f) {
		if (fscanf(f, "service=%ld next_handle=%ld changes=%ld %ld %ld %ld %ld", &st.service,
			&st.next_handle, &st.change[0], &st.change[1], &st.change[2], &st.change[3], &st.change[4]) != 7)
			st.service = SERVICE_STOPPED;
		fclose(f);
	}
}

static void save_state(void)
{
	char s[256];
	snprintf(s, sizeof s, "service=%ld\nnext_handle=%ld\nchanges=%ld %ld %ld %ld %ld\n", st.service,
		st.next_handle, st.change[0], st.change[1], st.change[2], st.change[3], st.change[4]);
	write_file(path("state"), s);
}

/* The stored configuration (the registry's KEY and VALUE elements), or the shipped one */
static char *load_config(void)
{
	char *file = read_file(path("config.xml"));
	elem root;
	char *inner;
	if (!file)
		return strdup(default_config);
	inner = next_elem(file, file + strlen(file), &root) ? strndup(root.inner, root.inner_end - root.inner) : strdup("");
	free(file);
	return inner;
}

/* ---- fax queues: one folder per message, holding entry.xml (its BEGIN_SECTION) and its files ---- */
static int cmp_str(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

static int list_queue(int q, char ***names)
{
	DIR *d = opendir(path("queues/%s", q_names[q]));
	struct dirent *de;
	struct stat sb;
	int n = 0;
	*names = NULL;
	if (!d)
		return 0;
	while ((de = readdir(d)) != NULL) {
		if (de->d_name[0] != '.' && stat(path("queues/%s/%s/entry.xml", q_names[q], de->d_name), &sb) == 0) {
			*names = realloc(*names, (n + 1) * sizeof **names);
			(*names)[n++] = strdup(de->d_name);
		}
	}
	closedir(d);
	qsort(*names, n, sizeof **names, cmp_str);
	return n;
}

static void free_names(char **names, int n)
{
	while (n > 0)
		free(names[--n]);
	free(names);
}

/* The queue holding the message, or -1 */
static int find_message(const char *handle)
{
	struct stat sb;
	int q;
	if (!handle || !*handle || handle[0] == '.' || strchr(handle, '/'))
		return -1;
	for (q = 0; q < NQ; q++)
		if (stat(path("queues/%s/%s/entry.xml", q_names[q], handle), &sb) == 0)
			return q;
	return -1;
}

/* Adds the result fields to the message's entry and moves it to the SENT queue */
static int complete_message(int q, const char *handle, const char *fields)
{
	char *entry = read_file(path("queues/%s/%s/entry.xml", q_names[q], handle));
	buf b = { 0 };
	elem e;
	int rc = -1;
	if (entry && next_elem(entry, entry + strlen(entry), &e) && e.inner_end < e.end) {
		put(&b, e.start, e.inner_end - e.start);
		puts_(&b, fields);
		put(&b, e.inner_end, e.end - e.inner_end);
		if (write_file(path("queues/%s/%s/entry.xml", q_names[q], handle), b.s) == 0 &&
			rename(path("queues/%s/%s", q_names[q], handle), path("queues/%s/%s", q_names[Q_SENT], handle)) == 0) {
			st.change[q]++;
			st.change[Q_SENT]++;
			rc = 0;
		}
	}
	free(entry);
	free(b.s);
	return rc;
}

/* A port of the configuration that sends (mode fax_out): the one asked for, else the first */
static char *pick_port(const char *port_to_use)
{
	char *cfg = load_config(), *found = NULL;
	elem root = { 0 }, icanfax, port;
	const char *p;
	root.inner = cfg;
	root.inner_end = cfg + strlen(cfg);
	if (find_key(&root, "IcanFax", &icanfax)) {
		for (p = icanfax.inner; !found && next_elem(p, icanfax.inner_end, &port); p = port.end) {
			char *name = is(&port, "KEY") ? attr(&port, "name") : NULL;
			char *mode = name ? reg_value(&port, "mode") : NULL;
			if (name && mode && strstr(mode, "fax_out") && (!port_to_use || !*port_to_use || !strcmp(port_to_use, name)))
				found = strdup(name);
			free(name);
			free(mode);
		}
	}
	free(cfg);
	return found;
}

/* The null fax device: while the service runs, every pending message that gets a port is sent */
static void run_null_fax(void)
{
	char **names, *entry, *port_to_use, *port;
	char fields[PATH_MAX];
	elem e;
	int i, n;
	if (st.service != SERVICE_RUNNING)
		return;
	n = list_queue(Q_SEND, &names);
	for (i = 0; i < n; i++) {
		entry = read_file(path("queues/%s/%s/entry.xml", q_names[Q_SEND], names[i]));
		port_to_use = entry && next_elem(entry, entry + strlen(entry), &e) ? child_text(&e, "PORT_TO_USE") : NULL;
		if ((port = pick_port(port_to_use)) != NULL) {
			buf b = { 0 };
			put_element(&b, "PORT_USED", port);
			snprintf(fields, sizeof fields, "<START_TIME>%ld</START_TIME>%s<MESSAGE_COMPLETION_CODE>0</MESSAGE_COMPLETION_CODE>"
				"<MESSAGE_COMPLETION_CODE_STRING>Success</MESSAGE_COMPLETION_CODE_STRING>"
				"<RETRIES>0</RETRIES><NUMBER_OF_ERRORS>0</NUMBER_OF_ERRORS>", (long)time(NULL), b.s);
			complete_message(Q_SEND, names[i], fields);
			free(b.s);
			free(port);
		}
		free(port_to_use);
		free(entry);
	}
	free_names(names, n);
}

/* ---- commands: each gets the request's root and command element, adds its reply elements to
 * body, and returns the STATUS_NUM (with msg set when it is not 0) ---- */
typedef unsigned long (*command_fn)(const elem *root, const elem *cmd, buf *body);

static unsigned long read_config_settings(const elem *root, const elem *cmd, buf *body)
{
	char *cfg = load_config();
	puts_(body, cfg);
	free(cfg);
	return 0;
}

static unsigned long write_config_settings(const elem *root, const elem *cmd, buf *body)
{
	buf cfg = { 0 };
	const char *p;
	elem c;
	int rc;
	puts_(&cfg, "<TAGLIST>");
	for (p = root->inner; next_elem(p, root->inner_end, &c); p = c.end)
		if (c.start != cmd->start && !is(&c, "STATUS_NUM") && !is(&c, "STATUS"))
			put(&cfg, c.start, c.end - c.start);
	puts_(&cfg, "</TAGLIST>\n");
	rc = write_file(path("config.xml"), cfg.s);
	free(cfg.s);
	return rc == 0 ? 0 : fail(E_FILE, "Cannot write the configuration: %s", strerror(errno));
}

static unsigned long start_service(const elem *root, const elem *cmd, buf *body)
{
	st.service = SERVICE_RUNNING;
	return 0;
}

static unsigned long stop_service(const elem *root, const elem *cmd, buf *body)
{
	st.service = SERVICE_STOPPED;
	return 0;
}

static unsigned long service_auto_startup(const elem *root, const elem *cmd, buf *body)
{
	return 0;
}

static unsigned long get_service_state(const elem *root, const elem *cmd, buf *body)
{
	printf_(body, "<SERVICE_STATE_NUM>%ld</SERVICE_STATE_NUM>", st.service);
	return 0;
}

static unsigned long get_ports_info(const elem *root, const elem *cmd, buf *body)
{
	char *cfg = load_config(), *name;
	elem cfg_root = { 0 }, icanfax, port;
	const char *p;
	buf ports = { 0 };
	int n = 0;
	cfg_root.inner = cfg;
	cfg_root.inner_end = cfg + strlen(cfg);
	if (find_key(&cfg_root, "IcanFax", &icanfax)) {
		for (p = icanfax.inner; next_elem(p, icanfax.inner_end, &port); p = port.end) {
			if (is(&port, "KEY") && (name = attr(&port, "name")) != NULL) {
				puts_(&ports, "<BEGIN_SECTION>");
				put_element(&ports, "PORT_NAME", name);
				puts_(&ports, "</BEGIN_SECTION>");
				free(name);
				n++;
			}
		}
	}
	printf_(body, "<NUMBER_OF_PORTS>%d</NUMBER_OF_PORTS>", n);
	puts_(body, done(&ports));
	free(ports.s);
	free(cfg);
	return 0;
}

static unsigned long get_counts_info(const elem *root, const elem *cmd, buf *body)
{
	char **names;
	int q, n;
	for (q = 0; q < NQ; q++) {
		n = list_queue(q, &names);
		free_names(names, n);
		printf_(body, "<%s_Q_COUNT>%d</%s_Q_COUNT><%s_Q_CHANGE_COUNT>%ld</%s_Q_CHANGE_COUNT>", q_count_tags[q], n,
			q_count_tags[q], q_count_tags[q], st.change[q], q_count_tags[q]);
	}
	return 0;
}

static unsigned long get_q_entries_info(const elem *root, const elem *cmd, buf *body)
{
	char *q_id = child_text(root, "Q_ID"), **names, *entry;
	elem e;
	int q, i, n;
	for (q = 0; q < NQ && !(q_id && !strcmp(q_id, q_names[q])); q++);
	if (q == NQ) {
		fail(E_REQUEST, "Unknown Q_ID '%s'", q_id ? q_id : "");
		free(q_id);
		return E_REQUEST;
	}
	free(q_id);
	n = list_queue(q, &names);
	for (i = 0; i < n; i++) {
		entry = read_file(path("queues/%s/%s/entry.xml", q_names[q], names[i]));
		if (entry && next_elem(entry, entry + strlen(entry), &e))
			put(body, e.start, e.end - e.start);
		free(entry);
	}
	free_names(names, n);
	return 0;
}

static unsigned long send_message(const elem *root, const elem *cmd, buf *body)
{
	char handle[32], dest[64], *src, *ext;
	const char *dir, *p, *s;
	buf entry = { 0 };
	elem c, part;
	int parts = 0;
	snprintf(handle, sizeof handle, "%08ld", st.next_handle++);
	dir = path("queues/%s/%s", q_names[Q_SEND], handle);
	if (mkdir(dir, 0777) != 0)
		return fail(E_FILE, "Cannot create %s: %s", dir, strerror(errno));
	puts_(&entry, "<BEGIN_SECTION>");
	put_element(&entry, "MESSAGE_HANDLE", handle);
	for (p = cmd->end; next_elem(p, root->inner_end, &c); p = c.end) {
		if (!is(&c, "BEGIN_SECTION")) {
			put(&entry, c.start, c.end - c.start);
			continue;
		}
		/* a content part: its file is copied into the message's folder */
		src = child_text(&c, "CURRENT_FILESPEC");
		ext = src ? strrchr(src, '.') : NULL;
		snprintf(dest, sizeof dest, "%d%s", ++parts, ext && !strchr(ext, '/') ? ext : "");
		if (!src || copy_file(src, path("queues/%s/%s/%s", q_names[Q_SEND], handle, dest)) != 0) {
			fail(E_FILE, "Cannot read the file '%s': %s", src ? src : "", src ? strerror(errno) : "no CURRENT_FILESPEC");
			free(src);
			free(entry.s);
			remove_dir(path("queues/%s/%s", q_names[Q_SEND], handle));
			return E_FILE;
		}
		free(src);
		puts_(&entry, "<BEGIN_SECTION>");
		for (s = c.inner; next_elem(s, c.inner_end, &part); s = part.end)
			if (!is(&part, "CURRENT_FILESPEC"))
				put(&entry, part.start, part.end - part.start);
		put_element(&entry, "CURRENT_FILESPEC", dest);
		puts_(&entry, "</BEGIN_SECTION>");
	}
	printf_(&entry, "<ATTACHMENT_COUNT>%d</ATTACHMENT_COUNT></BEGIN_SECTION>\n", parts);
	if (write_file(path("queues/%s/%s/entry.xml", q_names[Q_SEND], handle), entry.s) != 0) {
		free(entry.s);
		remove_dir(path("queues/%s/%s", q_names[Q_SEND], handle));
		return fail(E_FILE, "Cannot write the message: %s", strerror(errno));
	}
	free(entry.s);
	st.change[Q_SEND]++;
	put_element(body, "MESSAGE_HANDLE", handle);
	return 0;
}

static unsigned long delete_message(const elem *root, const elem *cmd, buf *body)
{
	char *handle = child_text(root, "MESSAGE_HANDLE");
	int q = find_message(handle);
	if (q < 0)
		fail(E_NOT_FOUND, "Message '%s' not found", handle ? handle : "");
	else {
		remove_dir(path("queues/%s/%s", q_names[q], handle));
		st.change[q]++;
	}
	free(handle);
	return q < 0 ? E_NOT_FOUND : 0;
}

static unsigned long abort_message(const elem *root, const elem *cmd, buf *body)
{
	char *handle = child_text(root, "MESSAGE_HANDLE");
	int q = find_message(handle);
	unsigned long rc = 0;
	if (q != Q_SEND && q != Q_SENDING)
		rc = fail(E_NOT_FOUND, "Message '%s' is not waiting to be sent", handle ? handle : "");
	else if (complete_message(q, handle, "<MESSAGE_COMPLETION_CODE>1</MESSAGE_COMPLETION_CODE>"
		"<MESSAGE_COMPLETION_CODE_STRING>Aborted</MESSAGE_COMPLETION_CODE_STRING>") != 0)
		rc = fail(E_FILE, "Cannot abort message '%s': %s", handle, strerror(errno));
	free(handle);
	return rc;
}

static unsigned long get_file(const elem *root, const elem *cmd, buf *body)
{
	char *handle = child_text(root, "MESSAGE_HANDLE"), *file = child_text(root, "CURRENT_FILESPEC");
	char *dest = child_text(root, "DESTINATION_FILESPEC");
	int q = find_message(handle);
	unsigned long rc = 0;
	if (q < 0)
		rc = fail(E_NOT_FOUND, "Message '%s' not found", handle ? handle : "");
	else if (!file || !dest || copy_file(path("queues/%s/%s/%s", q_names[q], handle, basename(file)), dest) != 0)
		rc = fail(E_FILE, "Cannot copy '%s' of message '%s' to '%s': %s", file ? file : "", handle,
			dest ? dest : "", file && dest ? strerror(errno) : "file names missing");
	free(handle);
	free(file);
	free(dest);
	return rc;
}

static const struct { const char *name; command_fn fn; int needs_service; } commands[] = {
	{ "READ_CONFIG_SETTINGS", read_config_settings, 0 },
	{ "WRITE_CONFIG_SETTINGS", write_config_settings, 0 },
	{ "START_SERVICE", start_service, 0 },
	{ "STOP_SERVICE", stop_service, 0 },
	{ "SERVICE_AUTO_STARTUP", service_auto_startup, 0 },
	{ "GET_SERVICE_STATE", get_service_state, 0 },
	{ "GET_PORTS_INFO", get_ports_info, 1 },
	{ "GET_COUNTS_INFO", get_counts_info, 1 },
	{ "GET_Q_ENTRIES_INFO", get_q_entries_info, 1 },
	{ "SEND_MESSAGE", send_message, 1 },
	{ "DELETE_MESSAGE", delete_message, 1 },
	{ "ABORT_MESSAGE_FUNCTION", abort_message, 1 },
	{ "GET_FILE_FUNCTION", get_file, 1 },
};

/* The data folder: CASFAX_DATA_DIR, else CASFaxData beside this library; made when missing */
static int open_data_dir(void)
{
	const char *env = getenv("CASFAX_DATA_DIR");
	Dl_info info;
	char lib[PATH_MAX];
	int q;
	if (env && *env)
		snprintf(data_dir, sizeof data_dir, "%s", env);
	else {
		if (!dladdr((void *)open_data_dir, &info) || !info.dli_fname)
			return -1;
		snprintf(lib, sizeof lib, "%s", info.dli_fname);
		snprintf(data_dir, sizeof data_dir, "%s/CASFaxData", dirname(lib));
	}
	mkdir(data_dir, 0777);
	mkdir(path("queues"), 0777);
	for (q = 0; q < NQ; q++)
		mkdir(path("queues/%s", q_names[q]), 0777);
	return access(path("queues/%s", q_names[Q_SENT]), W_OK);
}

/* ---- BSTR: UTF-16 text after a 4-byte byte count, freed by the caller (Mono: free(bstr - 4)) ---- */
static char *from_bstr(const uint16_t *w)
{
	buf b = { 0 };
	uint32_t i, len = ((const uint32_t *)w)[-1] / 2;
	unsigned long cp;
	for (i = 0; i < len; i++) {
		cp = w[i];
		if (cp >= 0xD800 && cp < 0xDC00 && i + 1 < len && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
			cp = 0x10000 + ((cp - 0xD800) << 10) + (w[++i] - 0xDC00);
		put_utf8(&b, cp);
	}
	return done(&b);
}

static uint16_t *to_bstr(const char *s)
{
	static const unsigned char masks[4] = { 0x7F, 0x1F, 0x0F, 0x07 };
	size_t n = strlen(s), i, k = 0;
	uint32_t *mem = malloc(4 + (n + 1) * 2);
	uint16_t *w = (uint16_t *)(mem + 1);
	for (i = 0; i < n; i++) {
		unsigned char c = (unsigned char)s[i];
		int extra = c < 0x80 ? 0 : c < 0xE0 ? 1 : c < 0xF0 ? 2 : 3;
		unsigned long cp = c & masks[extra];
		while (extra-- > 0 && i + 1 < n)
			cp = cp << 6 | (s[++i] & 0x3F);
		if (cp >= 0x10000) {
			w[k++] = (uint16_t)(0xD800 + ((cp - 0x10000) >> 10));
			w[k++] = (uint16_t)(0xDC00 + ((cp - 0x10000) & 0x3FF));
		}
		else
			w[k++] = (uint16_t)cp;
	}
	w[k] = 0;
	mem[0] = (uint32_t)(k * 2);
	return w;
}

/* ---- exports ---- */
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static unsigned int instances;

unsigned int sdkOpen(unsigned int mode, const char *dbg_file, unsigned int dbg_size)
{
	unsigned int inst;
	pthread_mutex_lock(&lock);
	if ((inst = ++instances) == 0)
		inst = ++instances;
	pthread_mutex_unlock(&lock);
	return inst;
}

void sdkClose(unsigned int cas_instance)
{
}

uint16_t *sdkProcessXML(unsigned int cas_instance, const uint16_t *xml_cmd)
{
	char *xml = xml_cmd ? from_bstr(xml_cmd) : strdup("");
	buf body = { 0 }, reply = { 0 };
	elem root, cmd;
	unsigned long status = 0;
	size_t i;
	int fd = -1;
	uint16_t *ret;

	pthread_mutex_lock(&lock);
	msg[0] = 0;
	if (open_data_dir() != 0)
		status = fail(E_FILE, "Cannot use the data folder %s: %s", data_dir, strerror(errno));
	else if ((fd = open(path("lock"), O_RDWR | O_CREAT, 0666)) < 0 || flock(fd, LOCK_EX) != 0)
		status = fail(E_FILE, "Cannot lock %s: %s", path("lock"), strerror(errno));
	else if (!next_elem(xml, xml + strlen(xml), &root) || !next_elem(root.inner, root.inner_end, &cmd))
		status = fail(E_REQUEST, "No command in the request");
	else {
		load_state();
		run_null_fax();
		for (i = 0; i < sizeof commands / sizeof *commands && !is(&cmd, commands[i].name); i++);
		if (i == sizeof commands / sizeof *commands)
			status = fail(E_UNKNOWN_COMMAND, "Unknown command %.*s", (int)cmd.name_len, cmd.name);
		else if (commands[i].needs_service && st.service != SERVICE_RUNNING)
			status = fail(E_SERVICE_STOPPED, "The fax service is not running");
		else
			status = commands[i].fn(&root, &cmd, &body);
		save_state();
	}
	if (fd >= 0)
		close(fd);
	pthread_mutex_unlock(&lock);

	puts_(&reply, "<TAGLIST>");
	printf_(&reply, "<STATUS_NUM>%lu</STATUS_NUM>", status);
	put_element(&reply, "STATUS", status == 0 ? "Success" : msg);
	if (status == 0 && body.s)
		puts_(&reply, body.s);
	puts_(&reply, "</TAGLIST>");
	ret = to_bstr(reply.s);
	free(reply.s);
	free(body.s);
	free(xml);
	return ret;
}

/* The product key licence check: this stand-in refuses every key. */
int parse_product_key(const char *product_key, char *info_txt)
{
	return 0;
}
