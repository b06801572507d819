/*
 * All trace text passes through Write or WriteLine into Append. Append checks the size, rotates
 * the file if needed and then appends, all under one lock. Rotate shifts the numbered pieces
 * before the current file is moved to .1.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace HelperLibrary
{
    /// <summary>
    /// Writes trace output to a text file. When a write would take the file past MaxFileSize the
    /// file is moved aside as FileName.1 (older pieces shift to .2, .3, ...), keeping PiecesCount
    /// pieces with the current one. Nothing is written while Enabled is false.
    /// </summary>
    public class TextLogWriterTraceListener : TraceListener
    {
        /// <summary>
        /// The lock belongs to each instance, so two listeners writing the same FileName do not
        /// hold the same lock.
        /// </summary>
        private readonly object sync = new object();
        private bool isAttached;

        public string FileName { get; private set; }
        public long MaxFileSize { get; set; } = 10485760;
        public int PiecesCount { get; set; } = 4;
        public bool Enabled { get; set; } = true;

        public TextLogWriterTraceListener(string fileName, string name) : base(name)
        {
            FileName = fileName;
        }

        /// <summary>Adds this listener to Trace.Listeners, or removes it.</summary>
        public bool IsAttachedToTraceListeners
        {
            get { return isAttached; }
            set
            {
                // Returning early when nothing changes keeps the listener from being added to
                // Trace.Listeners twice.
                if (value == isAttached)
                    return;
                if (value)
                    Trace.Listeners.Add(this);
                else
                    Trace.Listeners.Remove(this);
                isAttached = value;
            }
        }

        public override void Write(string message)
        {
            Append(message);
        }

        public override void WriteLine(string message)
        {
            // Only WriteLine adds these prefixes, so text sent through Write has no time or thread
            // id. With both options set, a line reads "<local time> [7] message".
            var prefix = (TraceOutputOptions & TraceOptions.DateTime) != 0 ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") : string.Empty;
            if ((TraceOutputOptions & TraceOptions.ThreadId) != 0)
                prefix += string.Format("[{0}] ", System.Threading.Thread.CurrentThread.ManagedThreadId);
            Append(prefix + message + Environment.NewLine);
        }

        private void Append(string text)
        {
            if (!Enabled || string.IsNullOrEmpty(text))
                return;

            lock (sync)
            {
                var file = new FileInfo(FileName);
                // A file that is empty never rotates, so one message larger than MaxFileSize is
                // still written whole. The check adds the length of text in characters to the file
                // length in bytes.
                if (file.Exists && file.Length > 0 && file.Length + text.Length > MaxFileSize)
                    Rotate();
                File.AppendAllText(FileName, text);
            }
        }

        private void Rotate()
        {
            // With one piece or fewer, no history is kept and the current file is deleted.
            if (PiecesCount <= 1)
            {
                File.Delete(FileName);
                return;
            }
            // With PiecesCount 4, this deletes .3, the loop moves .2 to .3 and .1 to .2, and then
            // the current file becomes .1, leaving four files in all.
            File.Delete(FileName + "." + (PiecesCount - 1));
            for (int i = PiecesCount - 2; i >= 1; i--)
            {
                if (File.Exists(FileName + "." + i))
                    File.Move(FileName + "." + i, FileName + "." + (i + 1));
            }
            File.Move(FileName, FileName + ".1");
        }
    }
}
