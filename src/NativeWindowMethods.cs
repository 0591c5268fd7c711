using System;
using System.Windows.Forms;
using System.Text;
using System.Collections;
using System.Drawing;
using System.Security.Permissions;
using System.Security;
using System.Runtime.InteropServices;

namespace Infragistics.Win.UltraWinStatusBar
{
	/// <summary>
	/// Class that exposes POSSIBLY unmanaged code interface.
	/// </summary>
	/// <remarks>
	/// <p class="body">
	/// All methods within this class are made unmanaged, and therefore, must be used
	/// very carefully as this class will not do a security check on the code calling
	/// the method.
	/// </p>
	/// </remarks>
	/// 
	[ SuppressUnmanagedCodeSecurityAttribute(), ComVisible( false ) ] 
	internal class NativeWindowMethods
	{
		#region Win32 API Constants

		// RichTextBox constants
		const int EM_LINEINDEX = 0x00bb;
		
		// Window message
		const int WM_NCRBUTTONDOWN = 0x00a4;
		const int WM_NCLBUTTONDOWN = 0x00a1;

		// Hit code
		const int HTBOTTOMRIGHT = 17; //Bottom-right corner of window border. 

		// Window message
		const int WM_NCMOUSEMOVE = 0x00a0;

		// Window message class
		const int WM_USER = 0x0400;

		// selection/text messages
		const int EM_GETTEXTEX        = WM_USER + 94;	// unicode
		const int EM_GETTEXTLENGTHEX  = WM_USER + 95;
		const int EM_POSFROMCHAR      = 0x000000D6; 
		const int EM_CHARFROMPOS      = 0x000000D7;

		// constants for EM_GETTEXTEX
		const int GT_DEFAULT   = 0x00000000;
		const int GT_USECRLF   = 0x00000001;
		const int GT_SELECTION = 0x00000002;
		
		// constants for EM_GETTEXTEX and EM_GETTEXTLENGTHEX
		const int CP_ACP       = 0x00000000;
		const int CP_WINUNICODE = 0x000004B0;

		// constant to indicate that the parameters to the EM message are invalid
		const int E_INVALIDARG = unchecked((int)0x80070057);

		// Constants for EM_GETTEXTLENGTHEX
		const int GTL_DEFAULT      = 0x0000000;
		const int GTL_USECRLF      = 0x0000001;
		const int GTL_PRECISE      = 0x0000002;
		const int GTL_CLOSE        = 0x0000004;
		const int GTL_NUMCHARS     = 0x0000008;
		const int GTL_NUMBYTES     = 0x0000010;

		#endregion Win32 API Constants

		#region Win32 API Imports

		[DllImport("user32.dll")]
		//  Retrieves the status of each virtual key. The status specifies
		//  whether the key is up, down, or toggled (on, off - alternating each
		//  time the key is pressed). Nonzero if successful; otherwise, 0
		internal static extern int GetKeyboardState([In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 256)] byte[] lpKeyState);
    
