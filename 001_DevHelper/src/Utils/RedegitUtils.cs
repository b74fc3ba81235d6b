/*
 * Adds, removes or checks a value named Application.ProductName, set to the program's executable
 * path, under the HKLM Run key, whose entries Windows starts at logon. Writing under HKLM
 * generally needs administrator rights. SetRegistryApp swallows every error, while the other two
 * methods report errors as false.
 */
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace DevHelper.Utils
{
    public class RedegitUtils
    {
        /// <summary>
        /// 创建快捷方式
        /// </summary>
        public static void SetRegistryApp()
        {
            try
            {
                RegistryKey reg;
                string productName = Application.ProductName;
                // The key is opened writable and created when it is missing.
                reg = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (reg == null)
                {
                    reg = Registry.LocalMachine.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
                }
                // Overwrites any existing value with the current executable path.
                reg.SetValue(productName, Application.ExecutablePath);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 删除注册表
        /// </summary>
        /// <returns></returns>
        public static bool DeleteRegisterApp()
        {
            string productName = Application.ProductName;
            try
            {
                RegistryKey reg = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (reg == null)
                {
                    // The fallback opens the key read-only, so DeleteValue on it throws and the
                    // method returns false.
                    reg = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
                }
                // With false as the second argument, a value that is already missing still counts
                // as success.
                reg.DeleteValue(productName, false);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检验是否有快捷方式
        /// </summary>
        /// <returns></returns>
        public static bool CheckExistRegisterApp()
        {
            string productName = Application.ProductName;
            bool exist = false;
            try
            {
                RegistryKey reg = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                if (reg == null)
                {
                    reg = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
                }
                string[] names = reg.GetValueNames();
                foreach (var str in names)
                {
                    // The name must match exactly, including case.
                    if (str.Equals(productName))
                    {
                        exist = true;
                        break;
                    }
                }

            }
            catch (Exception)
            {
                // Any error, including a missing key, reports that no entry exists.
                return false;
            }
            return exist;
        }
    }
}
