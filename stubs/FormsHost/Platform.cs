// Stand-in for a Xamarin.Forms phone platform: the platform services (UI thread, timers, OpenUri, system
// resources) that a platform package would give Xamarin.Forms. No drawing: see Phone.cs and Screen.cs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace FormsHost
{
    // The one UI thread: runs what is posted to it, in order. Installed as its thread's SynchronizationContext,
    // so the app's await continuations come back here.
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        readonly Action<Exception> onError;
        readonly Action afterItem;
        volatile bool busy;
        long lastActivity = Stopwatch.GetTimestamp();

        public UiThread(Action<Exception> onError, Action afterItem)
        {
            this.onError = onError;
            this.afterItem = afterItem;
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool OnThread => Thread.CurrentThread == thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var item in queue.GetConsumingEnumerable())
            {
                busy = true;
                // An exception from posted work goes to onError and the loop moves on to the next
                // item, skipping afterItem. On a phone, an unhandled exception on the main thread
                // ends the app instead.
                try { item(); afterItem(); }
                catch (Exception e) { onError(e); }
                finally { busy = false; Touch(); }
            }
        }

        public void Touch() => Interlocked.Exchange(ref lastActivity, Stopwatch.GetTimestamp());

        public void Run(Action action)
        {
            Touch();
            try { queue.Add(action); } catch (InvalidOperationException) { } // stopped
        }

        public override void Post(SendOrPostCallback d, object state) => Run(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; });

        public override SynchronizationContext CreateCopy() => this;

        // Runs func on the UI thread and waits for its result.
        public T Invoke<T>(Func<T> func)
        {
            if (OnThread) return func();
            if (queue.IsAddingCompleted) throw new ObjectDisposedException(nameof(Phone));
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Run(() => { try { done.SetResult(func()); } catch (Exception e) { done.SetException(e); } });
            return done.Task.GetAwaiter().GetResult();
        }

        // Nothing queued, nothing running, and nothing happened for `settle`.
        public bool Quiet(TimeSpan settle) =>
            queue.Count == 0 && !busy && Stopwatch.GetElapsedTime(Interlocked.Read(ref lastActivity)) >= settle;

        public bool Empty => queue.Count == 0 && !busy;

        public void Stop() => queue.CompleteAdding();
    }

    // Counts HTTP requests in flight (HttpClient's diagnostic events), so the phone is not idle while one runs.
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static int inFlight;
        static IDisposable subscription;
        public static Action Activity = () => { };

        public static int InFlight => Volatile.Read(ref inFlight);

        public static void Install()
        {
            if (subscription == null) subscription = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this, (name, _, _) => name.StartsWith("System.Net.Http.HttpRequestOut"));
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
            else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
            Activity();
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }

    sealed class PlatformServices : IPlatformServices
    {
        readonly UiThread ui;
        readonly Action<Uri> open;
        readonly Action quit;

        public PlatformServices(UiThread ui, Action<Uri> open, Action quit)
        {
            this.ui = ui;
            this.open = open;
            this.quit = quit;
        }

        public string RuntimePlatform => "FormsHost";
        public bool IsInvokeRequired => !ui.OnThread;
        /// <summary>
        /// Always Light, whatever the host's setting, whereas a phone reports the system theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => ui.Run(action);

        public Ticker CreateTicker() => new HostTicker(ui);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => ui.Run(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else timer.Dispose();
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void OpenUriAction(Uri uri) => open(uri);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) =>
            Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        /// <summary>
        /// A fixed table that ignores targetElementType and useOldSizes, whereas real platforms
        /// size fonts per element type and device.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 12,
            NamedSize.Medium => 16,
            NamedSize.Large => 20,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Header => 22,
            NamedSize.Subtitle => 18,
            NamedSize.Title => 24,
            _ => 14,
        };

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Gives an empty stream for any uri without fetching it, whereas platform packages
        /// download the content.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
            Task.FromResult(Stream.Null);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        public void QuitApplication() => quit();

        /// <summary>
        /// Every native view measures 100 by 20 whatever the constraints, whereas platforms measure
        /// the native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(100, 20));
    }

    // Animation clock: ticks on the UI thread every 16 ms while animations run.
    sealed class HostTicker : Ticker
    {
        readonly UiThread ui;
        Timer timer;

        public HostTicker(UiThread ui) { this.ui = ui; }

        protected override void EnableTimer() =>
            timer = new Timer(_ => ui.Run(() => SendSignals()), null, 16, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    sealed class HostDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(1080, 1920);
        public override Size ScaledScreenSize => new Size(360, 640);
        public override double ScalingFactor => 3;
    }

    // System styles: empty styles under the Device.Styles keys.
    sealed class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Styles with no setters, so these keys change nothing, unlike platform styles that set
        /// fonts and colors.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary
        {
            [Device.Styles.TitleStyleKey] = new Style(typeof(Label)),
            [Device.Styles.SubtitleStyleKey] = new Style(typeof(Label)),
            [Device.Styles.BodyStyleKey] = new Style(typeof(Label)),
            [Device.Styles.CaptionStyleKey] = new Style(typeof(Label)),
            [Device.Styles.ListItemTextStyleKey] = new Style(typeof(Label)),
            [Device.Styles.ListItemDetailTextStyleKey] = new Style(typeof(Label)),
        };
    }
}
