using System;
using System.IO;

namespace HelperLibrary
{
    /// <summary>Appends timestamped lines to RelayModuleDeviceManager.log in the user's temp folder.</summary>
    public class LogReport
    {
        private static readonly object sync = new object();

        private static string FileName
        {
            get { return Path.Combine(Path.GetTempPath(), "RelayModuleDeviceManager.log"); }
        }

        public void WriteLine(string message)
        {
            lock (sync)
            {
                File.AppendAllText(FileName, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}{2}", DateTime.Now, message, Environment.NewLine));
            }
        }
    }
}
