/*
 * An app of the user's app centre as cached in DataCache.UserApps: its id and level.
 */
namespace DevHelper.Services
{
    public class AppInfo
    {
        public long rowId { get; set; }

        public int levels { get; set; }
    }
}
