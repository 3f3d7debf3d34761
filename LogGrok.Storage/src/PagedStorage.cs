/*
 * Keeps fixed-size byte pages in a temporary file that is deleted when the stream closes. Page
 * numbers come from ReservePage, and each page sits at offset pageSize × pageNumber, with reads
 * and writes locking the stream so the seek and the transfer stay paired.
 */
using System.IO;
using System.Threading;

namespace LogGrok.Storage
{
    public class PagedStorage
    {
        private readonly int _pageSize;
        private readonly Stream _file;
        /// <summary>
        /// Starts at -1 so the first reserved page is 0.
        /// </summary>
        private int _pageCount = -1;

        public PagedStorage(int pageSize)
        {
            _pageSize = pageSize;

            var path = Path.GetTempFileName();
            var options = FileOptions.SequentialScan | FileOptions.DeleteOnClose;
            _file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 64 * 1024, options);
            File.SetAttributes(path, FileAttributes.Temporary);
        }

        public int ReservePage()
        {
            return Interlocked.Increment(ref _pageCount);
        }

        public byte[] LoadPage(int pageNumber)
        {
            lock(_file)
            {
                var data = new byte[_pageSize];
                // For example, page 3 with 4096-byte pages starts at byte 12288; checked throws on
                // int overflow instead of seeking to a wrapped offset.
                _file.Position = checked(_pageSize * pageNumber);
                _file.Read(data, 0, _pageSize);
                return data;
            }
        }

        public void StorePage(int pageNumber, byte[] bytes)
        {
            lock (_file)
            {
                _file.Position = checked(_pageSize * pageNumber);
                // bytes must hold at least _pageSize bytes.
                _file.Write(bytes, 0, _pageSize);
            }
        }
    }
}
