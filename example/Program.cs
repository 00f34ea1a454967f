/*
 * Command-line wrapper around FilesFoldersCopier: checks for exactly two arguments, writes a
 * console line for each of the five events, runs the copy on the calling thread and turns the
 * outcome into the exit code.
 */
using System;
using Talvitra.FilesAndFoldersCopier;

namespace Talvitra.Example
{
    // Copies SOURCE to DEST with FilesFoldersCopier and prints each event and the result.
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: mono Talvitra.Example.exe SOURCE DEST");
                // Exit code 2 marks wrong usage and is kept apart from 1, which means at least one
                // item failed.
                return 2;
            }

            var failed = false;
            var copier = new FilesFoldersCopier();
            copier.ItemIndexed += (s, e) => Console.WriteLine("indexed {0} {1}{2}", e.IsFolder ? "folder" : "file", e.ItemIndexed.FullName, e.HasError ? " (error)" : "");
            copier.IndexComplete += (s, e) => Console.WriteLine("index complete: {0} folders, {1} files, {2} ms", e.TotalFoldersProcessed, e.TotalFilesProcessed, e.TotalTimeInMilliseconds);
            copier.ItemCopied += (s, e) => Console.WriteLine("copied {0} {1}{2}", e.IsFolder ? "folder" : "file", e.ItemCopied.FullName, e.HasError ? " (error)" : "");
            copier.CopyError += (s, e) =>
            {
                // Copy runs synchronously, so this flag is final by the time Main reads it after
                // the call.
                failed = true;
                // The message is set only for whole-run errors such as a missing source; item
                // errors carry source, destination and exception instead.
                Console.WriteLine("error: " + (e.Message ?? e.Source + " -> " + e.Destination + ": " + e.Exception.Message));
            };
            copier.CopyComplete += (s, e) => Console.WriteLine("complete: cancelled {0}, {1} ms", e.Cancelled, e.TotalTimeInMilliseconds);

            copier.Copy(args[0], args[1]);
            return failed ? 1 : 0;
        }
    }
}
