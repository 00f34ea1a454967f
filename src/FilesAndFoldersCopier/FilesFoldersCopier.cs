/*
 * Indexing walks the source tree depth-first into two lists, folder pairs in pre-order and file
 * records, and the copy phase replays them. Every folder is created before any file is copied, so
 * a file's destination folder already exists unless creating it failed. Status steps through
 * Started, Indexing, CopyingFolders and CopyingFiles, and the finally block sets Stopped and
 * raises CopyComplete on every exit. The cancel flag is checked before each item, so a handler can
 * stop the run from inside an event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Talvitra.FilesAndFoldersCopier
{
    /// <summary>
    /// Copies a folder tree: indexes the source first, then creates the destination folders and
    /// copies the files, overwriting. Copy() runs synchronously and reports each step through the
    /// events; a failed item raises CopyError and the run goes on.
    /// </summary>
    public class FilesFoldersCopier
    {
        /// <summary>
        /// Volatile so a Cancel issued on another thread is seen by the running loops.
        /// </summary>
        private volatile bool _cancelRequested;

        public FilesFoldersCopierStatus Status { get; private set; }

        public event ItemIndexedEventHandler ItemIndexed;
        public event IndexCompleteEventHandler IndexComplete;
        public event ItemCopiedEventHandler ItemCopied;
        public event CopyCompleteEventHandler CopyComplete;
        public event CopyErrorEventHandler CopyError;

        /// <summary>
        /// Stops the running copy before its next item.
        /// </summary>
        public void Cancel()
        {
            _cancelRequested = true;
        }

        public void Copy(string sourceFolder, string destinationFolder)
        {
            // Cleared for each run, so a Cancel made before Copy starts has no effect on it.
            _cancelRequested = false;
            var totalTime = Stopwatch.StartNew();
            Status = FilesFoldersCopierStatus.Started;
            try
            {
                var source = new DirectoryInfo(sourceFolder);
                if (!source.Exists)
                {
                    // A missing source reports only this error and then CopyComplete from the
                    // finally block; IndexComplete is not raised and nothing is created.
                    CopyError?.Invoke(this, new CopyErrorEventArgs("Source folder does not exist: " + sourceFolder));
                    return;
                }

                Status = FilesFoldersCopierStatus.Indexing;
                var indexTime = Stopwatch.StartNew();
                var folders = new List<string[]>();
                var files = new List<_SKooP_File>();
                IndexFolder(source, destinationFolder, folders, files);
                // A cancel during indexing leaves the lists partial and skips IndexComplete.
                if (_cancelRequested)
                    return;
                // The folder count includes the source root: a root holding sub and sub/deep gives
                // 3 folders.
                IndexComplete?.Invoke(this, new IndexCompleteEventArgs(folders.Count, files.Count, (int)indexTime.ElapsedMilliseconds));

                // folders holds { source, destination } pairs, parents before their children.
                Status = FilesFoldersCopierStatus.CopyingFolders;
                foreach (var folder in folders)
                {
                    if (_cancelRequested)
                        return;
                    var itemTime = Stopwatch.StartNew();
                    var hasError = false;
                    try
                    {
                        // CreateDirectory also makes missing parents and succeeds on an existing
                        // folder; a file standing at the path makes it throw.
                        Directory.CreateDirectory(folder[1]);
                    }
                    catch (Exception exc)
                    {
                        hasError = true;
                        CopyError?.Invoke(this, new CopyErrorEventArgs(folder[0], folder[1], exc));
                    }
                    // Raised for failed folders too, with hasError set, so handlers see one
                    // ItemCopied per indexed folder.
                    ItemCopied?.Invoke(this, new ItemCopiedEventArgs(new DirectoryInfo(folder[1]), true, null, (int)itemTime.ElapsedMilliseconds, hasError));
                }

                Status = FilesFoldersCopierStatus.CopyingFiles;
                foreach (var file in files)
                {
                    if (_cancelRequested)
                        return;
                    var itemTime = Stopwatch.StartNew();
                    var hasError = false;
                    try
                    {
                        // Overwrites an existing destination file; if its folder could not be
                        // created, this throws and the file is reported as failed.
                        file.SourceFile.CopyTo(file.DestinationPath, true);
                    }
                    catch (Exception exc)
                    {
                        hasError = true;
                        CopyError?.Invoke(this, new CopyErrorEventArgs(file.SourceFile.FullName, file.DestinationPath, exc));
                    }
                    ItemCopied?.Invoke(this, new ItemCopiedEventArgs(new FileInfo(file.DestinationPath), false, file, (int)itemTime.ElapsedMilliseconds, hasError));
                }
            }
            finally
            {
                Status = FilesFoldersCopierStatus.Stopped;
                // Cancelled reflects the flag at the end, so a Cancel made from the last item's
                // handler still reports true.
                CopyComplete?.Invoke(this, new CopyCompleteEventArgs(_cancelRequested) { TotalTimeInMilliseconds = (int)totalTime.ElapsedMilliseconds });
            }
        }

        /// <summary>
        /// Adds the folder and everything below it; a folder whose entries cannot be read is
        /// reported with hasError and is copied empty.
        /// </summary>
        private void IndexFolder(DirectoryInfo folder, string destination, List<string[]> folders, List<_SKooP_File> files)
        {
            var itemTime = Stopwatch.StartNew();
            // Added before its entries are read, which puts every parent ahead of its children and
            // lets the folder loop create them in order.
            folders.Add(new[] { folder.FullName, destination });
            FileSystemInfo[] entries;
            try
            {
                entries = folder.GetFileSystemInfos();
            }
            catch (Exception)
            {
                // An unreadable folder is only flagged in ItemIndexed, not reported through
                // CopyError; it stays in the list and is created empty.
                ItemIndexed?.Invoke(this, new ItemIndexedEventArgs(folder, true, (int)itemTime.ElapsedMilliseconds, true));
                return;
            }
            ItemIndexed?.Invoke(this, new ItemIndexedEventArgs(folder, true, (int)itemTime.ElapsedMilliseconds, false));

            foreach (var entry in entries)
            {
                if (_cancelRequested)
                    return;
                var target = Path.Combine(destination, entry.Name);
                // Anything that is not a DirectoryInfo is treated as a file.
                if (entry is DirectoryInfo)
                {
                    IndexFolder((DirectoryInfo)entry, target, folders, files);
                }
                else
                {
                    // Restarted so each file's time covers only its own indexing, not the folder
                    // read before it.
                    itemTime.Restart();
                    files.Add(new _SKooP_File((FileInfo)entry, target));
                    ItemIndexed?.Invoke(this, new ItemIndexedEventArgs(entry, false, (int)itemTime.ElapsedMilliseconds, false));
                }
            }
        }
    }
}
