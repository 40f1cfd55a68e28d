/*
 * Defines a tracing interface with a no-op implementation and a file-backed one. FileTrace opens
 * its file for appending when constructed, prefixes each formatted line with local time to the
 * millisecond, and flushes after every line so the text is on disk before the next call.
 */
using System;
using System.IO;

namespace pelvovo.Common
{
    public interface ITrace
    {
        void Trace(string format, params object[] args);
        void Close();
    }

    public class NullTrace : ITrace
    {
        public void Trace(string format, params object[] args) { }
        public void Close() { }
    }

    // Appends to <name>.txt in the folder path under the user's application data.
    public class FileTrace : ITrace
    {
        StreamWriter writer;

        public FileTrace(string path, string name)
        {
            // The path is appended by plain concatenation, so it needs a leading separator to
            // become a subfolder of application data.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + path;
            Directory.CreateDirectory(folder);
            writer = new StreamWriter(Path.Combine(folder, name + ".txt"), true);
        }

        public void Trace(string format, params object[] args)
        {
            writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + string.Format(format, args));
            writer.Flush();
        }

        public void Close()
        {
            writer.Close();
        }
    }
}
