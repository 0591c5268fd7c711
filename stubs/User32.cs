// Stand-in for the Windows user32 library under Mono on Linux: answers the messages and calls
// that NativeWindowMethods makes, from the Windows Forms controls that Mono runs. libuser32.so,
// built from user32.c, hands each call on to this class.
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Stubs
{
	public static class User32
	{
		const int EM_LINEINDEX = 0x00bb;
		const int WM_NCLBUTTONDOWN = 0x00a1;
		const int HTBOTTOMRIGHT = 17;
		const int EM_GETTEXTEX = 0x0400 + 94;
		const int EM_GETTEXTLENGTHEX = 0x0400 + 95;
		const int EM_POSFROMCHAR = 0x00D6;
		const int EM_CHARFROMPOS = 0x00D7;
		const int CP_WINUNICODE = 0x04B0;

		// Every argument arrives register-sized; an int argument is its low 32 bits.
		public static IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			Control control = Control.FromHandle(hwnd);
			TextBoxBase box = control as TextBoxBase;
			switch (msg)
			{
				case EM_LINEINDEX: // lines as the box lays them out, wrapped ones included
					int line = (int)(long)wParam;
					if (line == -1)
						line = box.GetLineFromCharIndex(box.SelectionStart);
					return (IntPtr)(line <= box.GetLineFromCharIndex(box.TextLength) ? box.GetFirstCharIndexFromLine(line) : -1);
				case EM_GETTEXTLENGTHEX:
					return (IntPtr)(IsUnicode(wParam, 4) ? box.TextLength : Encoding.Default.GetByteCount(box.Text));
				case EM_GETTEXTEX:
					bool unicode = IsUnicode(wParam, 8);
					byte[] bytes = (unicode ? Encoding.Unicode : Encoding.Default).GetBytes(box.Text);
					int terminator = unicode ? 2 : 1;
					int count = Math.Min(bytes.Length, Marshal.ReadInt32(wParam) - terminator);
					Marshal.Copy(bytes, 0, lParam, count);
					for (int i = 0; i < terminator; i++)
						Marshal.WriteByte(lParam, count + i, 0);
					return (IntPtr)(count / terminator);
				case EM_POSFROMCHAR:
					Point position = box.GetPositionFromCharIndex((int)(long)lParam);
					Marshal.WriteInt32(wParam, position.X);
					Marshal.WriteInt32(wParam, 4, position.Y);
					return IntPtr.Zero;
				case EM_CHARFROMPOS:
					return (IntPtr)box.GetCharIndexFromPosition(new Point(Marshal.ReadInt32(lParam), Marshal.ReadInt32(lParam, 4)));
				case WM_NCLBUTTONDOWN:
					if ((int)(long)wParam == HTBOTTOMRIGHT)
						ResizeWhileButtonDown(control);
					break;
			}
			return IntPtr.Zero;
		}

		// The code page of a GETTEXTLENGTHEX or GETTEXTEX: UTF-16, or else the ANSI code page.
		static bool IsUnicode(IntPtr structure, int codepageOffset)
		{
			return Marshal.ReadInt32(structure, codepageOffset) == CP_WINUNICODE;
		}

		// The system's sizing loop: the bottom-right corner follows the mouse until the left button
		// is let go.
		static void ResizeWhileButtonDown(Control control)
		{
			Point start = Control.MousePosition;
			Size size = control.Size;
			while (Control.MouseButtons == MouseButtons.Left)
			{
				Application.DoEvents();
				Point mouse = Control.MousePosition;
				control.Size = new Size(size.Width + mouse.X - start.X, size.Height + mouse.Y - start.Y);
				Thread.Sleep(10);
			}
		}

		public static IntPtr WindowFromPoint(int x, int y)
		{
			Point point = new Point(x, y);
			foreach (Form form in Application.OpenForms)
			{
				if (!form.Visible || !form.Bounds.Contains(point))
					continue;
				Control control = form, child;
				while ((child = control.GetChildAtPoint(control.PointToClient(point), GetChildAtPointSkip.Invisible)) != null)
					control = child;
				return control.Handle;
			}
			return IntPtr.Zero;
		}

		// Mono's X11 keyboard keeps a Windows-style state byte for every virtual key: 0x80 down,
		// 0x01 toggled.
		static byte[] KeyStates()
		{
			Assembly forms = typeof(Form).Assembly;
			object keyboard = forms.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			return (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
		}

		public static IntPtr GetKeyState(int virtualKey)
		{
			return (IntPtr)(sbyte)KeyStates()[virtualKey & 0xff];
		}

		public static IntPtr GetKeyboardState(IntPtr keyState)
		{
			Marshal.Copy(KeyStates(), 0, keyState, 256);
			return (IntPtr)1;
		}
	}
}
