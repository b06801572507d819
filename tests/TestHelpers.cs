using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Tests
{
    internal static class TestHelpers
    {
        /// <summary>The repository's root, four folders above tests/bin/Config/net48.</summary>
        public static string RepoRoot => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        /// <summary>The build configuration these tests were built in (Debug, Release).</summary>
        public static string Configuration => new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).Parent.Name;

        /// <summary>A private field of the object, as the code under test holds it.</summary>
        public static T Get<T>(object target, string name) =>
            (T)target.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(target);

        public static string NewTempFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "kiosk-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                if (condition()) return true;
                Thread.Sleep(100);
            }
            return condition();
        }
    }
}
