/*
 * Event data for one copied file-system item, holding the item, a folder flag, a _SKooP_File
 * value, elapsed milliseconds and an error flag, with the matching handler delegate.
 */
using System;
using System.IO;

namespace Talvitra.FilesAndFoldersCopier
{
    public class ItemCopiedEventArgs : EventArgs
    {
        public ItemCopiedEventArgs(FileSystemInfo itemCopied, bool isFolder,_SKooP_File sourceFileItem, int timeSpentToIndex, bool hasError)
        {
            ItemCopied = itemCopied;
            IsFolder = isFolder;
            SourceFileItem = sourceFileItem;
            // The timeSpentToIndex argument is stored as TimeSpentToCopyInMs.
            TimeSpentToCopyInMs = timeSpentToIndex;
            HasError = hasError;
        }

        public FileSystemInfo ItemCopied { get; set; }
        public _SKooP_File SourceFileItem { get; set; }
        public bool IsFolder { get; set; }
        public int TimeSpentToCopyInMs { get; set; }
        public bool HasError { get; set; }
    }

    public delegate void ItemCopiedEventHandler(object sender, ItemCopiedEventArgs e);
}
