using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;

namespace TalriVia
{
    internal class PORT_SERVER_BACKUP : IDisposable
	{
        public enum FILE_TYPE { ConSrvXml, PortSrvXml, QueSrvXml, DbSrvXml, HttpProxXml, AppConfigXml, GlobalXml, RootRegistry, NewHttpProxXml };
        FHS_ZIP zip = null;
		bool     create;
		XmlDocument contents_xml_doc = null;
        string       zip_archive_filename;

        public PORT_SERVER_BACKUP(string zip_archive_filename, bool create)
        {
            this.zip_archive_filename = zip_archive_filename;

            if (!create)
                zip = new FHS_ZIP(zip_archive_filename, FileMode.Open, FileAccess.Read);
            else
                zip = new FHS_ZIP(zip_archive_filename, FileMode.Create, FileAccess.ReadWrite);

            contents_xml_doc = new XmlDocument();

			// The assignment is deliberate: it stores the mode and branches on it in one step.
			// Only a new archive gets its table of contents seeded here.
			if (this.create = create)
			{
				contents_xml_doc.LoadXml("<Contents />");
				add_TOC_info("BackupDateTime", DateTime.Now.ToString());
				add_TOC_info("BackupVersion", 6.ToString());
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
                add_TOC_info("FileVersion", fvi.FileVersion);
                string str = Program.get_install_dir();

                // Trailing backslash is dropped, so a stored "C:\Fax\" becomes "C:\Fax".
                if (str.EndsWith("\\")) str = str.Substring(0, str.Length - 1);

                add_TOC_info("InstallDir", str);
                XmlDocument ctrl_xml_doc = new XmlDocument();
                ctrl_xml_doc.Load(LDR_UTIL.get_Global_xml_filename());
                add_xml_doc_and_TOC(ctrl_xml_doc, "Global.xml", FILE_TYPE.GlobalXml);
			}
		}

        public void add_xml_doc_and_TOC(XmlDocument xml_doc, string filename, FILE_TYPE type)
        {
            // A null document adds neither a TOC entry nor a zip entry.
            if (xml_doc != null)
            {
                XmlNode element = add_TOC_info("File", filename);
                XmlDoc.AddAttribute(element, "Type", type.ToString());
                add_xml_doc(xml_doc, filename);
            }
        }

		public XmlNode add_TOC_info(string name, string value)
		{
			return XmlDoc.AddElement(contents_xml_doc.DocumentElement, name, value);
		}

		public void add_xml_doc(XmlDocument xml_doc, string filename)
		{
            zip.copy_to_zip(filename, xml_doc, true);
		}

		public void flush()
		{
            // Contents.xml is written last so that it lists every entry added before it, and flush
            // then closes the archive, so nothing can be added after it.
            add_xml_doc(contents_xml_doc, "Contents.xml");
			Dispose();
		}

        public string Comment { get { return XmlDoc.GetElementText(contents_xml_doc.DocumentElement, "Comment"); } set { add_TOC_info("Comment", value); } }
        /// <summary>
        /// Opening an existing archive leaves the root of the contents document empty until
        /// get_contents runs, so this loads it on first use; a backup with no BackupVersion element
        /// reads as version 1.
        /// </summary>
        public int BackupVersion { get { if (contents_xml_doc.DocumentElement == null) get_contents(); return XmlDoc.GetElementInt(contents_xml_doc.DocumentElement, "BackupVersion", 1); } }

        /// <summary>
        /// Returns null when no File entry carries that Type; if several match, the first one wins.
        /// </summary>
        public string get_file_name(FILE_TYPE type) { XmlNode elem = contents_xml_doc.DocumentElement.SelectSingleNode("File[@Type='" + type.ToString() + "']"); return elem == null ? null : elem.InnerText; }
        public XmlDocument get_file_content(string filename) { XmlDocument xml_doc = null; using (Stream stream = zip.copy_from_zip(filename)) { xml_doc = new XmlDocument(); xml_doc.Load(stream); } return xml_doc; }

        public bool get_contents()
        {
            bool       good = false;

            try
            {
                contents_xml_doc = get_file_content("Contents.xml");
                good = true;
            }
            catch (Exception e)
            {
                // A load failure whose inner exception is an InvalidOperationException is reported
                // as an archive that is not a saved configuration; any other failure shows its
                // full details, and false is returned.
                if (e.InnerException is InvalidOperationException)
                    MessageBox.Show("The file '" + zip_archive_filename + "' is not recognized as a saved configuration file.");
                else
                    MessageBox.Show(e.Message + "\r\n\r\n" + e.ToString());
            }
            return good;
        }

        public void Dispose()
        {
			if (zip != null)
			{
				zip.Dispose();
				zip = null;
			}
		}
	}
}
