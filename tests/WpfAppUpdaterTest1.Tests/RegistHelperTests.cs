/*
 * Tests RegistHelper against the registry key shared by the add-in and the updater under HKCU.
 * Each test instance uses a random value or subkey name and removes what it wrote. The tests cover
 * reading back a value, empty results for missing data, and recursive subkey deletion. They also
 * check that deleting does nothing when the add-in key is absent.
 */
using System;
using Microsoft.Win32;
using WpfAppUpdaterTest1.Helpers;
using Xunit;

namespace WpfAppUpdaterTest1.Tests
{
    public class RegistHelperTests
    {
        // 插件与更新程序共用的注册表项，App启动时从这里读取
        private const string AddInPath = "SOFTWARE\\mine\\WordAddInTest1";

        // Mono的注册表返回小写的子项名，名称用小写以便与DeleteCURegist的比较相符
        private readonly string name = "test" + Guid.NewGuid().ToString("N");

        [Fact]
        public void AValueWrittenForTheAddInIsReadBackAtStart()
        {
            // The value is read back from AddInPath, which shows that WriteCURegedit writes there.
            RegistHelper.WriteCURegedit(name, "1.0.2.3");
            try
            {
                Assert.Equal("1.0.2.3", RegistHelper.GetRegistData(Registry.CurrentUser, AddInPath, name));
            }
            finally
            {
                // The value is removed in finally, so a failed assertion does not leave test data
                // in the add-in's key.
                Registry.CurrentUser.OpenSubKey(AddInPath, true).DeleteValue(name);
            }
        }

        [Fact]
        public void AMissingKeyOrValueReadsAsEmpty()
        {
            RegistHelper.WriteCURegedit(name, "x");
            // Writing and then deleting the value leaves the key present but the value missing.
            // The next assertions cover a missing value, then a missing subkey.
            Registry.CurrentUser.OpenSubKey(AddInPath, true).DeleteValue(name);

            Assert.Equal(string.Empty, RegistHelper.GetRegistData(Registry.CurrentUser, AddInPath, name));
            Assert.Equal(string.Empty, RegistHelper.GetRegistData(Registry.CurrentUser, AddInPath + "\\" + name, "Path"));
            // GetAllRegistData takes a hive instead of an opened key, but also returns an empty
            // string when the subkey is missing.
            Assert.Equal(string.Empty, RegistHelper.GetAllRegistData(RegistryHive.CurrentUser, AddInPath + "\\" + name, "Path"));
        }

        [Fact]
        public void DeleteCURegistRemovesTheSubkey()
        {
            // CreateSubKey creates any intermediate keys; the child key holding a value proves
            // that the deletion is recursive.
            Registry.CurrentUser.CreateSubKey(AddInPath + "\\" + name + "\\child").SetValue("v", "1");

            RegistHelper.DeleteCURegist(name);

            Assert.Null(Registry.CurrentUser.OpenSubKey(AddInPath + "\\" + name));
        }

        [Fact]
        public void DeleteCURegistBeforeTheAddInKeyExistsDoesNothing()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(AddInPath))
            {
                // 只删除测试留下的空项，不动插件真实的设置
                Assert.True(key == null || key.ValueCount + key.SubKeyCount == 0, "the add-in's own settings are here");
            }
            // Passing false means no exception is thrown if the key is already gone; the key is
            // deleted only after the check above finds it empty.
            Registry.CurrentUser.DeleteSubKeyTree(AddInPath, false);

            RegistHelper.DeleteCURegist(name);

            // DeleteCURegist neither throws nor recreates the add-in key when it is absent.
            Assert.Null(Registry.CurrentUser.OpenSubKey(AddInPath));
        }
    }
}
