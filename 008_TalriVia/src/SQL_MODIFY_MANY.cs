/*
 * Collects UPDATE statements, separated by semicolons, into one command string read back with
 * get_str. Each modify call pairs columns and values by index as col=value, inserting the values
 * verbatim. A WHERE clause is added only when where_str is not null, so a null filter updates
 * every row. The OLE DB variant adds nothing to the SQL one.
 */
using System.Text;

namespace TalriVia
{
    public abstract class DATABASE_MODIFY_MANY
    {
        protected StringBuilder m_sb;

        public abstract void modify(string table_name, string where_str,
            string[] columns, string[] values);

        public DATABASE_MODIFY_MANY()
        {
            m_sb = new StringBuilder(2048);
        }

        public string get_str()
        {
            return m_sb.ToString();
        }
    }

    public class SQL_MODIFY_MANY : DATABASE_MODIFY_MANY
    {
        public override void modify(string table_name, string where_str, string[] columns, string[] values)
        {
            if (m_sb.Length > 0)
                m_sb.Append(';');
            m_sb.Append("UPDATE ");
            m_sb.Append(table_name);
            m_sb.Append(" SET ");
            // values must have at least as many entries as columns; any extra values are ignored.
            for (int i = 0; i < columns.Length; ++i)
            {
                if (i > 0)
                    m_sb.Append(',');
                m_sb.Append(columns[i]);
                m_sb.Append('=');
                m_sb.Append(values[i]);
            }
            if (where_str != null)
            {
                m_sb.Append(" WHERE ");
                m_sb.Append(where_str);
            }
        }
    }

    public class OLEDB_MODIFY_MANY : SQL_MODIFY_MANY
    {
    }
}
