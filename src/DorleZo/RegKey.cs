/*
 * Keeps an activation code as a string value under a fixed subkey of the current user's registry
 * hive. One method creates the subkey, one writes the value and one reads it.
 */
using Microsoft.Win32;

namespace DorleZo
{
    class RegKey
    {
        /// <summary>
        /// 例如在windows的注册表"HKEY_CURRENT_USER/SOFTWARE"下，建立个OrcommActivation子路径
        /// </summary>
        public static void MakeRegeditActivationCode() //此处的子项路径名等根据要求需改变；此函数添加子项
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey("SOFTWARE\\SoltedexActivation");
        }
        public static string ReadRegeditKey()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\SoltedexActivation", true); //true表示可修改
                return (string)key.GetValue("ConciergeActivationCode").ToString();
            }
            catch
            {
                // Any failure, such as a missing subkey or value, ends up here: it writes an empty
                // value and returns null. Writing needs the subkey to exist, because OpenSubKey
                // returns null otherwise.
                SetRegeditKeyValue(""); //实现了不存在子项字段值就重建
                return (string)null;
            }
        }
        /// <summary>
        /// 在OrcommActivation子项下添加一个字段名为ConciergeActivationCode,值为vaule
        /// </summary>
        /// <param name="value"></param>
        public static void SetRegeditKeyValue(string value)//此函数修改注册表值
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey("SOFTWARE\\SoltedexActivation", true);
            key.SetValue("ConciergeActivationCode", value, RegistryValueKind.String);//给字段赋值
        }
    }
}
