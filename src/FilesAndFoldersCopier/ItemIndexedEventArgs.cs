/*
 * Event data for one indexed file-system item, holding the item, a folder flag, elapsed
 * milliseconds and an error flag, with the matching handler delegate.
 */
using System;
using System.IO;

namespace Talvitra.FilesAndFoldersCopier
{
    public class ItemIndexedEventArgs : EventArgs
    {
        public ItemIndexedEventArgs(FileSystemInfo itemIndexed, bool isFolder, int timeSpentToIndex, bool hasError)
        {
            // FileSystemInfo can hold a FileInfo or DirectoryInfo; IsFolder records which kind the
            // caller reported.
            ItemIndexed = itemIndexed;
            IsFolder = isFolder;
            TimeSpentToIndexInMs = timeSpentToIndex;
            HasError = hasError;
        }

        public FileSystemInfo ItemIndexed { get; set; }
        public bool IsFolder { get; set; }
        public int TimeSpentToIndexInMs { get; set; }
        public bool HasError { get; set; }
    }

    public delegate void ItemIndexedEventHandler(object sender, ItemIndexedEventArgs e);
}
