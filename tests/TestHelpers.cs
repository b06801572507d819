using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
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

    /// <summary>
    /// A client's channel as a duplex service sees it: inside Call, OperationContext.Current hands
    /// it out as the callback channel (Mono's OperationContext takes any IContextChannel), and
    /// Close raises Closed as a closing client channel does. Test callbacks derive from it.
    /// </summary>
    internal class ClientChannel : IContextChannel
    {
        public event EventHandler Closed;
        public event EventHandler Closing { add { } remove { } }
        public event EventHandler Faulted { add { } remove { } }
        public event EventHandler Opened { add { } remove { } }
        public event EventHandler Opening { add { } remove { } }
        public CommunicationState State { get; private set; } = CommunicationState.Opened;

        /// <summary>Runs a service operation as if this client had called it.</summary>
        public void Call(Action operation)
        {
            OperationContext.Current = new OperationContext(this);
            try { operation(); }
            finally { OperationContext.Current = null; }
        }

        public void Close() { State = CommunicationState.Closed; Closed?.Invoke(this, EventArgs.Empty); }
        public void Close(TimeSpan timeout) => Close();
        public void Abort() => Close();
        public void Open() { }
        public void Open(TimeSpan timeout) { }
        public IAsyncResult BeginClose(AsyncCallback callback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
        public void EndClose(IAsyncResult result) => throw new NotSupportedException();
        public IAsyncResult BeginOpen(AsyncCallback callback, object state) => throw new NotSupportedException();
        public IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
        public void EndOpen(IAsyncResult result) => throw new NotSupportedException();
        public T GetProperty<T>() where T : class => null;
        public bool AllowOutputBatching { get; set; }
        public IInputSession InputSession => null;
        public EndpointAddress LocalAddress => null;
        public TimeSpan OperationTimeout { get; set; }
        public IOutputSession OutputSession => null;
        public EndpointAddress RemoteAddress => null;
        public string SessionId => null;
        public IExtensionCollection<IContextChannel> Extensions => null;
    }
}
