// Stands in for the phone and the Xamarin.Forms platform renderer: starts App as the Android
// platform project does (Forms.Init, LoadApplication), shows its pages, sends Appearing and
// Disappearing, shows alerts and waits for their answers, and runs the app's work on one main
// thread. What the app prints (alerts, the device stand-ins) is kept in Output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Zallanix;

namespace PhoneHost
{
    public static partial class Phone
    {
        static MainThread main;
        static readonly List<string> output = new List<string>();
        static readonly Queue<Action<bool>> waitingAlerts = new Queue<Action<bool>>();
        static int httpInFlight;
        static HttpWatch httpWatch;

        /// <summary>Every line printed so far: alerts, screens, and what the device stand-ins print.</summary>
        public static IReadOnlyList<string> Output
        {
            get { lock (output) return output.ToList(); }
        }

        /// <summary>The page on the screen.</summary>
        public static Page Page => Run(CurrentPage);

        static void Setup()
        {
            Console.SetOut(new Tee(Console.Out));
            // The app blocks the main thread on .Result while a new HttpClient's first request
            // starts on the thread pool; a pool left to grow slowly would start it late.
            ThreadPool.SetMinThreads(32, 32);
            main = new MainThread { AfterWork = ShowCurrentPage };
            httpWatch = new HttpWatch();
            Device.PlatformServices = new PlatformServices(main);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            MessagingCenter.Subscribe<Page, AlertArguments>(output, Page.AlertSignalName, (page, alert) =>
            {
                Console.WriteLine("[phone] alert: " + alert.Title + ": " + alert.Message + " [" + string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(b => b != null)) + "]");
                if (alert.Accept == null)
                    main.Post(() => alert.SetResult(false));
                else
                    waitingAlerts.Enqueue(alert.SetResult);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(output, Page.ActionSheetSignalName, (page, sheet) =>
            {
                Console.WriteLine("[phone] action sheet: " + sheet.Title + " [" + string.Join("/", sheet.Buttons) + "] " + sheet.Cancel);
                waitingAlerts.Enqueue(yes => sheet.SetResult(yes ? sheet.Buttons.FirstOrDefault() : sheet.Cancel));
            });
        }

        /// <summary>Starts a new App on the main thread and shows its MainPage, as the platform does at launch.</summary>
        public static void Start()
        {
            if (main == null)
                Setup();
            Run(() =>
            {
                waitingAlerts.Clear();
                var app = new App();
                app.PropertyChanging += (s, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                        app.MainPage?.SendDisappearing();
                };
                app.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Application.MainPage))
                        ShowMainPage(app.MainPage);
                };
                ShowMainPage(app.MainPage);
                app.SendStart();
            });
            RunUntilIdle();
            Console.WriteLine("now on " + Page?.GetType().Name);
        }

        static void ShowMainPage(Page page)
        {
            if (page == null)
                return;
            page.IsPlatformEnabled = true;
            if (page is Shell shell)
                shell.Navigated += (s, e) => ShowCurrentPage();
            page.SendAppearing();
            ShowCurrentPage();
        }

        /// <summary>
        /// What the renderer does after a navigation: the current ShellContent's page is created
        /// (the Shell, having appeared, then sends its Appearing) and enabled for the platform.
        /// </summary>
        static void ShowCurrentPage()
        {
            var page = CurrentPage();
            if (page != null)
                page.IsPlatformEnabled = true;
        }

        static Page CurrentPage()
        {
            var mainPage = Application.Current?.MainPage;
            if (!(mainPage is Shell shell))
                return mainPage;
            var section = shell.CurrentItem?.CurrentItem;
            if (section == null)
                return shell;
            if (section.Stack.Count > 1)
                return section.Stack[section.Stack.Count - 1];
            return ((IShellContentController)section.CurrentItem).GetOrCreateContent();
        }

        /// <summary>Runs the function on the main thread and returns its result.</summary>
        public static T Run<T>(Func<T> function)
        {
            T result = default;
            main.Invoke(() => result = function());
            return result;
        }

        public static void Run(Action action) => main.Invoke(action);

        /// <summary>
        /// Waits until the main thread has nothing queued, no HTTP request or handler is under way
        /// and nothing has happened for a short while, or until the timeout.
        /// </summary>
        public static bool RunUntilIdle(int timeoutMilliseconds = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMilliseconds)
            {
                // A handler still running is idle only while it waits for the user's answer to an alert.
                if (main.IsIdleFor(100) && Volatile.Read(ref httpInFlight) == 0 && (main.Operations == 0 || waitingAlerts.Count > 0))
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        /// <summary>Echoes every line written to Console.Out and keeps it in Output.</summary>
        class Tee : TextWriter
        {
            readonly TextWriter inner;
            readonly StringBuilder line = new StringBuilder();

            public Tee(TextWriter inner) => this.inner = inner;

            public override Encoding Encoding => inner.Encoding;

            public override void Write(char value)
            {
                inner.Write(value);
                if (value == '\n')
                {
                    lock (output)
                        output.Add(line.ToString().TrimEnd('\r'));
                    line.Clear();
                }
                else
                    line.Append(value);
            }

            public override void Flush() => inner.Flush();
        }

        /// <summary>
        /// Counts the HTTP requests in flight, so that idle waits for the server's replies: HttpClient
        /// writes RequestStart on the caller's thread before it hands the request to the thread pool,
        /// and RequestStop once the reply's content is read, just before the app's continuation is posted.
        /// </summary>
        class HttpWatch : EventListener
        {
            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http")
                    EnableEvents(source, EventLevel.Informational);
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart")
                    Interlocked.Increment(ref httpInFlight);
                else if (e.EventName == "RequestStop")
                {
                    // The main thread stays busy until the continuation posted next has run.
                    main.Post(() => { });
                    Interlocked.Decrement(ref httpInFlight);
                }
            }
        }
    }
}
