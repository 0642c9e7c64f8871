/*
 * One manifest entry to fetch: its relative path and its declared size in bytes.
 */
namespace WpfAppUpdaterTest1.Models
{
    public class DownloadFileInfo
    {
        public string Name { get; set; }
        public int Size { get; set; }
        public string Hash { get; set; }



    }
}
