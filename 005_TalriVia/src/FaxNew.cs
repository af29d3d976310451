/*
 * Collects a fax's routing fields, header text and attachment list in a dialog and submits it
 * through FaxAPI one or more times. Each row of FILE_LIST carries its CONTENT_PART in Tag:
 * LoadAttachment writes a part into a row's three columns, and the context-menu handlers change
 * the focused row's part and then redraw that row. The Send handler calls SendFax in a loop while
 * SEND_COUNT is above zero, and Cancel only raises AbortRequested while that loop runs. FAXAPI is
 * created in Load, which also fills the port list from the port config XML, and it is disposed
 * when the form closes; the CSID text carries over to later dialogs through a static field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace TalriVia {
  public partial class FaxNew : Form {
    /// <summary>
    /// Static, so one value is shared by every FaxNew instance: FormClosing writes it and Load
    /// copies it back into SEND_CSID.
    /// </summary>
    static string previous_CSID = String.Empty;
    /// <summary>
    /// Created in FaxNew_Load and disposed in FaxNew_FormClosed_1; SendFax uses it for each
    /// submission.
    /// </summary>
    FaxAPI FAXAPI;
    /// <summary>
    /// True only while BUTTON_REPEATED_SEND_Click loops; the finally block there resets both flags.
    /// </summary>
    bool SubmitInProgress = false;
    bool AbortRequested = false;

    public FaxNew() {
      InitializeComponent();
    }

    /// <summary>
    /// Builds one MESSAGE from the controls' current values, stamped with the current time, and
    /// passes it to FAXAPI. It runs once per loop pass, so a CSID auto-incremented after one send
    /// is used by the next.
    /// </summary>
    void SendFax()
    {
      int piece = 0;
      piece += FILE_LIST.Items.Count;

      // Array length equals the row count, and attachments keep list order; Send is enabled only
      // while the list has rows.
      CONTENT_PART[] attachments = new CONTENT_PART[piece];
      piece = 0;
      foreach (ListViewItem lvi in FILE_LIST.Items)
      {
        // The cast relies on LoadAttachment having set a CONTENT_PART as every row's Tag.
        attachments[piece++] = (CONTENT_PART)lvi.Tag;
      }
      {
        MESSAGE message = new MESSAGE();

        message.Schedule = DateTime.Now;
        message.RECEIVER_NAME = RECEIVER_NAME.Text;
        message.RECEIVER_ADDRESS = RECEIVER_ADDRESS.Text;
        message.SENDER_NAME = SENDER_NAME.Text;
        // Texts are passed as shown, so the placeholder "<First Available>" here and "<Default>"
        // in FAX_HEADER are sent literally.
        message.PORT_TO_USE = PORT_TO_USE.Text;
        message.FAX_COARSE_RESOLUTION = FAX_COARSE_RESOLUTION.Checked;
        message.ALLOW_DIALING_SAME_NUMBER = ALLOW_DIALING_SAME_NUMBER.Checked;

        message.CUSTOM_FAX_HEADER = FAX_HEADER.Text;
        message.SEND_CSID = SEND_CSID.Text;
        message.SUBADDRESS = SUBADDRESS.Text;
        message.FILE_LIST = attachments;
        message.SEND_ANI = SEND_ANI.Text;

        FAXAPI.SendMessage(message);
      }
    }

    /// <summary>
    /// While sending, Cancel only sets the flag; the loop sees it before the next message because
    /// its DoEvents call lets this click run.
    /// </summary>
    private void BUTTON_CANCEL_Click(object sender, EventArgs e) {
      if (SubmitInProgress) {
        AbortRequested = true;
      } else {
        Close();
      }
    }

    /// <summary>
    /// Removes every selected row; an empty list disables Send.
    /// </summary>
    private void MENUITEM_DELETE_FILE_Click(object sender, EventArgs e) {
      foreach (ListViewItem item in FILE_LIST.SelectedItems) {
        item.Remove();
      }
      if (FILE_LIST.Items.Count == 0) {
        BUTTON_SEND.Enabled = false;
      }
    }

    private void BUTTON_ADD_FILE_Click(object sender, EventArgs e) {
      OPEN_FILE_DIALOG.Title = "Add Fax File";
      // Clearing FileName drops the designer's "Add File" default so the dialog opens with an
      // empty name box.
      OPEN_FILE_DIALOG.FileName = "";
      OPEN_FILE_DIALOG.Multiselect = true;
      if (OPEN_FILE_DIALOG.ShowDialog(this) == DialogResult.OK) {
        foreach (String AddFile in OPEN_FILE_DIALOG.FileNames) {
          AddFileToMessage(AddFile);
        }
      }
      // Runs even when the dialog is cancelled, so Send stays enabled if earlier rows exist.
      if (FILE_LIST.Items.Count > 0) {
        BUTTON_SEND.Enabled = true;
      }
    }

    private void AddFileToMessage(string AddFile) {
      CONTENT_PART attachment = new CONTENT_PART();
      attachment.CURRENT_FILESPEC = AddFile;
      // Only "*" plus the upper-cased extension is kept, e.g. "C:\in\note.txt" gives "*.TXT"; text
      // files start at 88 (Letter), and other files keep CONTENT_PART's initial value.
      attachment.ORIGINAL_FILENAME = "*" + Path.GetExtension(AddFile).ToUpper();
      if (attachment.ORIGINAL_FILENAME == "*.TXT") {
        attachment.PageSizeEights = 88;
      }
      ListViewItem item = LoadAttachment(null, attachment);
      FILE_LIST.Items.Add(item);
    }

    /// <summary>
    /// With a null LVI it makes a new row of three blank subitems; otherwise it rewrites the given
    /// row in place. The Size column is set only for 88, 112 or -1, so any other value leaves the
    /// earlier text. Flags are joined, e.g. no header plus compressed gives "[No
    /// Header][Compressed]".
    /// </summary>
    private ListViewItem LoadAttachment(ListViewItem LVI, CONTENT_PART ThisAttachment) {
      if (LVI == null) {
        LVI = new ListViewItem(new string[3]);
      }

      LVI.SubItems[0].Text = ThisAttachment.CURRENT_FILESPEC;
      switch (ThisAttachment.PageSizeEights) {
        case 88:
          LVI.SubItems[1].Text = "Letter";
          break;
        case 112:
          LVI.SubItems[1].Text = "Legal";
          break;
        case -1:
          LVI.SubItems[1].Text = "Document";
          break;
        default:
          break;
      }
      LVI.SubItems[2].Text = ThisAttachment.NoDefaultHeader ? "[No Header]" : "";
      LVI.SubItems[2].Text += ThisAttachment.NoPageBreakAfter ? "[No Break]" : "";
      LVI.SubItems[2].Text += ThisAttachment.FontSizeCompressed ? "[Compressed]" : "";
      LVI.Tag = ThisAttachment;

      return LVI;
    }




    /// <summary>
    /// On any exception the error is shown and the form stays open with whatever ports were already
    /// added.
    /// </summary>
    private void FaxNew_Load(object sender, EventArgs e) {
      try {
        FAXAPI = new FaxAPI();
        XmlDocument portconfig = FAXAPI.GetPortConfig();
        PORT_TO_USE.Items.Add("<First Available>");
        // The relative path matches only BEGIN_SECTION elements that are direct children of the
        // root.
        foreach (XmlNode port in portconfig.DocumentElement.SelectNodes("BEGIN_SECTION")) {
          PORT_TO_USE.Items.Add(port.SelectSingleNode("PORT_NAME").InnerText);
        }
        // restore previous send CSID on a new Fax now form
        SEND_CSID.Text = previous_CSID;
      } catch (Exception x) {
        MessageBox.Show(x.ToString());
      }
    }

    /// <summary>
    /// Sends on the UI thread, counting SEND_COUNT down so the spinner shows how many remain: a
    /// count of 3 sends three messages as the value goes 3, 2, 1, 0. The loop stops early on abort
    /// or on the first exception, which is shown in a message box.
    /// </summary>
    private void BUTTON_REPEATED_SEND_Click(object sender, EventArgs e)
    {
      int OriginalSendCount = (int)SEND_COUNT.Value;
      try {
        DateTime next = DateTime.UtcNow.AddSeconds(1);
        SubmitInProgress = true;
        while (!AbortRequested && SEND_COUNT.Value > 0) {
          SendFax();
          if (AutoIncrementCSIDCheckBox.Checked) {
            int CSID;
            // A non-numeric CSID is left as is; "41" becomes "42" for the next message.
            if (int.TryParse(SEND_CSID.Text, out CSID)) {
              SEND_CSID.Text = (CSID + 1).ToString();
            }
          }
          // Pumps messages at most about once a second, enough to repaint and accept a Cancel
          // click.
          if (DateTime.UtcNow.Ticks > next.Ticks) {
            Application.DoEvents();
            next = DateTime.UtcNow.AddSeconds(1);
          }
          SEND_COUNT.Value--;
        }
      } catch (Exception x) {
        MessageBox.Show(x.ToString());
      } finally {
        SubmitInProgress = false;
        AbortRequested = false;
      }
      if (!KEEP_OPEN.Checked) {
        Close();
      }
      SEND_COUNT.Value = OriginalSendCount; 
    }

    /// <summary>
    /// Writes the text to FileName, replacing any existing file; the finally block closes the
    /// writer even if Write throws.
    /// </summary>
    public void WriteCoverText(string CoverText, string FileName) {
      StreamWriter writer = new StreamWriter(FileName);
      try {
        writer.Write(CoverText);
      } finally {
        writer.Close();
      }
    }

    #region ContextMenu Items

    /// <summary>
    /// Acts only on the focused row, not on every selected row, then redraws it.
    /// </summary>
    private void MENUITEM_NO_FAX_HEADER_Click(object sender, EventArgs e) {
      if (FILE_LIST.FocusedItem != null) {
        CONTENT_PART part = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
        part.NoDefaultHeader = !(part.NoDefaultHeader);
        LoadAttachment(FILE_LIST.FocusedItem, part);
      }
    }

    private void MENUITEM_NO_PAGE_BREAK_Click(object sender, EventArgs e) {
      if (FILE_LIST.FocusedItem != null) {
        CONTENT_PART part = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
        part.NoPageBreakAfter = !(part.NoPageBreakAfter);
        LoadAttachment(FILE_LIST.FocusedItem, part);
      }
    }

    private void MENUITEM_TEXT_NORMAL_Click(object sender, EventArgs e) {
      if (FILE_LIST.FocusedItem != null) {
        CONTENT_PART part = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
        part.FontSizeCompressed = false;
      }
    }

    private void MENUITEM_TEXT_COMPRESSED_Click(object sender, EventArgs e) {
      if (FILE_LIST.FocusedItem != null) {
        CONTENT_PART part = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
        part.FontSizeCompressed = !part.FontSizeCompressed;
        LoadAttachment(FILE_LIST.FocusedItem, part);
      }
    }

    /// <summary>
    /// 88 is the value LoadAttachment shows as Letter, 112 as Legal and -1 as Document.
    /// </summary>
    private void MENUITEM_PAGE_SIZE_LETTER_Click(object sender, EventArgs e) {
      if (FILE_LIST.FocusedItem != null) {
        CONTENT_PART part = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
        part.PageSizeEights = 88;
        LoadAttachment(FILE_LIST.FocusedItem, part);
      }
    }

    private void MENUITEM_PAGE_SIZE_LEGAL_Click(object sender, EventArgs e) {
      if (FILE_LIST.FocusedItem != null) {
        CONTENT_PART part = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
        part.PageSizeEights = 112;
        LoadAttachment(FILE_LIST.FocusedItem, part);
      }
    }

    private void MENUITEM_PAGE_SIZE_DOCUMENT_Click(object sender, EventArgs e) {
      if (FILE_LIST.FocusedItem != null) {
        CONTENT_PART part = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
        part.PageSizeEights = -1;
        LoadAttachment(FILE_LIST.FocusedItem, part);
      }
    }
    #endregion

    /// <summary>
    /// Syncs the check marks with the focused row's part before the menu shows. Compressed font is
    /// enabled only for "*.TXT" parts; page-size checks are cleared first, so a value other than
    /// 88, 112 or -1 leaves none checked.
    /// </summary>
    private void CONTEXTMENU_FILE_LIST_Opening(object sender, System.ComponentModel.CancelEventArgs e) {
      if (FILE_LIST.FocusedItem != null) {
        CONTENT_PART part = (CONTENT_PART)FILE_LIST.FocusedItem.Tag;
        if (part.ORIGINAL_FILENAME == "*.TXT") {
          MENUITEM_TEXT_COMPRESSED.Enabled = true;
          if (part.FontSizeCompressed) {
            MENUITEM_TEXT_COMPRESSED.Checked = true;
          } else {
            MENUITEM_TEXT_COMPRESSED.Checked = false;
          }
        } else {
          MENUITEM_TEXT_COMPRESSED.Enabled = false;
        }
        MENUITEM_NO_FAX_HEADER.Checked = part.NoDefaultHeader;
        MENUITEM_NO_PAGE_BREAK.Checked = part.NoPageBreakAfter;
        MENUITEM_PAGE_SIZE_LEGAL.Checked = false;
        MENUITEM_PAGE_SIZE_LETTER.Checked = false;
        MENUITEM_PAGE_SIZE_DOCUMENT.Checked = false;
        switch (part.PageSizeEights) {
          case 88:
            MENUITEM_PAGE_SIZE_LETTER.Checked = true;
            break;
          case 112:
            MENUITEM_PAGE_SIZE_LEGAL.Checked = true;
            break;
          case -1:
            MENUITEM_PAGE_SIZE_DOCUMENT.Checked = true;
            break;
          default:
            break;
        }
      } else {
        // With no focused row, only the compressed item changes; the others keep their last state.
        MENUITEM_TEXT_COMPRESSED.Enabled = false;
      }
    }

    private void BUTTON_ADD_TEXT_Click(object sender, EventArgs e) {
      AddText addText = new AddText();
      if (addText.ShowDialog() == DialogResult.OK) {
        // The .txt extension makes AddFileToMessage treat the text as a text file, giving Letter
        // size and the compressed-font option.
        string TmpPath = Path.ChangeExtension(Path.GetTempFileName(), ".txt");
        using (StreamWriter writer = new StreamWriter(TmpPath)) {
          writer.Write(addText.TEXT.Text);
        }
        // The using block has already closed the writer, so the file is complete before it is
        // listed.
        AddFileToMessage(TmpPath);
      }
      if (FILE_LIST.Items.Count > 0) {
        BUTTON_SEND.Enabled = true;
      }
    }

    /// <summary>
    /// Any error from Dispose is swallowed so closing goes on, including when Load failed before
    /// FAXAPI was set.
    /// </summary>
    private void FaxNew_FormClosed_1(object sender, FormClosedEventArgs e) {
      try {
        FAXAPI.Dispose();
      } catch {
      }
    }

    private void FaxNew_FormClosing(object sender, FormClosingEventArgs e) {
      // save send CSID between uses of the Fax New form
      previous_CSID = this.SEND_CSID.Text;      
    }

    /// <summary>
    /// Turning auto-increment on fills an empty CSID with "1". Non-integer text shows an error and
    /// unchecks the box, which raises this handler again with Checked false, so that second call
    /// does nothing.
    /// </summary>
    private void AutoIncrementCSIDCheckBox_CheckedChanged(object sender, EventArgs e) {
      if (AutoIncrementCSIDCheckBox.Checked) {
        if (SEND_CSID.Text.Length == 0) {
          SEND_CSID.Text = "1";
        } else {
          int CSID;
          if (!int.TryParse(SEND_CSID.Text, out CSID)) {
            MessageBox.Show(this, "The CSID field must contain a numeric value!", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            AutoIncrementCSIDCheckBox.Checked = false;
            SEND_CSID.Focus();
          }
        }
      }
    }
  }
}
