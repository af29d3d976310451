using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalriVia
{
	/// <summary>
	/// The setup form's output box. The detect thread writes to it too, so every line is passed to
	/// the thread that owns the box.
	/// </summary>
	public class OUTPUT_TEXT_BOX : RichTextBox
	{
		private delegate void WRITELN_COLOR_DELEGATE(Color color, string str);

		public void writeln(string str)
		{
			writeln_color(ForeColor, str);
		}

		public void writeln(string format, params object[] args)
		{
			writeln(string.Format(format, args));
		}

		public void writeln_color(Color color, string str)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new WRITELN_COLOR_DELEGATE(writeln_color), new object[] { color, str });
				return;
			}

			SelectionStart = TextLength;
			SelectionLength = 0;
			SelectionColor = color;
			AppendText(str + "\n");
			SelectionColor = ForeColor;
			ScrollToCaret();
		}
	}
}
