/*
 * Tests of FilesFoldersCopier on a real temporary tree. xUnit makes a new instance per test, so
 * each test gets its own tree of a.txt, sub/b.txt and sub/deep/c.txt, a fresh copier with
 * recording handlers, and a Dispose that deletes the whole root. Handlers log the copier's Status
 * as each event fires, so the tests check the phase order as well as the results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Talvitra.FilesAndFoldersCopier;
using Xunit;

namespace Talvitra.Tests
{
    public class FilesFoldersCopierTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps tests from sharing a folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "copier-" + Guid.NewGuid().ToString("N"));
        private readonly string _source;
        private readonly string _destination;
        private readonly FilesFoldersCopier _copier = new FilesFoldersCopier();
        private readonly List<string> _events = new List<string>();
        private readonly List<ItemCopiedEventArgs> _copied = new List<ItemCopiedEventArgs>();
        private readonly List<CopyErrorEventArgs> _errors = new List<CopyErrorEventArgs>();
        private CopyCompleteEventArgs _complete;

        public FilesFoldersCopierTests()
        {
            _source = Path.Combine(_root, "source");
            _destination = Path.Combine(_root, "destination");
            Directory.CreateDirectory(Path.Combine(_source, "sub", "deep"));
            File.WriteAllText(Path.Combine(_source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(_source, "sub", "b.txt"), "beta");
            File.WriteAllText(Path.Combine(_source, "sub", "deep", "c.txt"), "gamma");

            _copier.ItemIndexed += (s, e) => _events.Add("indexed " + _copier.Status);
            _copier.IndexComplete += (s, e) => _events.Add("index complete " + e.TotalFoldersProcessed + " " + e.TotalFilesProcessed);
            _copier.ItemCopied += (s, e) =>
            {
                _copied.Add(e);
                _events.Add((e.IsFolder ? "copied folder " : "copied file ") + _copier.Status);
            };
            _copier.CopyError += (s, e) => _errors.Add(e);
            _copier.CopyComplete += (s, e) =>
            {
                _complete = e;
                _events.Add("complete " + _copier.Status);
            };
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void CopiesTreeAndReportsInOrder()
        {
            _copier.Copy(_source, _destination);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(_destination, "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(_destination, "sub", "b.txt")));
            Assert.Equal("gamma", File.ReadAllText(Path.Combine(_destination, "sub", "deep", "c.txt")));
            // Six index events are three folders, root included, plus three files; then come the
            // summary, three folder copies, three file copies and the final event.
            var expected = Enumerable.Repeat("indexed Indexing", 6)
                .Concat(new[] { "index complete 3 3" })
                .Concat(Enumerable.Repeat("copied folder CopyingFolders", 3))
                .Concat(Enumerable.Repeat("copied file CopyingFiles", 3))
                .Concat(new[] { "complete Stopped" });
            Assert.Equal(expected, _events);
            Assert.False(_complete.Cancelled);
            Assert.Empty(_errors);
            // File events build ItemCopied from the destination path, so its full name must match
            // the record's DestinationPath.
            Assert.All(_copied.Where(e => !e.IsFolder), e => Assert.Equal(e.ItemCopied.FullName, e.SourceFileItem.DestinationPath));
        }

        [Fact]
        public void CancelFromHandlerLeavesRestUncopied()
        {
            // Added after the constructor's handler, so the first file is recorded before Cancel;
            // the file loop then stops before the second file.
            _copier.ItemCopied += (s, e) => { if (!e.IsFolder) _copier.Cancel(); };
            _copier.Copy(_source, _destination);

            Assert.True(_complete.Cancelled);
            Assert.Equal(FilesFoldersCopierStatus.Stopped, _copier.Status);
            Assert.Single(_copied, e => !e.IsFolder);
            // Only that first file exists in the destination, because the folder phase had already
            // finished.
            Assert.Single(Directory.GetFiles(_destination, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void FailedItemIsReportedAndOthersAreCopied()
        {
            // A file stands where the folder "sub" must go, so it and all below it fail.
            Directory.CreateDirectory(_destination);
            File.WriteAllText(Path.Combine(_destination, "sub"), "in the way");
            _copier.Copy(_source, _destination);

            // Folders are created before files and parents before children, so the sub folder is
            // the first failure.
            Assert.Equal(Path.Combine(_source, "sub"), _errors[0].Source);
            Assert.Equal(Path.Combine(_destination, "sub"), _errors[0].Destination);
            Assert.All(_errors, e => Assert.NotNull(e.Exception));
            // Four failures: the sub folder, sub/deep beneath it, and b.txt and c.txt, whose
            // folders were never created.
            Assert.Equal(4, _errors.Count);
            Assert.Equal(4, _copied.Count(e => e.HasError));
            Assert.False(_copied.Single(e => e.ItemCopied.Name == "a.txt").HasError);
            // Files outside the blocked folder are still copied.
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(_destination, "a.txt")));
            Assert.False(_complete.Cancelled);
        }

        [Fact]
        public void MissingSourceEndsWithErrorAndComplete()
        {
            _copier.Copy(Path.Combine(_root, "missing"), _destination);

            Assert.Contains("missing", Assert.Single(_errors).Message);
            Assert.Equal(new[] { "complete Stopped" }, _events);
            // The missing source stops the run before any folder is created.
            Assert.False(Directory.Exists(_destination));
        }
    }
}
