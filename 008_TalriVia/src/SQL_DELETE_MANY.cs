/******************************************************************
 @doc
 @module SqlDeleteMany.cs | Implementation of the <c SQL_DELETE_MANY> class.

 @head3 List of Classes: |
 @index class | SQL_DELETE_MANY
**********************************************************************/

namespace TalriVia
{
	/// <summary>
	/// Builds several DELETE statements into one text in m_sb, joined by semicolons, so they can
	/// run as a single batch.
	/// </summary>
	public class SQL_DELETE_MANY : DATABASE_DELETE_MANY
	{
		public override void delete (string table_name, string where_str)
		{
			// The separator goes only between statements, so the text never starts or ends with a
			// semicolon.
			if (m_sb.Length > 0)
				m_sb.Append (';');
			m_sb.Append ("DELETE FROM ");
			m_sb.Append (table_name);
			// Unlike SQL_MODIFY_MANY, WHERE is always written here, so where_str must hold a
			// condition.
			m_sb.Append (" WHERE ");
			m_sb.Append (where_str);
		}
	}
}
