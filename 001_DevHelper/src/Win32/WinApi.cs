/*
 * Starts a program with arguments. On Windows through shell32's ShellExecute; elsewhere, where
 * there is no shell32, by starting the program directly with the same arguments.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DevHelper.Win32
{
    public class WinApi
    {
        public enum ShowWindowCommands
        {
            SW_SHOWNORMAL = 1
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "ShellExecuteW")]
        private static extern IntPtr ShellExecuteW(IntPtr hwnd, string operation, string file, string parameters, string directory, ShowWindowCommands showCmd);

        public static IntPtr ShellExecute(IntPtr hwnd, string operation, string file, string parameters, string directory, ShowWindowCommands showCmd)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return ShellExecuteW(hwnd, operation, file, parameters, directory, showCmd);
            }
            ProcessStartInfo psi = new ProcessStartInfo(file, parameters) { UseShellExecute = false };
            if (directory != null) psi.WorkingDirectory = directory;
            Process.Start(psi);
            return new IntPtr(33);
        }
    }
}
