/* Stand-in for the native SHOW debug output DLL (show.dll) of 009 SHOW_IMPORTS: writes the debug
   text to the console (stdout, with an optional capture file) or to the file it is opened with. */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <string.h>
#include <time.h>
#include <sys/time.h>
#include <pthread.h>

/* SHOW_TYPE_AND_MODE, SHOW_OUTPUT_CONSOLE_MODE, SHOW_OUTPUT_FILE_MODE (009 fb_defs.cs) */
#define SHOW_OUTPUT_TYPE_MASK            15u
#define SHOW_OUTPUT_TYPE_CONSOLE         0u
#define SHOW_OUTPUT_TYPE_NONE            15u
#define SHOW_OUTPUT_DISPLAY_DATE_MASK    16u
#define SHOW_OUTPUT_DISPLAY_TIME_MASK    32u
#define OPEN_CAPTURE_FILE_MASK           (1u << 3)
#define FLUSH_AFTER_EACH_WRITE_MASK      (1u << 0)
#define OVERWRITE_CAPTURE_FILE_MASK      (1u << 2)

#define SHOW_ERROR_CANT_OPEN_FILE        0x01000304u  /* GENERIC_MSG_CLASS.NOT_LOADED */

typedef struct {              /* SHOW_OUTPUT_FILE_PARAMS */
  uint16_t mode;
  const char *file_name_ptr;
} SHOW_OUTPUT_FILE_PARAMS;

typedef struct {              /* SHOW_OUTPUT_CONSOLE_PARAMS */
  uint16_t mode;
  const char *console_title;
  uint32_t buffer_size;
  SHOW_OUTPUT_FILE_PARAMS *sofp_ptr;
} SHOW_OUTPUT_CONSOLE_PARAMS;

typedef struct {
  uint32_t type_and_mode;
  int to_console;
  FILE *file;
  int flush_each_write;
  int at_line_start;
  pthread_mutex_t lock;
} SHOW;

static FILE *open_file(const SHOW_OUTPUT_FILE_PARAMS *p)
{
  if (p == NULL || p->file_name_ptr == NULL || p->file_name_ptr[0] == 0)
    return NULL;
  return fopen(p->file_name_ptr, (p->mode & OVERWRITE_CAPTURE_FILE_MASK) ? "w" : "a");
}

uint32_t SHOW_OPEN(uint32_t type_and_mode, void *params, SHOW **show_handle, uint32_t ring3_buffer_size,
                   void *ring3_name_ptr, int ring3_name_length, void *title_ptr, int max_line_length, void *reserved_ptr)
{
  SHOW *show;
  pthread_mutexattr_t attr;

  *show_handle = NULL;
  if ((type_and_mode & SHOW_OUTPUT_TYPE_MASK) == SHOW_OUTPUT_TYPE_NONE)
    return 0;
  show = calloc(1, sizeof(SHOW));
  show->type_and_mode = type_and_mode;
  show->at_line_start = 1;
  if ((type_and_mode & SHOW_OUTPUT_TYPE_MASK) == SHOW_OUTPUT_TYPE_CONSOLE) {
    SHOW_OUTPUT_CONSOLE_PARAMS *cp = params;
    show->to_console = 1;
    if (cp != NULL && (cp->mode & OPEN_CAPTURE_FILE_MASK) && cp->sofp_ptr != NULL) {
      show->file = open_file(cp->sofp_ptr);
      show->flush_each_write = (cp->sofp_ptr->mode & FLUSH_AFTER_EACH_WRITE_MASK) != 0;
    }
  } else {
    SHOW_OUTPUT_FILE_PARAMS *fp = params;
    if ((show->file = open_file(fp)) == NULL) {
      free(show);
      return SHOW_ERROR_CANT_OPEN_FILE;
    }
    show->flush_each_write = (fp->mode & FLUSH_AFTER_EACH_WRITE_MASK) != 0;
  }
  pthread_mutexattr_init(&attr);
  pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
  pthread_mutex_init(&show->lock, &attr);
  *show_handle = show;
  return 0;
}

static void out(SHOW *show, const char *s, size_t n)
{
  if (show->to_console) {
    fwrite(s, 1, n, stdout);
    fflush(stdout);
  }
  if (show->file != NULL) {
    fwrite(s, 1, n, show->file);
    if (show->flush_each_write)
      fflush(show->file);
  }
}

/* A new line starts with the date and/or time when the mode asks for them. */
static void line_header(SHOW *show)
{
  char buf[64];
  size_t n = 0;
  struct timeval tv;
  struct tm tm;

  show->at_line_start = 0;
  if ((show->type_and_mode & (SHOW_OUTPUT_DISPLAY_DATE_MASK | SHOW_OUTPUT_DISPLAY_TIME_MASK)) == 0)
    return;
  gettimeofday(&tv, NULL);
  localtime_r(&tv.tv_sec, &tm);
  if (show->type_and_mode & SHOW_OUTPUT_DISPLAY_DATE_MASK)
    n += strftime(buf + n, sizeof(buf) - n, "%Y-%m-%d ", &tm);
  if (show->type_and_mode & SHOW_OUTPUT_DISPLAY_TIME_MASK) {
    n += strftime(buf + n, sizeof(buf) - n, "%H:%M:%S", &tm);
    n += snprintf(buf + n, sizeof(buf) - n, ".%03d ", (int)(tv.tv_usec / 1000));
  }
  out(show, buf, n);
}

void SHOW_STRING(SHOW *show, const char *str)
{
  if (show == NULL || str == NULL)
    return;
  pthread_mutex_lock(&show->lock);
  if (show->at_line_start && str[0] != 0)
    line_header(show);
  out(show, str, strlen(str));
  pthread_mutex_unlock(&show->lock);
}

void SHOW_CR_LF(SHOW *show)
{
  if (show == NULL)
    return;
  pthread_mutex_lock(&show->lock);
  out(show, "\n", 1);
  show->at_line_start = 1;
  pthread_mutex_unlock(&show->lock);
}

void SHOW_START_MULTI_CALL_OUTPUT(SHOW *show)
{
  if (show != NULL)
    pthread_mutex_lock(&show->lock);
}

void SHOW_END_MULTI_CALL_OUTPUT(SHOW *show)
{
  if (show != NULL)
    pthread_mutex_unlock(&show->lock);
}

/* The output type stays the one the channel was opened with; the mode bits change. */
void SHOW_CHANGE_MODE(SHOW *show, uint32_t type_and_mode)
{
  if (show == NULL)
    return;
  pthread_mutex_lock(&show->lock);
  show->type_and_mode = (show->type_and_mode & SHOW_OUTPUT_TYPE_MASK) | (type_and_mode & ~SHOW_OUTPUT_TYPE_MASK);
  pthread_mutex_unlock(&show->lock);
}

void SHOW_CLOSE(SHOW *show)
{
  if (show == NULL)
    return;
  if (show->file != NULL)
    fclose(show->file);
  pthread_mutex_destroy(&show->lock);
  free(show);
}
