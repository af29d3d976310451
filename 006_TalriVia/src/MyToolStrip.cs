/*
 * A ToolStrip that paints a cached white-to-grey vertical gradient behind its items and clips
 * normal painting to a region one pixel narrower and two pixels shorter than the control; both
 * cached GDI objects are released on dispose.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace TalriVia
{
    public class MyToolStrip : ToolStrip
    {
        LinearGradientBrush _brush1 = null;
        System.Drawing.Region _region = null;
        Size _pb_size;

        protected override void OnPaint(PaintEventArgs e)
        {
            // The clip region is rebuilt only when the DisplayRectangle size changes, and the old
            // region is disposed before it is replaced.
            if (_pb_size != this.DisplayRectangle.Size)
            {
                _pb_size = this.DisplayRectangle.Size;
                if (_region != null)
                    _region.Dispose();

                _region = new System.Drawing.Region(new Rectangle(0, 0, this.Width - 1, this.Height - 2));
            }
            e.Graphics.Clip = _region;
            base.OnPaint(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (_brush1 == null)
            {
                System.Drawing.Drawing2D.Blend blend = new System.Drawing.Drawing2D.Blend();
                _brush1 = new LinearGradientBrush(e.ClipRectangle, System.Drawing.Color.White,
                    System.Drawing.Color.Black, LinearGradientMode.Vertical);
                blend.Positions = new float[] { 0.0F, 0.5F, 0.9F, 1.0F };
                // Factors give the share of black at each position, so the top stays white and the
                // bottom edge reaches 0.33, a light grey.
                blend.Factors = new float[] { 0.0F, 0.13F, 0.23F, 0.33F };
                _brush1.Blend = blend;
            }
            e.Graphics.FillRectangle(_brush1, e.ClipRectangle);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (_brush1 != null))
            {
                _brush1.Dispose();
                _brush1 = null;
            }
            if (_region != null)
            {
                _region.Dispose();
                _region = null;
            }
            base.Dispose(disposing);
        }
    }
}
