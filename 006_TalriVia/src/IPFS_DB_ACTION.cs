/*
 * Builds one XML command section for IPFSConfig.exe describing a database operation on a
 * PORT_SERVER_DB. The operation is either a named command such as CreateTable or a request for row
 * counts of existing tables. Each section ends with a pending status, and the row-count variant is
 * tagged with the database hash code so its reply can be found in an IPFS_CONFIG_COMMANDS
 * response.
 */
namespace TalriVia {
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;



internal class IPFS_DB_ACTION: XML_TEXT_TAGLIST
{
  public const string NOT_DONE_ERROR_STR = "Not done, unknown status";
  public const string cmd_CreateDatabase = "CreateDatabase";
  public const string cmd_CreateTable = "CreateTable";
  public const string cmd_UpdateServer = "UpdateServer";
  public const string cmd_RemoveServer = "RemoveServer";

  public  DRIVERS_CONFIG.PORT_SERVER_DB db;
  public  string                        sql_db_path;  // null for normal STR data path
  public  bool                          cluster_storage_engine;



// constructors ========================================

  public IPFS_DB_ACTION(string command_str, DRIVERS_CONFIG.PORT_SERVER_DB db) : this(command_str, null, null, false, db) {}


  /// <summary>
  /// tag_pairs is read as alternating names and values, so it needs an even length. CreateDatabase
  /// sections get no Table tag.
  /// </summary>
  public IPFS_DB_ACTION(string command_str,
                        string db_path,
                        string[] tag_pairs,
                        bool cluster_storage_engine,
                        DRIVERS_CONFIG.PORT_SERVER_DB db
                       )
   : base(System.Text.Encoding.Default)
  {
    this.db = db;
    this.cluster_storage_engine = cluster_storage_engine;

    BeginSection(command_str);
    AddTag("Type", db.type.ToString());
    add_db(db, db_path);

    if (command_str != cmd_CreateDatabase)
    {
      AddTag("Table", db.table);
    }

    if (cluster_storage_engine)
    {
      AddTag("Suffix", "ENGINE=NDB");
    }

    if (tag_pairs != null)
    {
      for (int i=0; i < tag_pairs.Length; i+=2)
      {
        AddTag(tag_pairs[i], tag_pairs[i+1]);
      }
    }

    // StatusNum 1 with NOT_DONE_ERROR_STR marks the section pending; IPFS_CONFIG_COMMANDS.send
    // reads these two fields to decide between waiting and reporting an error.
    AddStatus(NOT_DONE_ERROR_STR, 1);
    EndSection();
  }


  private void add_db(DRIVERS_CONFIG.PORT_SERVER_DB db, string db_path)
  {
    // Server, login and path tags are written only for MySQL and MSSQL. sql_db_path is assigned
    // only here, so it stays null for other interface types. Database is added for every type.
    if (db.db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MySQL
     || db.db_interface_type == DRIVERS_CONFIG.PORT_SERVER_DB.INTERFACE_TYPE.MSSQL)
    {
      AddTag("DbType", db.db_interface_type.ToString());
      AddTag("SqlServer", db.sql_server);
      AddTag("UserName", db.sql_user_name);
      AddTag("PW2", Program.pw2(db.sql_user_password, true));

      if ((sql_db_path = db_path) != null)
      {
        AddTag("DatabasePath", db_path);
      }
    }
      AddTag("Database", db.database);
  }



// constructor for getting row count of existing tables ==========

  public IPFS_DB_ACTION(DRIVERS_CONFIG.PORT_SERVER_DB db) : base(System.Text.Encoding.Default)
  {
    this.db = db;
    BeginSection("GetTableCountsPreDelete");
    AddTag("FHSHashCode", db.get_db_hashcode());
    add_db(db, null);
    AddStatus(NOT_DONE_ERROR_STR, 1);
    EndSection();
  }


  public XmlNode get_GetTableCountsPreDelete_response_db(IPFS_CONFIG_COMMANDS cmd)
  {
    if (cmd              == null
     || cmd.response_node == null)
    {
      return null;
    }
    // Picks the GetTableCountsPreDelete element whose FHSHashCode equals this database's code, so
    // a response holding several such sections maps back to the right action; returns null if none
    // matches.
    return cmd.response_node.SelectSingleNode("GetTableCountsPreDelete[FHSHashCode=\""
                                               + db.get_db_hashcode()
                                               + "\"]");
  }
}
}
