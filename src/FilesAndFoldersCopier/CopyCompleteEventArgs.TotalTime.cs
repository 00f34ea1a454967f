/*
 * Event data holding a single total time in milliseconds, with the matching handler delegate; the
 * property stays settable after construction.
 */
using System;

namespace Talvitra.FilesAndFoldersCopier
{
    public partial class CopyCompleteEventArgs : EventArgs
    {
        public CopyCompleteEventArgs(int totalTimeInMilliseconds)
        {
            TotalTimeInMilliseconds = totalTimeInMilliseconds;
        }

        public int TotalTimeInMilliseconds { get; set; }
    }

    public delegate void CopyCompleteEventHandler(object sender, CopyCompleteEventArgs e);
}
