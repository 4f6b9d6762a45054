// Stands in for the Xamarin.Forms Android platform's services (what Forms.Init sets up): the main
// thread with its looper, timers, animation ticks, named font sizes, native sizes, and the
// system resources.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneHost
{
    /// <summary>The phone's one main thread: a work queue that is also its SynchronizationContext.</summary>
    class MainThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public readonly Thread Thread;
        int busy;
        long lastWork = Environment.TickCount64;

        public MainThread()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public bool IsIdleFor(int ms) => queue.Count == 0 && busy == 0 && Environment.TickCount64 - Interlocked.Read(ref lastWork) > ms;

        /// <summary>The app's async void handlers still running (they tell their context when they start and end).</summary>
        public int Operations => Volatile.Read(ref operations);
        int operations;

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        /// <summary>Runs after each piece of work, as the renderer reacts to what the work changed.</summary>
        public Action AfterWork;

        public void Post(Action action)
        {
            Interlocked.Exchange(ref lastWork, Environment.TickCount64);
            queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the action on the main thread and waits for it; its exception comes back here.</summary>
        public void Invoke(Action action)
        {
            if (Thread.CurrentThread == Thread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Interlocked.Increment(ref busy);
                try
                {
                    action();
                    AfterWork?.Invoke();
                }
                catch (Exception e)
                {
                    // An async void handler's exception lands here, as it would crash the app's looper.
                    Console.WriteLine("[phone] exception: " + e.GetBaseException().Message);
                }
                finally
                {
                    Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                    Interlocked.Decrement(ref busy);
                }
            }
        }
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainThread main;
        // Running timers, kept from the garbage collector.
        static readonly HashSet<Timer> timers = new HashSet<Timer>();

        public PlatformServices(MainThread main) => this.main = main;

        public bool IsInvokeRequired => Thread.CurrentThread != main.Thread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => main.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => main.Post(() =>
            {
                if (!callback())
                {
                    lock (timers)
                        timers.Remove(timer);
                    timer.Dispose();
                }
            }));
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, interval);
        }

        public Ticker CreateTicker() => new PhoneTicker(main);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        // Android's sizes in scaled pixels.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Title: return 24;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("no isolated storage on this phone");

        public void OpenUriAction(Uri uri) => Console.WriteLine($"[phone] browser opens {uri}");

        public void QuitApplication() => Console.WriteLine("[phone] the app quits");

        // Nothing is drawn, so every view measures as one line of a phone screen.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(360, 40));
    }

    /// <summary>Animation frames, about 60 a second, on the main thread.</summary>
    class PhoneTicker : Ticker
    {
        readonly MainThread main;
        Timer timer;

        public PhoneTicker(MainThread main) => this.main = main;

        protected override void EnableTimer() => timer = new Timer(_ => main.Post(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer() => timer?.Dispose();
    }

    class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
