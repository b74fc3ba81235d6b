//------------------------------------------------------------------------------
// Strongly typed access to Properties/Resources.resx (the tray menu's images).
//------------------------------------------------------------------------------
namespace DevHelper.Properties
{
    using System.Drawing;

    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("DevHelper.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Bitmap ddd221
        {
            get { return (Bitmap)ResourceManager.GetObject("ddd221"); }
        }

        internal static Bitmap time_clock
        {
            get { return (Bitmap)ResourceManager.GetObject("time_clock"); }
        }

        internal static Bitmap user_friend
        {
            get { return (Bitmap)ResourceManager.GetObject("user_friend"); }
        }

        internal static Bitmap home
        {
            get { return (Bitmap)ResourceManager.GetObject("home"); }
        }

        internal static Bitmap options_2
        {
            get { return (Bitmap)ResourceManager.GetObject("options_2"); }
        }

        internal static Bitmap flag_mark_green
        {
            get { return (Bitmap)ResourceManager.GetObject("flag_mark_green"); }
        }

        internal static Bitmap shield_protect_off
        {
            get { return (Bitmap)ResourceManager.GetObject("shield_protect_off"); }
        }
    }
}
