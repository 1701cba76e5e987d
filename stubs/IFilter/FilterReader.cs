// Stand-in for EPocalipse.IFilter's FilterReader (text from files through the Windows IFilter
// handlers), which can't be had here. It reads plain-text files; any other file (NUL bytes in its
// start, without a UTF-16 or UTF-32 byte order mark) fails as where no filter is registered.
using System;
using System.IO;

namespace EPocalipse.IFilter
{
    public class FilterReader : TextReader
    {
        readonly StreamReader reader;

        public FilterReader(string path)
        {
            var head = new byte[4096];
            int length;
            using (var stream = File.OpenRead(path))
                length = stream.Read(head, 0, head.Length);
            bool unicode = length >= 2 && ((head[0] == 0xFF && head[1] == 0xFE) || (head[0] == 0xFE && head[1] == 0xFF)) ||
                length >= 4 && head[0] == 0 && head[1] == 0 && head[2] == 0xFE && head[3] == 0xFF;
            if (!unicode && Array.IndexOf(head, (byte)0, 0, length) >= 0)
                throw new NotSupportedException(path);
            reader = new StreamReader(path, true);
        }

        public override int Read(char[] buffer, int index, int count)
        {
            return reader.Read(buffer, index, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                reader.Dispose();
            base.Dispose(disposing);
        }
    }
}
