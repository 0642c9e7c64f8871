/*
 * Directory helpers: a recursive copy that skips two folder names and the running executable, a
 * recursive search for .deploy files, and a routine that empties a folder, creating it when it is
 * missing.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
namespace WpfAppUpdaterTest1.Helpers
{
    public static class FileHelper
    {
        public static void CopyDirectory(string sourceFolder, string destinationFolder)
        {
            
            Directory.CreateDirectory(destinationFolder);//创建目标文件夹
            //获取自身程序的名称
            string exName = Process.GetCurrentProcess().MainModule.ModuleName;
           
            DirectoryInfo directory = new DirectoryInfo(sourceFolder);//将文件夹下的文件目录转化成目录
            FileSystemInfo[] files = directory.GetFileSystemInfos();//获取文件系统信息列表
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i] is DirectoryInfo)
                {
                    // The match is exact and case-sensitive, so a folder named Update or Logs is
                    // still copied.
                    if (files[i].Name!="update" && files[i].Name!="logs")
                    {
                        if (!Directory.Exists(destinationFolder + "\\" + files[i].Name))
                        {
                            Directory.CreateDirectory(destinationFolder + "\\" + files[i].Name);
                        }
                        CopyDirectory(files[i].FullName, destinationFolder + "\\" + files[i].Name);
                    }
                }
                else
                {
                    // This is a plain suffix test on the full path. For example, with exName
                    // App.exe, a file named OldApp.exe is also skipped.
                    if(!files[i].FullName.EndsWith(exName))
                        File.Copy(files[i].FullName, destinationFolder + "\\" + files[i].Name, true);
                }
            }
        }

        /// <summary>
        /// Returns the full paths of files with extension .deploy (any case) whose name does not
        /// start with ~. It searches directoryPath and all subfolders depth-first, listing each
        /// folder's own files before its subfolders' files.
        /// </summary>
        public static List<string> TraverseDirectory(string directoryPath)
        {
            List<string> paths = new List<string>();

            //查找目录下所有的文件  
            foreach (string file in Directory.GetFiles(directoryPath).Where(file => !Path.GetFileName(file).StartsWith("~") && Path.GetExtension(file).Equals(".deploy",System.StringComparison.OrdinalIgnoreCase)))
            {         
                paths.Add(file);
            }
           
            //对字目录进行递归
            foreach (string subDir in Directory.GetDirectories(directoryPath))
            {
                paths.AddRange(TraverseDirectory(subDir));
            }
            return paths;
        }

        /// <summary>
        /// Empties directoryPath but keeps the folder itself; a missing folder is created empty
        /// instead. Each subfolder is emptied recursively first, because Directory.Delete without
        /// the recursive flag only removes empty folders.
        /// </summary>
        public static void DeleteFilesandFolders(string directoryPath)
        {
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
                return;
            }
            foreach (string file in Directory.GetFiles(directoryPath))
            {
                File.Delete(file);
            }
            foreach (string dir in Directory.GetDirectories(directoryPath))
            {
                DeleteFilesandFolders(dir);
                Directory.Delete(dir);
            }
        }
    }
}
