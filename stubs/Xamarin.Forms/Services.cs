// Stand-in for Xamarin.Forms (not served by the package registry): Forms.Init, Device, DependencyService, MessagingCenter, Command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        // Head/tests set this to receive Device.OpenUri addresses.
        public static Action<Uri> OpenUriAction { get; set; }

        public static void Init(string platform)
        {
            Device.RuntimePlatform = platform;
            IsInitialized = true;
        }
    }

    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";
        public const string macOS = "macOS";
        public const string GTK = "GTK";
        public const string Tizen = "Tizen";
        public const string WPF = "WPF";

        static readonly HashSet<Timer> s_timers = new HashSet<Timer>();

        public static string RuntimePlatform { get; internal set; } = "";
        public static TargetIdiom Idiom { get; internal set; } = TargetIdiom.Phone;
        /// <summary>
        /// Always false in this stub, so callers never switch threads. In Xamarin.Forms it is true
        /// whenever the calling thread is not the main thread.
        /// </summary>
        public static bool IsInvokeRequired => false;
        public static IReadOnlyList<string> Flags { get; } = new List<string>();

        /// <summary>
        /// Runs the action at once and synchronously on the calling thread. Xamarin.Forms instead
        /// queues it to run later on the main thread.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => action();

        /// <summary>
        /// These overloads run the work inline on the caller's thread, not on the main thread as
        /// Xamarin.Forms does. An exception thrown synchronously by the delegate escapes from the
        /// call itself rather than being carried by the returned task.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action) { action(); return Task.CompletedTask; }
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => Task.FromResult(func());
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();
        public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => funcTask();

        /// <summary>
        /// Only forwards to Forms.OpenUriAction and does nothing when that is unset. Xamarin.Forms
        /// asks the platform to open the address.
        /// </summary>
        public static void OpenUri(Uri uri) => Forms.OpenUriAction?.Invoke(uri);

        // Calls callback every interval while it returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            Timer timer = null;
            var gate = new object();
            // The callback runs on a thread-pool thread of System.Threading.Timer, not on the main
            // thread as in Xamarin.Forms. In this stub an exception from the callback is swallowed
            // and ends the timer, and an interval under one millisecond is raised to one.
            timer = new Timer(_ =>
            {
                lock (gate)
                {
                    bool again;
                    try { again = callback(); }
                    catch { again = false; }
                    if (!again)
                    {
                        lock (s_timers) s_timers.Remove(timer);
                        timer.Dispose();
                    }
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            lock (s_timers) s_timers.Add(timer);
            var ms = Math.Max(1, (long)interval.TotalMilliseconds);
            timer.Change(ms, ms);
        }

        // Android defaults, in device-independent units.
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // The target type and useOldSizes are ignored and the sizes are fixed. Xamarin.Forms
            // asks the running platform, whose answer can differ by platform and element type.
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);
        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        internal Type Implementor { get; }
    }

    public static class DependencyService
    {
        static readonly object s_lock = new object();
        static readonly List<Type> s_types = new List<Type>();
        static readonly Dictionary<Type, Type> s_implementations = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> s_singletons = new Dictionary<Type, object>();
        static readonly Dictionary<Type, object> s_created = new Dictionary<Type, object>();
        static readonly HashSet<System.Reflection.Assembly> s_scanned = new HashSet<System.Reflection.Assembly>();

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (s_lock)
            {
                if (s_singletons.TryGetValue(typeof(T), out var single)) return (T)single;
                var impl = FindImplementation(typeof(T));
                if (impl == null)
                {
                    ScanAssemblies();
                    impl = FindImplementation(typeof(T));
                }
                if (impl == null) return (T)s_singletons.Values.LastOrDefault(v => v is T);
                if (fetchTarget == DependencyFetchTarget.NewInstance) return (T)Activator.CreateInstance(impl);
                if (!s_created.TryGetValue(impl, out var created)) s_created[impl] = created = Activator.CreateInstance(impl);
                return (T)created;
            }
        }

        static Type FindImplementation(Type target) =>
            s_implementations.TryGetValue(target, out var impl) ? impl : s_types.LastOrDefault(t => target.IsAssignableFrom(t));

        // [assembly: Dependency(typeof(X))] in any loaded assembly registers X, as in Xamarin.Forms.
        static void ScanAssemblies()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!s_scanned.Add(asm) || asm.IsDynamic) continue;
                try
                {
                    foreach (DependencyAttribute a in asm.GetCustomAttributes(typeof(DependencyAttribute), false))
                        if (a.Implementor != null && !s_types.Contains(a.Implementor)) s_types.Add(a.Implementor);
                }
                catch (Exception) { }
            }
        }

        public static void Register<T>() where T : class
        {
            lock (s_lock) if (!s_types.Contains(typeof(T))) s_types.Add(typeof(T));
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (s_lock) { s_implementations[typeof(T)] = typeof(TImpl); s_singletons.Remove(typeof(T)); }
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            lock (s_lock) s_singletons[typeof(T)] = instance;
        }

        public static T Resolve<T>(DependencyFetchTarget fallbackFetchTarget = DependencyFetchTarget.GlobalInstance) where T : class => Get<T>(fallbackFetchTarget);
    }

    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
        void Send<TSender>(TSender sender, string message) where TSender : class;
        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;
        void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
        void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
    }

    public class MessagingCenter : IMessagingCenter
    {
        sealed class Subscription
        {
            /// <summary>
            /// Held as a strong reference, so a subscriber that never unsubscribes stays alive.
            /// Xamarin.Forms keeps subscribers through weak references.
            /// </summary>
            public object Subscriber;
            public Action<object, object> Callback;
        }

        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        static readonly Dictionary<(string, Type, Type), List<Subscription>> s_subs = new Dictionary<(string, Type, Type), List<Subscription>>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => Instance.Send(sender, message, args);
        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Instance.Send(sender, message);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Instance.Unsubscribe<TSender>(subscriber, message);

        internal static bool HasSubscribers<TSender, TArgs>(string message)
        {
            lock (s_subs) return s_subs.TryGetValue((message, typeof(TSender), typeof(TArgs)), out var l) && l.Count > 0;
        }

        internal static void ClearSubscribers() { lock (s_subs) s_subs.Clear(); }

        static void InnerSend(string message, Type senderType, Type argType, object sender, object args)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            List<Subscription> snapshot;
            lock (s_subs)
            {
                if (!s_subs.TryGetValue((message, senderType, argType), out var list)) return;
                snapshot = list.ToList();
            }
            foreach (var s in snapshot)
            {
                bool still;
                lock (s_subs) still = s_subs.TryGetValue((message, senderType, argType), out var l) && l.Contains(s);
                if (still) s.Callback(sender, args);
            }
        }

        static void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, Action<object, object> callback)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (s_subs)
            {
                var key = (message, senderType, argType);
                if (!s_subs.TryGetValue(key, out var list)) s_subs[key] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = subscriber, Callback = callback });
            }
        }

        static void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            lock (s_subs)
            {
                var key = (message, senderType, argType);
                if (!s_subs.TryGetValue(key, out var list)) return;
                list.RemoveAll(s => s.Subscriber == subscriber);
                if (list.Count == 0) s_subs.Remove(key);
            }
        }

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);
        }

        void IMessagingCenter.Send<TSender>(TSender sender, string message)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), null, sender, null);
        }

        void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), (s, a) =>
            {
                var send = (TSender)s;
                if (source == null || send == source) callback(send, (TArgs)a);
            });
        }

        void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source)
        {
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), null, (s, a) =>
            {
                var send = (TSender)s;
                if (source == null || send == source) callback(send);
            });
        }

        void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => InnerUnsubscribe(message, typeof(TSender), typeof(TArgs), subscriber);
        void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => InnerUnsubscribe(message, typeof(TSender), null, subscriber);
    }

    public class Command : ICommand
    {
        readonly Func<object, bool> _canExecute;
        readonly Action<object> _execute;

        public Command(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action execute) : this(o => execute())
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        public Command(Action execute, Func<bool> canExecute) : this(o => execute(), o => canExecute())
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);
        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute)
            : base(o => { if (IsValidParameter(o)) execute((T)o); })
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(o => { if (IsValidParameter(o)) execute((T)o); }, o => IsValidParameter(o) && canExecute((T)o))
        {
            if (execute == null) throw new ArgumentNullException(nameof(execute));
            if (canExecute == null) throw new ArgumentNullException(nameof(canExecute));
        }

        static bool IsValidParameter(object o)
        {
            if (o != null) return o is T;
            var t = typeof(T);
            return !t.IsValueType || Nullable.GetUnderlyingType(t) != null;
        }
    }
}
