/*
 * Base user control whose overridable enter and leave handlers do nothing and whose leave check
 * returns true unless overridden.
 */
using System;
using System.Windows.Forms;

namespace TalriVia
{
    public class SETUP_USER_CONTROL:UserControl
    {

        public virtual void control_enter(object sender, EventArgs e)
        {
        }

        public virtual void control_leave(object sender, EventArgs e)
        {
        }

        public virtual bool is_page_ok_to_leave()
        {
            return true;
        }
    }

}
