/*
 * Reads string values from the registry and writes or deletes entries under one fixed per-user
 * key. Missing keys and missing values both come back as an empty string rather than null, so
 * callers test the result with IsNullOrWhiteSpace.
 */
using Microsoft.Win32;

namespace WpfAppUpdaterTest1.Helpers
{
    public static class RegistHelper
    {
        //获取本地key和Name类型的的值
        public static string GetRegistData(RegistryKey rtype, string path, string name)
        {
            // Opened read-only. Returns an empty string when either the key or the value is
            // absent; otherwise returns the value's ToString.
            RegistryKey reg = rtype.OpenSubKey(path, false);
            if (reg != null)
            {
                if (reg.GetValue(name) != null)
                {
                    return reg.GetValue(name).ToString();
                }
                return string.Empty;
            }
            return string.Empty;
        }

        public static string GetAllRegistData(RegistryHive rtype, string path, string name)
        {
            // Tries the 32-bit registry view first and falls back to the 64-bit view only when the
            // key is absent there. A key present in both views is therefore read from the 32-bit
            // one.
            RegistryKey reg = RegistryKey.OpenBaseKey(rtype, RegistryView.Registry32).OpenSubKey(path);

            if (reg == null)
            {
                reg = RegistryKey.OpenBaseKey(rtype, RegistryView.Registry64).OpenSubKey(path);
            }
            
            if (reg != null )
            {

                return reg.GetValue(name)?.ToString() ?? string.Empty;

            }
            return string.Empty;
        }

        /// <summary>
        /// Writes under HKCU\SOFTWARE\mine\WordAddInTest1, creating that path when it is absent;
        /// name becomes the value name.
        /// </summary>
        public static void WriteCURegedit(string name, string tovalue)
        {
            //通过指向父级的path，访问父级类型key。
            RegistryKey _parentLevel = Registry.CurrentUser.OpenSubKey("SOFTWARE", true);
            //新键根据path把相应目标键创建出来。
            _parentLevel.CreateSubKey("mine\\WordAddInTest1").SetValue(name, tovalue);
        }

        /// <summary>
        /// Removes the subkey called name, with all of its children, from
        /// HKCU\SOFTWARE\mine\WordAddInTest1. Does nothing when that key cannot be opened.
        /// </summary>
        public static void DeleteCURegist(string name)
        {
            //打开-->检查key是否存在-->删除key
            RegistryKey _rk = Registry.CurrentUser.OpenSubKey("SOFTWARE", true).OpenSubKey("mine\\WordAddInTest1", true);
            if (_rk == null)
            {
                return;
            }

            foreach (string key in _rk.GetSubKeyNames())
            {
                // Names are compared exactly and case-sensitively, so a subkey with different
                // casing is left alone.
                if (key == name)
                {
                    _rk.DeleteSubKeyTree(name);
                }
            }
        }
    }
}