		[DllImport("user32.dll")]
		internal static extern short GetKeyState(int nVirtKey);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, Int32 wParam, Int32 lParam);

		[DllImport("user32")]
		private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, IntPtr lParam);

		[DllImport("user32")]
		private static extern int SendMessage(IntPtr hwnd, int wMsg, ref POINT wParam, int lParam);

		[DllImport("user32")]
		private static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, ref POINT lParam);

		[DllImport("user32")]
		private static extern int SendMessage(IntPtr hwnd, int wMsg, ref GETTEXTLENGTHEX wParam, int lParam);

		
		[DllImport("user32", CharSet = CharSet.Auto)]
		private static extern int SendMessage(IntPtr hwnd, int wMsg, ref GETTEXTEX wParam, StringBuilder lParam);

		[DllImport("user32.dll")]
		private static extern IntPtr WindowFromPoint(POINT Point);
		
		/// <summary>
		/// Field order and types must match the native layout, because these structs are passed by
		/// reference to SendMessage.
		/// </summary>
		private struct GETTEXTEX
		{
			public int cb;
			public int flags;
			public int codepage;
			public IntPtr lpDefaultChar;
			public IntPtr lpUsedDefChar;

		}

		private struct GETTEXTLENGTHEX
		{
			public int flags;
			public int codepage;
		}

		private struct POINT
		{
			public int x;
			public int y;
		}

		#endregion Win32 API Imports

		internal static int GetLineIndex(int lineNumber, RichTextBox richText)
		{
			if ( richText == null )
				return -1;
			
			// Returns -1 for a null box; otherwise the character index at which the given line
			// starts, as reported by the control.
			return ( SendMessage( richText.Handle, EM_LINEINDEX, lineNumber, 0)).ToInt32();
		}
		/// <summary>
		/// Sends a left button down on the bottom-right hit code so the system runs its own sizing
		/// loop for the container. Returns -1 on any failure, including a null container.
		/// </summary>
		internal static int StartContainerResize(Control container)
		{
			try
			{
				SecurityPermission sp =  new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
				sp.Assert();
				
				return NativeWindowMethods.StartContainerResize(container.Handle);
			}
			catch
			{
				return -1;
			}
		}
		
		private static int StartContainerResize(IntPtr hWnd)
		{
			return SendMessage(hWnd, WM_NCLBUTTONDOWN, HTBOTTOMRIGHT, IntPtr.Zero);
		}

		internal static IntPtr GetWindowHandle(Point point)
		{
			try
			{
				// Without permission the result is IntPtr.Zero, the same value as when no window
				// lies under the point.
				SecurityPermission sp =  new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
				sp.Assert();
				return NativeWindowMethods.GetWindowHandleUnsafe(point);
			}
			catch (SecurityException)	
			{
			}
			return IntPtr.Zero;
		}

		private static IntPtr GetWindowHandleUnsafe(System.Drawing.Point point)
		{
			POINT pt = new POINT();
			pt.x = point.X;
			pt.y = point.Y;

			return NativeWindowMethods.WindowFromPoint(pt);
		}

		/// <summary>
		/// Returns the position in the rich textbox that is nearest to the specified point.
		/// </summary>
		/// <param name="position">A position in the client coordinates of the rich text box.</param>
		/// <param name="rtf">A reference to the rich textbox.</param>
		/// <returns>Returns the zero-based index of the character nearest the specified position.</returns>
		/// <remarks>
		/// <p class="body">
		/// If no character is near the point, the return value is zero.
		/// </p>
		/// </remarks>
		private static int GetCharIndexFromPositionUnsafe(RichTextBox rtf, Point position)
		{
			POINT pt = new POINT();
			pt.x = position.X;
			pt.y = position.Y;
			int index = NativeWindowMethods.SendMessage(rtf.Handle, EM_CHARFROMPOS, 0, ref pt);
			int textLength = NativeWindowMethods.GetTextLengthUnsafe(rtf);
			// An index at or past the end of the text is clamped to the last character, or to 0 when
			// the box is empty.
			if (index >= textLength)
				index = Math.Max(textLength - 1, 0);
			return index;
		}

		/// <summary>
		/// Gets the position of the specified character.
		/// </summary>
		/// <param name="rtf">Rich textbox.</param>
		/// <param name="index">Index of a character within the rich text box.</param>
		/// <returns>Returns the position within the client area of the rich text box of the specified character. If charIndex is not a valid character index within the rich text box, then the return value is (0,0)</returns>
		/// <remarks>
		/// <p class="body">
		/// Gets the position of the specified character.
		/// </p>
		/// </remarks>
		private static Point GetPositionFromCharIndexUnsafe(RichTextBox rtf, int index)
		{
			POINT pt = new POINT();

			// For this message the POINT goes in wParam and the character index in lParam, which
			// is why this overload passes the point by reference first.
			NativeWindowMethods.SendMessage(rtf.Handle, EM_POSFROMCHAR, ref pt, index);

			return new Point(pt.x, pt.y);
		}

		private static int GetTextLengthUnsafe(RichTextBox rtf)
		{
			GETTEXTLENGTHEX gtlx = new GETTEXTLENGTHEX();
			gtlx.flags = GTL_DEFAULT;
			// The code page follows the platform character size: ANSI when characters are one
			// byte, Unicode otherwise, so the count is in the same units as the buffer filled by
			// GetTextUnsafe.
			gtlx.codepage = Marshal.SystemDefaultCharSize == 1 ? CP_ACP : CP_WINUNICODE;
			return NativeWindowMethods.SendMessage(rtf.Handle, EM_GETTEXTLENGTHEX, ref gtlx, 0);
		}

		private static string GetTextUnsafe(RichTextBox rtf)
		{
			// The same length query sizes the buffer, so both messages use the same code page
			// choice.
			int result = NativeWindowMethods.GetTextLengthUnsafe(rtf);

			// A failed length query returns E_INVALIDARG instead of a count, which is reported as
			// null text.
			if (result == E_INVALIDARG)
				return null;

			// One extra slot for the terminating null character; cb is in bytes, so for 10
			// characters on a two-byte system cb is (10+1)*2 = 22.
			result += 1;

			StringBuilder sb = new StringBuilder(result);
			GETTEXTEX gtx = new GETTEXTEX();
			gtx.cb = result * Marshal.SystemDefaultCharSize;
			gtx.flags = GT_DEFAULT;
			gtx.codepage = Marshal.SystemDefaultCharSize == 1 ? CP_ACP : CP_WINUNICODE;
			gtx.lpDefaultChar = IntPtr.Zero;
			gtx.lpUsedDefChar = IntPtr.Zero;

			NativeWindowMethods.SendMessage(rtf.Handle, EM_GETTEXTEX, ref gtx, sb);

			return sb.ToString();
		}

		internal static string GetText(RichTextBox rtf)
		{
			if ( rtf == null )
				return null;

			// The native path needs a window handle; without one the managed property is used and
			// the handle is not created here.
			if (rtf.IsHandleCreated) 
			{
				try
				{
					// The assert lets callers without unmanaged code permission reach the native
					// call; if it is refused, the SecurityException falls through to the managed
					// fallback below.
					SecurityPermission sp =  new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
					sp.Assert();

					return NativeWindowMethods.GetTextUnsafe(rtf);
				}
				catch (SecurityException) {}
			}	

			return rtf.Text;
		}

		internal static int GetTextLength(RichTextBox rtf)
		{
			if ( rtf == null )
				return -1;

			if (rtf.IsHandleCreated) 
			{
				try
				{
					SecurityPermission sp =  new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
					sp.Assert();

					return NativeWindowMethods.GetTextLengthUnsafe(rtf);
				}
				catch (SecurityException) {}
			}	

			return rtf.TextLength;
		}

		internal static Point GetPositionFromCharIndex(RichTextBox rtf, int index)
		{
			if ( rtf == null )
				return Point.Empty;

			if (rtf.IsHandleCreated) 
			{
				try
				{
					SecurityPermission sp =  new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
					sp.Assert();
					
					// Indexes outside 0..length give (0,0) before any native call; the length
					// itself is allowed so the position just after the last character can be read.
					if (index < 0 || index > NativeWindowMethods.GetTextLengthUnsafe(rtf))
						return Point.Empty;
					
					return NativeWindowMethods.GetPositionFromCharIndexUnsafe(rtf, index);
				}
				catch (SecurityException) {}
			}	

			return rtf.GetPositionFromCharIndex(index);
		}

		internal static int GetCharIndexFromPosition(RichTextBox rtf, Point position)
		{
			if ( rtf == null )
				return -1;
						
			if (rtf.IsHandleCreated) 
			{
				try
				{
					SecurityPermission sp =  new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
					sp.Assert();
					
					return NativeWindowMethods.GetCharIndexFromPositionUnsafe(rtf, position);
				}
				catch (SecurityException) {}
			}	

			return rtf.GetCharIndexFromPosition(position);
		}

		internal static string[] GetLines(RichTextBox rtf)
		{
			// GetText returns null only for a null box, so a null rtf fails at text.Length below.
			string text = NativeWindowMethods.GetText(rtf);

			ArrayList lines = new ArrayList();

			int endLineIndex;
			// Splits on CR, LF or form feed (0xc); CRLF counts as one break, so "a\r\nb" gives
			// "a","b", while "a\n\rb" gives "a","","b" because LF then CR are two separate breaks.
			for (int index = 0; index < text.Length; index = endLineIndex)
			{
				endLineIndex = index;
				for (; endLineIndex < text.Length; endLineIndex++)
				{
					char current = text[endLineIndex];
					if (current == '\r' || current == '\n' || current == '\f')
						break;

				}

				string subString = text.Substring(index, endLineIndex - index);

				lines.Add(subString);

				// Move past the char(s) that delimited the end of the line.
				if (endLineIndex < text.Length && text[endLineIndex] == '\f')
				{
					endLineIndex++;
				}
				else
				{
					if (endLineIndex < text.Length && text[endLineIndex] == '\r')
						endLineIndex++;

					if (endLineIndex < text.Length && text[endLineIndex] == '\n')
						endLineIndex++;
				}
			}

			// A trailing delimiter yields one more empty line, so "a\n" gives "a","" and an empty
			// text gives an empty array.
			if (text.Length > 0)
			{
				if (text[text.Length - 1] == '\r' || text[text.Length - 1] == '\n' || text[text.Length - 1] == '\f')
					lines.Add("");
			}

			return (string[])lines.ToArray(typeof(string));
		}
	}
}
