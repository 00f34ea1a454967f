/*
 * Event data holding one settable message string, with the matching handler delegate type for
 * error events.
 */
using System;

namespace Talvitra.FilesAndFoldersCopier
{
    public partial class CopyErrorEventArgs : EventArgs
    {
        public CopyErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public delegate void CopyErrorEventHandler(object sender, CopyErrorEventArgs e);
}
