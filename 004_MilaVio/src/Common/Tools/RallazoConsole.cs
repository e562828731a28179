/*
 * Hides or shows the console window attached to the process, getting its handle from
 * GetConsoleWindow and passing it to ShowWindow with the hide or show command.
 */
using System;
using System.Runtime.InteropServices;

namespace MilaVio.Common.Tools
{
	class RallazoConsole
	{
		private const int SW_HIDE = 0;
		private const int SW_SHOW = 5;

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetConsoleWindow();
		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		[DllImport("kernel32.dll")]
		public static extern bool AllocConsole();
		[DllImport("kernel32.dll")]
		public static extern bool FreeConsole();

		public static void Hide()
		{
			var hWnd = GetConsoleWindow();
			ShowWindow(hWnd, SW_HIDE);
		}

		public static void Show()
		{
			ShowWindow(GetConsoleWindow(), SW_SHOW);
		}
	}
}
