/*
 * Binds system-wide hot keys for a window and runs a callback when one fires. Regist asks Windows
 * to register a key combination under a new numeric id, then stores the callback under that id in
 * a static dictionary. ProcessHotKey later looks that id up when the window's hot-key message
 * arrives. The id counter and the handler table are static, so every window in the process shares
 * them. GetWindowInfo reads the title of the foreground window.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;


namespace GarlaVan
{
    /// <summary>
    /// 热键回调：热键触发时无参调用
    /// </summary>
    public delegate void HotKeyCallBackHanlder();

    /// <summary>
    /// 窗口系统
    /// </summary>
    public partial class JalveTro
    {
        /// <summary>
        /// Enum HotkeyModifiers
        /// </summary>
        public enum HotkeyModifiers
        {
            /// <summary>
            /// The alternative
            /// </summary>
            Alt = 1,
            /// <summary>
            /// The control
            /// </summary>
            Control = 2,
            /// <summary>
            /// The shift
            /// </summary>
            Shift = 4,
            /// <summary>
            /// The win
            /// </summary>
            Win = 8
        }

        /// <summary>
        /// The current identifier
        /// </summary>
        private static int currentID = 10;
        /// <summary>
        /// The hot key hanlders
        /// </summary>
        private static Dictionary<int, HotKeyCallBackHanlder> hotKeyHanlders = new Dictionary<int, HotKeyCallBackHanlder>();

        /// <summary>
        /// Win32 call; modifiers is the OR of HotkeyModifiers values, e.g. Control | Shift = 2 | 4
        /// = 6, and the call returns false when the combination cannot be registered.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterHotKey")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int modifiers, Keys vk);

        [DllImport("user32.dll", EntryPoint = "UnregisterHotKey")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "GetWindowText", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        /// <summary>
        /// 注册热键
        /// </summary>
        /// <param name="hWnd">窗口<c>IntPtr</c> Handle</param>
        /// <param name="modifiers">修饰符</param>
        /// <param name="vk">属性<c>Keys</c>值</param>
        /// <param name="callBack">回调函数</param>
        public static void Regist(IntPtr hWnd, int modifiers, Keys vk, HotKeyCallBackHanlder callBack)
        {
            // Incremented before use, so the first id is 11; a failed registration still uses up
            // its id.
            currentID++;
            var id = currentID;
            if (RegisterHotKey(hWnd, id, modifiers, vk)==false)
            {
                // On failure the callback is not stored and the caller gets no signal, so
                // ProcessHotKey never dispatches to it.
                return;
            }
            hotKeyHanlders[id] = callBack;
        }

        /// <summary>
        /// 注销热键
        /// </summary>
        /// <param name="hWnd">窗口<c>IntPtr</c> Handle</param>
        /// <param name="callBack">回调函数</param>
        public static void UnRegist(IntPtr hWnd, HotKeyCallBackHanlder callBack)
        {
            //取消注册热键
            foreach (var item in new List<KeyValuePair<int, HotKeyCallBackHanlder>>(hotKeyHanlders))
            {
                // Delegate equality: every id the callback was stored under is released and
                // removed from the table (a copy is walked, since the table changes).
                if (item.Value == callBack)
                {
                    UnregisterHotKey(hWnd, item.Key);
                    hotKeyHanlders.Remove(item.Key);
                }
            }
        }


        /// <summary>
        /// 原始消息体， 分派热键回调
        /// </summary>
        /// <param name="m">原始消息体<c>Message</c></param>
        public static void ProcessHotKey(Message m)
        {
            // 0x0312 is WM_HOTKEY; every other message is ignored, so the caller can forward all
            // of the window's messages.
            if (m.Msg == 0x0312)
            {
                //热键事件
                int id = (int)m.WParam;
                // WParam carries the id given to RegisterHotKey; an id with no stored handler is
                // skipped.
                if (hotKeyHanlders.ContainsKey(id))
                {
                    hotKeyHanlders[id]();
                }
            }
        }


        /// <summary>
        /// 取前台窗口的标题（Win32 GetForegroundWindow + GetWindowText）；没有前台窗口或无标题时为空串
        /// </summary>
        /// <returns><c>System.String</c></returns>
        public static string GetWindowInfo()
        {
            StringBuilder title = new StringBuilder(512);
            GetWindowText(GetForegroundWindow(), title, title.Capacity);
            return title.ToString();
        }

    }
}
