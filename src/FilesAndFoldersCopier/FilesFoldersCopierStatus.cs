/*
 * Status values numbered implicitly from 0, Stopped, through 4, CopyingFiles.
 */
namespace Talvitra.FilesAndFoldersCopier
{
    public enum FilesFoldersCopierStatus
    {
        Stopped,
        Started,
        Indexing,
        CopyingFolders,
        CopyingFiles
    }
}
