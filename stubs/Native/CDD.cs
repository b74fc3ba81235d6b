/*
 * Stand-in for CDD, the wrapper of the DD virtual keyboard/mouse input driver. The driver is a
 * Windows device that can't be had here; MainForm only constructs it, so it holds nothing.
 */
namespace DevHelper
{
    public class CDD
    {
    }
}
