/*
 * A left-button release over the arrow strip opens the context menu below the button, and OnClick
 * drops the click from that strip. Both do nothing extra without a ContextMenuStrip.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// A button with a drop-down arrow on its right; clicking the arrow opens its ContextMenuStrip,
	/// clicking elsewhere is a plain click.
	/// </summary>
	internal class SplitButton : Button
	{
		const int arrow_width = 16;

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (ContextMenuStrip != null && e.Button == MouseButtons.Left && e.X >= Width - arrow_width)
			{
				ContextMenuStrip.Show(this, new Point(0, Height));
				return;
			}
			base.OnMouseUp(e);
		}

		protected override void OnClick(System.EventArgs e)
		{
			// Click arguments carry no position, so the cursor is mapped to client coordinates.
			Point p = PointToClient(Cursor.Position);
			if (ContextMenuStrip != null && p.X >= Width - arrow_width && p.X < Width)
				return;
			base.OnClick(e);
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);
			if (ContextMenuStrip != null)
			{
				// Centers the 8-pixel triangle in the strip: with Width 100, x = 88 and its tip is
				// at 92.
				int x = Width - arrow_width / 2 - 4, y = Height / 2 - 2;
				pevent.Graphics.FillPolygon(Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText,
					new Point[] { new Point(x, y), new Point(x + 8, y), new Point(x + 4, y + 4) });
				pevent.Graphics.DrawLine(SystemPens.ControlDark, Width - arrow_width - 2, 4, Width - arrow_width - 2, Height - 5);
			}
		}
	}
}
