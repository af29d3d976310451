/*
 * Collects several INSERT statements into one semicolon-separated command string, read back with
 * get_str and run by a database utility in one call. The SQL variant appends SELECT
 * SCOPE_IDENTITY() after each insert unless it was built in no_identity_column mode. The OLE DB
 * variant accepts only that no-identity mode and throws NotSupportedException otherwise.
 */
using System;
using System.Text;

namespace TalriVia
{
    public abstract class DATABASE_ADD_MANY
    {
        protected StringBuilder m_sb;
        protected bool m_no_identity_column;

        public abstract void add(string table_name, string[] columns, string[] values);

        public DATABASE_ADD_MANY()
            : this(false)
        {
        }

        public DATABASE_ADD_MANY(bool no_identity_column)
        {
            m_sb = new StringBuilder(2048);
            m_no_identity_column = no_identity_column;
        }

        public string get_str()
        {
            return m_sb.ToString();
        }
    }

    public class SQL_ADD_MANY : DATABASE_ADD_MANY
    {
        public SQL_ADD_MANY()
            : base()
        {
        }

        public SQL_ADD_MANY(bool no_identity_column)
            : base(no_identity_column)
        {
        }

        public override void add(string table_name, string[] columns, string[] values)
        {
            if (m_sb.Length > 0)
                m_sb.Append(';');
            m_sb.Append("INSERT INTO ");
            m_sb.Append(table_name);
            m_sb.Append(" (");
            m_sb.Append(String.Join(",", columns));
            m_sb.Append(") VALUES (");
            m_sb.Append(String.Join(",", values));
            // Example: with identities, two add("T", {"a"}, {"1"}) calls give "INSERT INTO T (a)
            // VALUES (1);SELECT SCOPE_IDENTITY();INSERT INTO T (a) VALUES (1);SELECT
            // SCOPE_IDENTITY()".
            m_sb.Append(m_no_identity_column ? ")" : ");SELECT SCOPE_IDENTITY()");
        }
    }

    public class OLEDB_ADD_MANY : SQL_ADD_MANY
    {
        public OLEDB_ADD_MANY(bool no_identity_column) 
            : base(no_identity_column)
        {
            if (!no_identity_column)
                throw new NotSupportedException();
        }
    }
}
