/*
 * Public fields with no methods or checks hold a form's size, position and window state, an
 * install flag, output options and two paths.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
    public class BOS_MAN_SETUP_SETTINGS
    {
        public System.Drawing.Size form_size;
        public System.Drawing.Point form_location;
        public System.Windows.Forms.FormWindowState form_window_state;

        public bool install_boston_msi;

        public bool verbose_output;
        public bool xml_output;

        /// <summary>
        /// Both paths stay null until assigned, and nothing here checks them.
        /// </summary>
        public string boston_msi_path;
        public string boston_path;

    }
    
}
