/*
 * Collects DELETE statements into one string, joined by "; " and returned by get_str. For example,
 * delete("a","x=1") then delete("b","y=2") gives "DELETE FROM a WHERE x=1; DELETE FROM b WHERE
 * y=2".
 */
using System.Text;

namespace TalriVia
{
    public abstract class DATABASE_DELETE_MANY
    {
        protected StringBuilder m_sb;

        public abstract void delete(string table_name, string where_str);

        public DATABASE_DELETE_MANY()
        {
            m_sb = new StringBuilder(2048);
        }

        public string get_str()
        {
            return m_sb.ToString();
        }
    }

    public class OLEDB_DELETE_MANY : DATABASE_DELETE_MANY
    {
        public override void delete(string table_name, string where_str)
        {
            // The separator goes only between statements, never before the first.
            if (m_sb.Length > 0)
                m_sb.Append("; ");
            m_sb.Append("DELETE FROM ");
            m_sb.Append(table_name);
            m_sb.Append(" WHERE ");
            m_sb.Append(where_str);
        }
    }
}
