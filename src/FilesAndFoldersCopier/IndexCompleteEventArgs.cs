/*
 * Event data reporting folder and file counts plus a total time in milliseconds, set by the
 * constructor and settable afterward, with the matching handler delegate.
 */
using System;

namespace Talvitra.FilesAndFoldersCopier
{
    public class IndexCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Arguments map to properties in the same order: folders, files, then time.
        /// </summary>
        public IndexCompleteEventArgs(int totalFoldersProcessed, int totalFilesProcessed, int totalTimeInMilliseconds)
        {
            TotalFoldersProcessed = totalFoldersProcessed;
            TotalFilesProcessed = totalFilesProcessed;
            TotalTimeInMilliseconds = totalTimeInMilliseconds;
        }

        public int TotalFoldersProcessed { get; set; }
        public int TotalFilesProcessed { get; set; }
        public int TotalTimeInMilliseconds { get; set; }
    }

    public delegate void IndexCompleteEventHandler(object sender, IndexCompleteEventArgs e);
}
