using System.IO;

namespace LogGrok.LogParserBase
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads count bytes into the buffer's start, calling Read again after a short read, until
        /// they are all read or the stream ends; returns how many were read.
        /// </summary>
        public static int ReadFully(this Stream stream, byte[] buffer, int count)
        {
            int read = 0, got;
            while (read < count && (got = stream.Read(buffer, read, count - read)) > 0)
                read += got;
            return read;
        }
    }
}
