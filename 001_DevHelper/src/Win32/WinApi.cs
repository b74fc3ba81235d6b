/*
 * Starts a program with arguments. On Windows through shell32's ShellExecute; elsewhere, where
 * there is no shell32, by starting the program directly with the same arguments. Like shell32's,
 * it never throws: a program that can't be started is logged and gives 2 (file not found).
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DevHelper.Win32
{
    public class WinApi
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("LogFileAppender");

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
            try
            {
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Logger.Error("can't start " + file + ": " + ex.Message, ex);
                return new IntPtr(2);
            }
            return new IntPtr(33);
        }
    }
}
