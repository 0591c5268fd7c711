/*
 * Tests NativeWindowMethods against a RichTextBox. Most tests show the box in a form so it has a
 * handle and a layout, then compare each answer with the box's own properties or with traced
 * numbers. The resize and keyboard tests drive real input through xdotool and pump events while it
 * runs. The last three tests never show a box, and check the answers for a box without a handle,
 * for null, and for line splitting.
 */
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static Infragistics.Win.UltraWinStatusBar.NativeWindowMethods;

namespace Infragistics.Win.UltraWinStatusBar
{
	// Runs under an X display, through the user32 stand-in of stubs/; xdotool gives the input.
	public class NativeWindowMethodsTests
	{
		/// <summary>
		/// Eleven characters: "ab\n" fills 0–2, "cdé" 3–5, "\r\n" 6–7 and "xyz" 8–10. The lines
		/// start at 0, 3 and 8.
		/// </summary>
		const string Text = "ab\ncd\u00e9\r\nxyz";

		/// <summary>
		/// DoEvents lets the form finish creating and laying out the box before it is queried. The
		/// caller disposes the form.
		/// </summary>
		static Form Show(RichTextBox box)
		{
			Form form = new Form();
			box.Dock = DockStyle.Fill;
			form.Controls.Add(box);
			form.Show();
			Application.DoEvents();
			return form;
		}

