/*
 * Tests FileHelper's copy, clear and search routines inside a temporary folder that is unique to
 * each test instance. xUnit builds a new instance for every test and calls Dispose afterwards, so
 * each test starts with an empty tree and leaves nothing behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using WpfAppUpdaterTest1.Helpers;
using Xunit;

namespace WpfAppUpdaterTest1.Tests
{
    public class FileHelperTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so parallel or repeated runs never
        /// share a folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "updater-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Recursive delete removes everything the test wrote, including nested folders.
            Directory.Delete(root, true);
        }

        private string Write(string relativePath, string text)
        {
            string path = Path.Combine(root, relativePath);
            // CreateDirectory makes every missing parent and does nothing if the folder exists, so
            // deep paths such as app/zh-CN/... can be written directly.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private string Read(string relativePath)
        {
            return File.ReadAllText(Path.Combine(root, relativePath));
        }

        [Fact]
        public void InstallBacksUpTheFolderThenCopiesTheNewFilesIn()
        {
            // 与UpdateDoneVM.RebootOffice的顺序相同：先备份到update\old，再把update\new拷回程序目录
            string appDir = Path.Combine(root, "app");
            Write("app/AddIn.dll", "old");
            Write("app/zh-CN/AddIn.resources.dll", "old res");
            Write("app/update/new/AddIn.dll", "new");
            Write("app/update/new/zh-CN/AddIn.resources.dll", "new res");

            FileHelper.CopyDirectory(appDir, Path.Combine(appDir, "update", "old"));
            // Existing files are overwritten: AddIn.dll goes from "old" to "new", and subfolders
            // like zh-CN are merged too.
            FileHelper.CopyDirectory(Path.Combine(appDir, "update", "new"), appDir);

            Assert.Equal("old", Read("app/update/old/AddIn.dll"));
            Assert.Equal("old res", Read("app/update/old/zh-CN/AddIn.resources.dll"));
            Assert.False(Directory.Exists(Path.Combine(appDir, "update", "old", "update")));
            Assert.Equal("new", Read("app/AddIn.dll"));
            Assert.Equal("new res", Read("app/zh-CN/AddIn.resources.dll"));
        }

        [Fact]
        public void CopyDirectorySkipsUpdateLogsAndTheRunningProgram()
        {
            // The running process's own module name, used to prove that a file with that name is
            // not copied.
            string exName = Process.GetCurrentProcess().MainModule.ModuleName;
            Write("src/logs/updater.log", "log");
            Write("src/update/new/a.dll", "a");
            Write("src/" + exName, "exe");
            Write("src/kept.txt", "kept");

            FileHelper.CopyDirectory(Path.Combine(root, "src"), Path.Combine(root, "dst"));

            // The logs folder, the update folder and the running module's file are all skipped,
            // leaving only kept.txt. The destination folder is also created, otherwise listing it
            // would throw.
            Assert.Equal(new[] { "kept.txt" }, Directory.GetFileSystemEntries(Path.Combine(root, "dst")).Select(Path.GetFileName));
        }

        [Fact]
        public void DeleteFilesandFoldersCreatesAMissingFolderAndEmptiesAnExistingOne()
        {
            string missing = Path.Combine(root, "missing");
            // A missing folder is created instead of causing an error.
            FileHelper.DeleteFilesandFolders(missing);
            Assert.True(Directory.Exists(missing));

            Write("new/a.dll", "a");
            Write("new/sub/deeper/b.dll", "b");
            FileHelper.DeleteFilesandFolders(Path.Combine(root, "new"));
            // Files and nested subfolders are removed, but the folder itself remains.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(root, "new")));
        }

        [Fact]
        public void TraverseDirectoryFindsOnlyDeployFilesInSubfoldersToo()
        {
            string top = Write("files/a.dll.deploy", "");
            // The upper-case suffix is still found, so the match ignores case and reaches into
            // subfolders.
            string nested = Write("files/sub/b.xml.DEPLOY", "");
            Write("files/c.dll", "");
            // Only a name ending in .deploy counts: d.deploy.txt and c.dll are left out.
            Write("files/sub/d.deploy.txt", "");

            var found = FileHelper.TraverseDirectory(Path.Combine(root, "files"));

            // Enumeration order is not guaranteed, so the results are sorted by length. The
            // top-level path is shorter than the nested one because it lacks the sub segment.
            Assert.Equal(new[] { top, nested }, found.OrderBy(p => p.Length));
        }
    }
}
