/*
 * Stand-in for DACoreApi, the calls into the program's native core library, which can't be had.
 * The native library's checks are not known and none is invented: both calls only log that the
 * native core is absent.
 */
namespace DevHelper.Win32
{
    public class DACoreApi
    {
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("LogFileAppender");

        public static void CheckApp(string exePath, string key)
        {
            Logger.Info("native core library not present (stand-in): CheckApp " + exePath);
        }

        public static void StartCk()
        {
            Logger.Info("native core library not present (stand-in): StartCk");
        }
    }
}
