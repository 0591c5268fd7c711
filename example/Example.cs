// An example caller: a text viewer whose status line reads the box through NativeWindowMethods,
// as a status bar does, with a size grip that resizes the form.
using System;
using System.IO;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinStatusBar
{
	static class Example
	{
		/// <summary>
		/// Virtual-key codes for Caps Lock and Num Lock. Bit 0 of what GetKeyState returns is the
		/// key's toggle, so the status line shows CAPS or NUM while that lock is on.
		/// </summary>
		const int VK_CAPITAL = 0x14;
		const int VK_NUMLOCK = 0x90;

		[STAThread]
		static void Main(string[] args)
		{
			Form form = new Form { Text = "Example" };
			RichTextBox box = new RichTextBox { Dock = DockStyle.Fill, Text = args.Length > 0 ? File.ReadAllText(args[0]) : "" };
			Label status = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
			Label grip = new Label { Dock = DockStyle.Right, Width = 16, Cursor = Cursors.SizeNWSE };
			grip.Paint += (sender, e) => ControlPaint.DrawSizeGrip(e.Graphics, grip.BackColor, grip.ClientRectangle);
			// The form is what gets resized, not the grip. The resize starts while the left button
			// is still down.
			grip.MouseDown += delegate { NativeWindowMethods.StartContainerResize(form); };
			Panel bar = new Panel { Dock = DockStyle.Bottom, Height = 20 };
			bar.Controls.Add(status);
			bar.Controls.Add(grip);
			form.Controls.Add(box);
			form.Controls.Add(bar);

			EventHandler refresh = delegate
			{
				int caret = box.SelectionStart;
				int line = 0;
				for (int start; (start = NativeWindowMethods.GetLineIndex(line + 1, box)) >= 0 && start <= caret; )
					line++;
				// The column is one-based, counted from the start of the caret's line, which is
				// what GetLineIndex(-1) gives. The mouse point is turned into the box's client
				// coordinates first.
				status.Text = string.Format("Line {0}/{1}  Column {2}  Length {3}  Under mouse {4}  {5} {6}",
					line + 1, NativeWindowMethods.GetLines(box).Length,
					caret - NativeWindowMethods.GetLineIndex(-1, box) + 1,
					NativeWindowMethods.GetTextLength(box),
					NativeWindowMethods.GetCharIndexFromPosition(box, box.PointToClient(Control.MousePosition)),
					(NativeWindowMethods.GetKeyState(VK_CAPITAL) & 1) != 0 ? "CAPS" : "",
					(NativeWindowMethods.GetKeyState(VK_NUMLOCK) & 1) != 0 ? "NUM" : "");
			};
			box.SelectionChanged += refresh;
			box.TextChanged += refresh;
			// These events use other delegate types, so lambdas forward them to refresh. KeyUp
			// catches lock-key toggles that change neither the text nor the selection.
			box.MouseMove += (sender, e) => refresh(sender, e);
			box.KeyUp += (sender, e) => refresh(sender, e);
			form.Shown += refresh;
			Application.Run(form);
		}
	}
}
