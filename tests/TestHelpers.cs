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

        /// <summary>
        /// Process ids whose command line names this program. Mono reports other managed programs
        /// as "mono-sgen", so the command line is what tells them apart.
        /// </summary>
        public static int[] ProcessesRunning(string exeName)
        {
            return Directory.GetDirectories("/proc").Select(Path.GetFileName)
                .Where(n => n.All(char.IsDigit)).Select(int.Parse)
                .Where(pid =>
                {
                    try { return File.ReadAllText("/proc/" + pid + "/cmdline").Contains(exeName); }
                    catch (Exception) { return false; }
                }).ToArray();
        }

        public static void KillAll(string exeName)
        {
            foreach (var pid in ProcessesRunning(exeName))
            {
                try { Process.GetProcessById(pid).Kill(); } catch (Exception) { }
            }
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
