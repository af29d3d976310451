/*
 * Runs a batch of database setup commands through the external IPFSConfig.exe and reports failures
 * to the user. The inherited tag list is written to a timestamped XML file in the debug directory,
 * and the tool is started with that file as its /COMMAND argument. After each wait the same file
 * is reloaded and kept in response_node for callers to query. While this runs, the parent form is
 * disabled and the wait cursor shown; both are restored whether or not an exception occurs.
 */
namespace TalriVia {
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Xml;


internal class IPFS_CONFIG_COMMANDS: XML_TEXT_TAGLIST
{
  /// <summary>
  /// May be null; every use is guarded, and message boxes then open with no owner.
  /// </summary>
  private Form parent_form;

  public XmlNode response_node;


  public IPFS_CONFIG_COMMANDS(Form parent_form) : base(Encoding.UTF8)
  {
    this.parent_form = parent_form;
    AddUTF8Header(null);
  }




  private bool parent_form_Enabled
  {
    set
    {
      if (parent_form != null)
      {
        parent_form.Enabled = value;
      }
    }
  }




  /// <summary>
  /// Returns false on any reported error, a declined wait or an exception. The user may extend the
  /// wait in further steps of timeout_ms while the tool is still running.
  /// </summary>
  public bool send(int timeout_ms)
  {
    bool result = true;

    Application.UseWaitCursor = true;
    parent_form_Enabled       = false;

    // Lets the disabled form and the wait cursor repaint before the blocking work starts.
    Application.DoEvents();
    try
    {
      string fn = Path.Combine(Program.get_debug_dir(),
                               "Database setup[" + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") + "].xml");
      
      using (FileStream f = new FileStream(fn, FileMode.Create))
      {
        WriteTo(f);
        f.Close();
      }

      string exe_path = Path.Combine(Program.get_install_dir(), "IPFSConfig.exe");
      using (Process p = Process.Start(exe_path, "/COMMAND=\"" + fn + "\""))
      {
        while (true)
        {
          bool continue_wait = false;

          p.WaitForExit(timeout_ms);

          XmlDocument doc = new XmlDocument();
          try
          {
            doc.Load(fn);
          }
          catch
          {
            // A first read failure gets one retry after 500 ms; a second failure is caught below
            // and makes send return false.
            System.Threading.Thread.Sleep(500);
            doc.Load(fn);
          }
          response_node = doc.DocumentElement;

          string err_str = null;
          string cmd     = null;
          string obj     = null;

          foreach (XmlNode node in response_node.SelectNodes("*"))
          {
            // A missing StatusNum reads as -1 and so counts as a failure. The loop keeps scanning
            // past elements still showing NOT_DONE_ERROR_STR and stops at the first other status,
            // so a real error takes precedence over pending ones.
            int status = XmlDoc.GetElementInt(node, "StatusNum", -1);
            if (status != 0)
            {
              cmd     = node.Name;
              switch (cmd)
              {
                case "CreateDatabase": obj =  XmlDoc.GetElementText(node, "Database"); break;
                case "CreateTable"   : obj =  XmlDoc.GetElementText(node, "Table"   ); break;
                default              : obj = null;                                      break;
              }

              err_str = XmlDoc.GetElementText(node, "Status");
              if (err_str != IPFS_DB_ACTION.NOT_DONE_ERROR_STR)
              {
                break;
              }
            }
          }

          if (err_str != null)
          {
            // TopMost is raised while the message box is shown, then put back to its saved value.
            bool saved_top_most = false;
            if (parent_form != null)
            {
              saved_top_most = parent_form.TopMost;
              parent_form.TopMost = true;
            }

            // A pending status after the tool has exited means the command never completed, so it
            // is reported as an error instead of offering more waiting.
            if (err_str != IPFS_DB_ACTION.NOT_DONE_ERROR_STR
             || p.HasExited)
            {
              StringBuilder sb = new StringBuilder("An error occurred while processing this command:\r\n\r\n");
              sb.Append(cmd);
              if (obj != null)
              {
                sb.Append(", ");
                sb.Append(obj);
              }
              sb.Append("\r\n\r\n");
              sb.Append(err_str);
              MessageBox.Show(parent_form, sb.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
              result = false;
            }
            else if (MessageBox.Show(parent_form,
                                    "This operation is taking a long time but is still active.\r\n\r\nContinue waiting?",
                                    "Database",
                                    MessageBoxButtons.YesNo,
                                    MessageBoxIcon.Warning
                                   )
                     == DialogResult.Yes
                    )
            {
              Application.DoEvents();
              continue_wait = true;
            }
            else
            {
              result = false;
            }

            if (parent_form != null)
            {
              parent_form.TopMost = saved_top_most;
            }
          }

          // Only a Yes to the wait prompt loops back to WaitForExit; every other path leaves after
          // one pass.
          if (!continue_wait)
          {
            break;
          }
        }
      }
    }
    catch (Exception ex)
    {
      result = false;
      FaxExceptionDialog.ShowDialog(ex);
    }

    parent_form_Enabled = true;
    Application.UseWaitCursor = false;
    Application.DoEvents();
    return result;
  }
}
}
