// Stand-in for Xamarin.Forms (not served by the package registry): Application (MainPage, modal stack, lifecycle, Properties persisted in DIPENDENTE_DATA).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Application : Element, IResourcesProvider
    {
        static Application s_current;
        static readonly object s_fileLock = new object();

        readonly List<Page> _modalStack = new List<Page>();
        readonly ConcurrentDictionary<string, object> _properties = new ConcurrentDictionary<string, object>();
        ResourceDictionary _resources;
        Page _mainPage;
        volatile bool _started;

        public Application()
        {
            Current = this;
            LoadProperties();
        }

        public static Application Current
        {
            get => s_current;
            set => s_current = value;
        }

        public IDictionary<string, object> Properties => _properties;

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set { _resources = value; OnPropertyChanged(); }
        }

        bool IResourcesProvider.IsResourcesCreated => _resources != null;

        public event EventHandler<Page> PageAppearing;
        public event EventHandler<Page> PageDisappearing;
        public event EventHandler<ModalPushedEventArgs> ModalPushed;
        public event EventHandler<ModalPoppedEventArgs> ModalPopped;

        public Page MainPage
        {
            get => _mainPage;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                Page old;
                List<Page> modals;
                lock (Page.NavLock)
                {
                    old = _mainPage;
                    if (old == value) return;
                    _mainPage = value;
                    modals = _modalStack.ToList();
                    _modalStack.Clear();
                }
                OnPropertyChanging();
                AddLogicalChild(value);
                if (_started)
                {
                    if (modals.Count > 0) modals.Last().SendDisappearing(); else old?.SendDisappearing();
                    value.SendAppearing();
                }
                foreach (var m in modals) RemoveLogicalChild(m);
                if (old != null && old != _mainPage) RemoveLogicalChild(old);
                OnPropertyChanged();
            }
        }

        // The page the user sees: the top modal page, else MainPage, followed down through NavigationPage.CurrentPage and MasterDetailPage.Detail.
        public Page GetVisiblePage()
        {
            Page page;
            lock (Page.NavLock) page = _modalStack.LastOrDefault() ?? _mainPage;
            while (true)
            {
                if (page is NavigationPage np && np.CurrentPage != null) page = np.CurrentPage;
                else if (page is MasterDetailPage md && md.Detail != null) page = md.Detail;
                else return page;
            }
        }

        internal IReadOnlyList<Page> ModalStackSnapshot() { lock (Page.NavLock) return _modalStack.ToList(); }

        internal Task PushModal(Page page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            Page previous;
            lock (Page.NavLock)
            {
                if (_modalStack.Contains(page)) throw new InvalidOperationException("Page is already on the modal stack.");
                previous = _modalStack.LastOrDefault() ?? _mainPage;
                _modalStack.Add(page);
            }
            AddLogicalChild(page);
            if (_started) { previous?.SendDisappearing(); page.SendAppearing(); }
            ModalPushed?.Invoke(this, new ModalPushedEventArgs(page));
            return Task.CompletedTask;
        }

        internal Task<Page> PopModal()
        {
            Page popped, next;
            lock (Page.NavLock)
            {
                if (_modalStack.Count == 0)
                {
                    var tcs = new TaskCompletionSource<Page>();
                    tcs.SetException(new InvalidOperationException("PopModalAsync failed because modal stack is currently empty."));
                    return tcs.Task;
                }
                popped = _modalStack[_modalStack.Count - 1];
                _modalStack.RemoveAt(_modalStack.Count - 1);
                next = _modalStack.LastOrDefault() ?? _mainPage;
            }
            if (_started) { popped.SendDisappearing(); next?.SendAppearing(); }
            RemoveLogicalChild(popped);
            ModalPopped?.Invoke(this, new ModalPoppedEventArgs(popped));
            return Task.FromResult(popped);
        }

        internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);
        internal void OnPageDisappearing(Page page) => PageDisappearing?.Invoke(this, page);

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        // Head-side lifecycle. Pages start appearing once the application has started (as on Android: OnStart, then the page is shown).
        public void SendStart()
        {
            _started = true;
            OnStart();
            Page root;
            lock (Page.NavLock) root = _modalStack.LastOrDefault() ?? _mainPage;
            root?.SendAppearing();
        }

        public void SendSleep()
        {
            OnSleep();
            SavePropertiesAsync();
        }

        public void SendResume() => OnResume();

        /// <summary>
        /// Quit does nothing in this stub, unlike Xamarin.Forms, where it asks the platform to
        /// close the app.
        /// </summary>
        public void Quit() { }

        // Properties file: DIPENDENTE_DATA/properties.json (default: LocalApplicationData/DipendenteAppCross).
        public static string PropertiesFilePath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("DIPENDENTE_DATA");
                if (string.IsNullOrWhiteSpace(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DipendenteAppCross");
                return Path.Combine(dir, "properties.json");
            }
        }

        /// <summary>
        /// Values are written as a flat JSON object sorted by key. After a reload, whole numbers
        /// come back as int, or long beyond the int range; float and decimal come back as double,
        /// and any other object as its string form. Xamarin.Forms instead serializes the stored
        /// values with their types.
        /// </summary>
        public Task SavePropertiesAsync()
        {
            var path = PropertiesFilePath;
            var sb = new StringBuilder("{\n");
            var items = _properties.ToArray().OrderBy(kv => kv.Key, StringComparer.Ordinal).ToList();
            for (int i = 0; i < items.Count; i++)
            {
                sb.Append("  ").Append(Json.Quote(items[i].Key)).Append(": ").Append(Json.Value(items[i].Value));
                sb.Append(i < items.Count - 1 ? ",\n" : "\n");
            }
            sb.Append("}\n");
            lock (s_fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                var tmp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
                File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
                if (File.Exists(path)) File.Delete(path);
                File.Move(tmp, path);
            }
            return Task.CompletedTask;
        }

        void LoadProperties()
        {
            var path = PropertiesFilePath;
            string text;
            lock (s_fileLock)
            {
                if (!File.Exists(path)) return;
                text = File.ReadAllText(path);
            }
            try
            {
                foreach (var kv in Json.ParseObject(text)) _properties[kv.Key] = kv.Value;
            }
            catch (Exception) { }
        }

        static class Json
        {
            public static string Quote(string s)
            {
                var sb = new StringBuilder("\"");
                foreach (var c in s)
                {
                    switch (c)
                    {
                        case '"': sb.Append("\\\""); break;
                        case '\\': sb.Append("\\\\"); break;
                        case '\n': sb.Append("\\n"); break;
                        case '\r': sb.Append("\\r"); break;
                        case '\t': sb.Append("\\t"); break;
                        default:
                            if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                            break;
                    }
                }
                return sb.Append('"').ToString();
            }

            public static string Value(object v)
            {
                switch (v)
                {
                    case null: return "null";
                    case bool b: return b ? "true" : "false";
                    case int _: case long _: case short _: case byte _: case uint _: case ulong _:
                        return Convert.ToString(v, CultureInfo.InvariantCulture);
                    case double _: case float _: case decimal _:
                        return Convert.ToDouble(v, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
                    default: return Quote(Convert.ToString(v, CultureInfo.InvariantCulture));
                }
            }

            public static Dictionary<string, object> ParseObject(string text)
            {
                int i = 0;
                var result = new Dictionary<string, object>();
                Ws(text, ref i); Expect(text, ref i, '{'); Ws(text, ref i);
                if (Peek(text, i) == '}') return result;
                while (true)
                {
                    Ws(text, ref i);
                    var key = ParseString(text, ref i);
                    Ws(text, ref i); Expect(text, ref i, ':'); Ws(text, ref i);
                    result[key] = ParseValue(text, ref i);
                    Ws(text, ref i);
                    if (Peek(text, i) == ',') { i++; continue; }
                    Expect(text, ref i, '}');
                    return result;
                }
            }

            static char Peek(string t, int i) => i < t.Length ? t[i] : '\0';
            static void Ws(string t, ref int i) { while (i < t.Length && char.IsWhiteSpace(t[i])) i++; }
            static void Expect(string t, ref int i, char c) { if (Peek(t, i) != c) throw new FormatException("Expected " + c); i++; }

            static object ParseValue(string t, ref int i)
            {
                var c = Peek(t, i);
                if (c == '"') return ParseString(t, ref i);
                if (t.Length >= i + 4 && string.CompareOrdinal(t, i, "null", 0, 4) == 0) { i += 4; return null; }
                if (t.Length >= i + 4 && string.CompareOrdinal(t, i, "true", 0, 4) == 0) { i += 4; return true; }
                if (t.Length >= i + 5 && string.CompareOrdinal(t, i, "false", 0, 5) == 0) { i += 5; return false; }
                int start = i;
                while (i < t.Length && "+-0123456789.eE".IndexOf(t[i]) >= 0) i++;
                var num = t.Substring(start, i - start);
                if (num.Length == 0) throw new FormatException("Bad value");
                if (long.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l))
                    return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
                return double.Parse(num, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            static string ParseString(string t, ref int i)
            {
                Expect(t, ref i, '"');
                var sb = new StringBuilder();
                while (true)
                {
                    if (i >= t.Length) throw new FormatException("Unterminated string");
                    var c = t[i++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    var e = t[i++];
                    switch (e)
                    {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u': sb.Append((char)int.Parse(t.Substring(i, 4), NumberStyles.HexNumber)); i += 4; break;
                        default: sb.Append(e); break;
                    }
                }
            }
        }
    }
}
