// Stands in for the NuGet package Plugin.FirebasePushNotification (CrossFirebasePushNotification.Current).
// The device keeps an FCM token (made when the device registers, cleared by UnregisterForPushNotifications) and
// raises OnTokenRefresh / OnNotificationReceived / OnNotificationOpened / OnNotificationDeleted as the app subscribes:
// an event raised while nobody listens is kept and handed to the first handler that subscribes (as on Android,
// where the token and the notification that launched the app arrive before the app's handlers are attached).
// ReceiveNotification / OpenNotification / DeleteNotification are the device delivering a notification.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.FirebasePushNotification
{
    public enum NotificationCategoryType { Default, Custom, Dismiss }

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }
        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier = "", NotificationCategoryType type = NotificationCategoryType.Default)
        { Data = data; Identifier = identifier; Type = type; }
        public string Identifier { get; }
        public IDictionary<string, object> Data { get; }
        public NotificationCategoryType Type { get; }
    }

    public class FirebasePushNotificationErrorEventArgs : EventArgs
    {
        public FirebasePushNotificationErrorEventArgs(string message) { Message = message; }
        public string Message { get; }
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);
    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);
    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);
    public delegate void FirebasePushNotificationErrorEventHandler(object source, FirebasePushNotificationErrorEventArgs e);

    public interface IFirebasePushNotification
    {
        string Token { get; }
        string[] SubscribedTopics { get; }
        void Subscribe(string topic);
        void Subscribe(string[] topics);
        void Unsubscribe(string topic);
        void Unsubscribe(string[] topics);
        void UnsubscribeAll();
        Task RegisterForPushNotifications();
        void UnregisterForPushNotifications();
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
        event FirebasePushNotificationDataEventHandler OnNotificationDeleted;
        event FirebasePushNotificationErrorEventHandler OnNotificationError;
    }

    public static class CrossFirebasePushNotification
    {
        static readonly FirebasePushNotificationImplementation current = new FirebasePushNotificationImplementation();
        public static bool IsSupported => true;
        public static IFirebasePushNotification Current => current;
        /// <summary>The same object as Current, with the device-side members (delivering notifications).</summary>
        public static FirebasePushNotificationImplementation Device => current;
    }

    public class FirebasePushNotificationImplementation : IFirebasePushNotification
    {
        readonly object gate = new object();
        readonly List<string> topics = new List<string>();
        string token;
        bool registered = true; // the head initialises the plugin at launch, as MainApplication does on Android
        readonly Queue<Action> pendingToken = new Queue<Action>();
        readonly Queue<Action> pendingReceived = new Queue<Action>();
        readonly Queue<Action> pendingOpened = new Queue<Action>();
        readonly Queue<Action> pendingDeleted = new Queue<Action>();
        FirebasePushNotificationTokenEventHandler tokenRefresh;
        FirebasePushNotificationDataEventHandler received, deleted;
        FirebasePushNotificationResponseEventHandler opened;
        FirebasePushNotificationErrorEventHandler error;

        /// <summary>The device's FCM token; made at the first use while registered, null once unregistered.</summary>
        public string Token { get { lock (gate) { if (registered && token == null) NewToken(); return token; } } }

        public bool IsRegistered { get { lock (gate) return registered; } }
        public string[] SubscribedTopics { get { lock (gate) return topics.ToArray(); } }

        public void Subscribe(string topic) => Subscribe(new[] { topic });
        /// <summary>
        /// Topics are only kept in a local list here, while the plugin also subscribes the device
        /// to them through Firebase Cloud Messaging.
        /// </summary>
        public void Subscribe(string[] newTopics)
        {
            lock (gate)
            {
                if (registered && token == null) NewToken();
                foreach (var t in newTopics) if (!string.IsNullOrEmpty(t) && !topics.Contains(t)) topics.Add(t);
            }
        }
        public void Unsubscribe(string topic) { lock (gate) topics.Remove(topic); }
        public void Unsubscribe(string[] oldTopics) { lock (gate) foreach (var t in oldTopics) topics.Remove(t); }
        public void UnsubscribeAll() { lock (gate) topics.Clear(); }

        public Task RegisterForPushNotifications()
        {
            lock (gate)
            {
                registered = true;
                if (token == null) NewToken();
            }
            return Task.CompletedTask;
        }

        public void UnregisterForPushNotifications()
        {
            lock (gate)
            {
                registered = false;
                token = null;
                topics.Clear();
            }
        }

        /// <summary>FCM hands the device a new token (raises OnTokenRefresh).</summary>
        public string RefreshToken() { lock (gate) { registered = true; return NewToken(); } }

        string NewToken()
        {
            // The token is built locally from two random GUIDs, whereas the plugin receives its
            // token from Firebase.
            token = Guid.NewGuid().ToString("N") + ":APA91b" + Guid.NewGuid().ToString("N");
            var t = token;
            Raise(tokenRefresh, pendingToken, h => ((FirebasePushNotificationTokenEventHandler)h)(this, new FirebasePushNotificationTokenEventArgs(t)));
            return t;
        }

        /// <summary>A notification arrives while the app runs (raises OnNotificationReceived). False if the device is unregistered.</summary>
        public bool ReceiveNotification(IDictionary<string, object> data)
        {
            lock (gate) if (!registered) return false;
            Raise(received, pendingReceived, h => ((FirebasePushNotificationDataEventHandler)h)(this, new FirebasePushNotificationDataEventArgs(data)));
            return true;
        }

        /// <summary>The user taps a notification carrying <paramref name="data"/> (raises OnNotificationOpened). False if the device is unregistered.</summary>
        public bool OpenNotification(IDictionary<string, object> data, string identifier = "", NotificationCategoryType type = NotificationCategoryType.Default)
        {
            lock (gate) if (!registered) return false;
            Raise(opened, pendingOpened, h => ((FirebasePushNotificationResponseEventHandler)h)(this, new FirebasePushNotificationResponseEventArgs(data, identifier, type)));
            return true;
        }

        /// <summary>The user dismisses a notification (raises OnNotificationDeleted).</summary>
        public bool DeleteNotification(IDictionary<string, object> data)
        {
            lock (gate) if (!registered) return false;
            Raise(deleted, pendingDeleted, h => ((FirebasePushNotificationDataEventHandler)h)(this, new FirebasePushNotificationDataEventArgs(data)));
            return true;
        }

        void Raise(Delegate handlers, Queue<Action> pending, Action<Delegate> call)
        {
            if (handlers != null) { call(handlers); return; }
            lock (pending) pending.Enqueue(() => call(CurrentHandlers(pending)));
        }

        Delegate CurrentHandlers(Queue<Action> pending) =>
            pending == pendingToken ? (Delegate)tokenRefresh : pending == pendingReceived ? received : pending == pendingOpened ? (Delegate)opened : deleted;

        void Flush(Queue<Action> pending)
        {
            List<Action> todo;
            lock (pending) { todo = pending.ToList(); pending.Clear(); }
            foreach (var a in todo) a();
        }

        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh
        { add { tokenRefresh += value; Flush(pendingToken); } remove { tokenRefresh -= value; } }
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived
        { add { received += value; Flush(pendingReceived); } remove { received -= value; } }
        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened
        { add { opened += value; Flush(pendingOpened); } remove { opened -= value; } }
        public event FirebasePushNotificationDataEventHandler OnNotificationDeleted
        { add { deleted += value; Flush(pendingDeleted); } remove { deleted -= value; } }
        /// <summary>
        /// Handlers are kept, but nothing in this stub raises OnNotificationError, whereas the
        /// plugin reports failures such as a failed registration through it.
        /// </summary>
        public event FirebasePushNotificationErrorEventHandler OnNotificationError
        { add { error += value; } remove { error -= value; } }
    }
}
