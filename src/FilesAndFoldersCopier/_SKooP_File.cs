using System.IO;

namespace Talvitra.FilesAndFoldersCopier
{
    /// <summary>
    /// The copier's record of one indexed source file and the path it is copied to.
    /// </summary>
    public class _SKooP_File
    {
        public _SKooP_File(FileInfo sourceFile, string destinationPath)
        {
            SourceFile = sourceFile;
            DestinationPath = destinationPath;
        }

        public FileInfo SourceFile { get; set; }
        public string DestinationPath { get; set; }
    }
}