		// Runs xdotool with the given commands while this thread's events are pumped.
		static void Input(string commands)
		{
			Process xdotool = Process.Start("xdotool", commands);
			// Pumps at least 20 rounds of about 10 ms each, and keeps pumping until xdotool exits.
			// This way the synthetic input reaches the controls before the assertions run.
			for (int i = 0; i < 20 || !xdotool.HasExited; i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		[Fact]
		public void TextLengthLinesAndLineStartsComeFromTheBox()
		{
			RichTextBox box = new RichTextBox { Text = Text };
			using (Show(box))
			{
				Assert.Equal(Text, GetText(box));
				// Mono's ANSI code page is UTF-8, where the accented letter takes two bytes.
				Assert.Equal(12, GetTextLength(box));
				Assert.Equal(new[] { "ab", "cd\u00e9", "xyz" }, GetLines(box));
				Assert.Equal(new[] { 0, 3, 8, -1 }, new[] { 0, 1, 2, 3 }.Select(line => GetLineIndex(line, box)));
				// Index 9 falls on the third line, so the caret's line starts at 8.
				box.SelectionStart = 9;
				Assert.Equal(8, GetLineIndex(-1, box));
			}
		}

		[Fact]
		public void PositionsAndCharacterIndexesFollowTheLayout()
		{
			RichTextBox box = new RichTextBox { Text = Text };
			using (Show(box))
			{
				for (int i = 0; i < Text.Length; i++)
				{
					Point position = GetPositionFromCharIndex(box, i);
					Assert.Equal(box.GetPositionFromCharIndex(i), position);
					// The line feed of the CRLF pair shares the carriage return's place.
					Assert.Equal(i == 7 ? 6 : i, GetCharIndexFromPosition(box, position));
				}
			}
		}

		[Fact]
		public void PositionsOutsideTheTextAndPointsPastItsEnd()
		{
			RichTextBox box = new RichTextBox { Text = "abc" };
			using (Show(box))
			{
				// Indices -1 and 4 lie outside "abc" and give Point.Empty. Index 3, just past the
				// end, still has a real place, and a point far past the text maps to the last
				// character, 2.
				Assert.Equal(Point.Empty, GetPositionFromCharIndex(box, -1));
				Assert.Equal(Point.Empty, GetPositionFromCharIndex(box, 4));
				Assert.NotEqual(Point.Empty, GetPositionFromCharIndex(box, 3));
				Assert.Equal(box.GetPositionFromCharIndex(3), GetPositionFromCharIndex(box, 3));
				Assert.Equal(2, GetCharIndexFromPosition(box, new Point(500, 500)));
			}
		}

		[Fact]
		public void WindowUnderAPointIsTheControlThere()
		{
			RichTextBox box = new RichTextBox();
			using (Show(box))
				Assert.Equal(box.Handle, GetWindowHandle(box.PointToScreen(new Point(5, 5))));
		}

		[Fact]
		public void ContainerFollowsTheMouseUntilTheButtonIsLetGo()
		{
			RichTextBox box = new RichTextBox();
			using (Form form = Show(box))
			{
				Size before = form.Size;
				int result = -1;
				// The call is made from MouseDown so that the button is already held when the
				// resize starts. A result of 0 is success, unlike the -1 given for null.
				box.MouseDown += delegate { result = StartContainerResize(form); };
				Point at = box.PointToScreen(new Point(5, 5));
				// Pressing at (5,5), moving by (50,40) and releasing should grow the form by
				// exactly that offset.
				Input("mousemove " + at.X + " " + at.Y + " mousedown 1 sleep 0.2 mousemove_relative 50 40 sleep 0.2 mouseup 1");
				Assert.Equal(0, result);
				Assert.Equal(new Size(before.Width + 50, before.Height + 40), form.Size);
			}
		}

		[Fact]
		public void KeyStateFollowsTheKeyboard()
		{
			RichTextBox box = new RichTextBox();
			using (Form form = Show(box))
			{
				// 0x10 is the Shift key. A held key shows as the 0x80 bit in the state array and
				// as a negative GetKeyState.
				Input("windowfocus --sync " + form.Handle + " keydown shift");
				byte[] state = new byte[256];
				Assert.NotEqual(0, GetKeyboardState(state));
				Assert.Equal(0x80, state[0x10] & 0x80);
				Assert.True(GetKeyState(0x10) < 0);
				// Mono brings Caps Lock's toggle in line with the X server at the next key.
				Input("keyup shift key Caps_Lock a");
				Assert.Equal(1, GetKeyState(0x14) & 1);
				Assert.Equal("A", box.Text);
				// Turns Caps Lock off again, so later input starts from an unlocked keyboard.
				Input("key Caps_Lock a");
			}
		}

		[Fact]
		public void BoxWithoutHandleIsReadFromItsProperties()
		{
			// The box is never shown, so these answers come without a handle. The length is 11
			// characters, not the 12 bytes of the shown case.
			RichTextBox box = new RichTextBox { Text = Text };
			Assert.Equal(Text, GetText(box));
			Assert.Equal(Text.Length, GetTextLength(box));
			Assert.False(box.IsHandleCreated);
		}

		[Fact]
		public void NullBoxOrContainerGivesTheFailureAnswers()
		{
			Assert.Equal(-1, GetLineIndex(0, null));
			Assert.Null(GetText(null));
			Assert.Equal(Point.Empty, GetPositionFromCharIndex(null, 0));
			Assert.Equal(-1, GetTextLength(null));
			Assert.Equal(-1, GetCharIndexFromPosition(null, Point.Empty));
			Assert.Equal(-1, StartContainerResize(null));
		}

		/// <summary>
		/// CR, LF, CRLF and form feed each end a line. LF followed by CR counts as two breaks, a
		/// trailing break leaves an empty last line, and empty text has no lines.
		/// </summary>
		[Theory]
		[InlineData("a\rb", new[] { "a", "b" })]
		[InlineData("a\nb", new[] { "a", "b" })]
		[InlineData("a\r\nb", new[] { "a", "b" })]
		[InlineData("a\n\rb", new[] { "a", "", "b" })]
		[InlineData("a\fb", new[] { "a", "b" })]
		[InlineData("a\n", new[] { "a", "" })]
		[InlineData("", new string[0])]
		public void LinesBreakAtCrLfCrlfAndFormFeed(string text, string[] lines)
		{
			Assert.Equal(lines, GetLines(new RichTextBox { Text = text }));
		}
	}
}
