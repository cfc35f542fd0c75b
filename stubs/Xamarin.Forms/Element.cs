// Stand-in for Xamarin.Forms (not served by the package registry): Element, VisualElement, View, name scopes, resources, styles, gestures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates part of the Xamarin.Forms element model. Adding an item to an ElementCollection
    /// makes it a logical child, which sets its Parent and pushes the parent's binding context
    /// down, and later context changes are copied to every child. Resource and name lookups walk up
    /// through Parent links, and a Style applies its BasedOn chain with the base setters first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(Element element) { Element = element ?? throw new ArgumentNullException(nameof(element)); }
        public Element Element { get; }
    }

    public abstract class Element : BindableObject
    {
        readonly List<Element> _children = new List<Element>();
        Element _parent;

        public string StyleId { get; set; }
        public string ClassId { get; set; }
        public string AutomationId { get; set; }
        public Guid Id { get; } = Guid.NewGuid();

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value) return;
                OnPropertyChanging();
                _parent = value;
                SetInheritedBindingContext(this, value?.BindingContext);
                OnParentSet();
                OnPropertyChanged();
            }
        }

        public Element RealParent => _parent;

        internal IReadOnlyList<Element> LogicalChildrenList
        {
            get { lock (_children) return _children.ToList(); }
        }

        internal void AddLogicalChild(Element child)
        {
            if (child == null) return;
            lock (_children) { if (_children.Contains(child)) return; _children.Add(child); }
            OnChildAdded(child);
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null) return;
            lock (_children) { if (!_children.Remove(child)) return; }
            OnChildRemoved(child);
        }

        protected virtual void OnChildAdded(Element child)
        {
            child.Parent = this;
            ChildAdded?.Invoke(this, new ElementEventArgs(child));
        }

        protected virtual void OnChildRemoved(Element child)
        {
            if (child.Parent == this) child.Parent = null;
            ChildRemoved?.Invoke(this, new ElementEventArgs(child));
        }

        protected virtual void OnParentSet() { }

        protected override void OnBindingContextChanged()
        {
            var ctx = BindingContext;
            foreach (var child in LogicalChildrenList) SetInheritedBindingContext(child, ctx);
            base.OnBindingContextChanged();
        }

        public object FindByName(string name) => NameScope.FindScope(this)?.FindByName(name);
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => element.FindByName(name) is T t ? t : default(T);
    }

    public interface IResourcesProvider
    {
        bool IsResourcesCreated { get; }
        ResourceDictionary Resources { get; set; }
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        readonly List<ResourceDictionary> _merged = new List<ResourceDictionary>();

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;
        public void Add(string key, object value) { lock (_inner) _inner[key] = value; }
        public void Add(Style style) => Add(style.TargetType.FullName, style);
        public void Add(ResourceDictionary mergedResourceDictionary) => _merged.Add(mergedResourceDictionary);
        public void Clear() { lock (_inner) _inner.Clear(); }
        public bool ContainsKey(string key) { lock (_inner) return _inner.ContainsKey(key); }
        public bool Remove(string key) { lock (_inner) return _inner.Remove(key); }
        public int Count { get { lock (_inner) return _inner.Count; } }
        public ICollection<string> Keys { get { lock (_inner) return _inner.Keys.ToList(); } }
        public ICollection<object> Values { get { lock (_inner) return _inner.Values.ToList(); } }
        public bool IsReadOnly => false;

        public object this[string index]
        {
            get
            {
                if (TryGetValue(index, out var v)) return v;
                throw new KeyNotFoundException($"The resource '{index}' is not present in the dictionary.");
            }
            set { lock (_inner) _inner[index] = value; }
        }

        public bool TryGetValue(string key, out object value)
        {
            lock (_inner) if (_inner.TryGetValue(key, out value)) return true;
            foreach (var m in _merged) if (m.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) { lock (_inner) return ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item); }
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) { lock (_inner) ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex); }
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) { lock (_inner) return ((ICollection<KeyValuePair<string, object>>)_inner).Remove(item); }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { lock (_inner) return _inner.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal static class ResourcesExtensions
    {
        // Looks the key up in the element, its ancestors, then Application.Current.
        public static bool TryGetResource(this Element element, string key, out object value)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is IResourcesProvider rp && rp.IsResourcesCreated && rp.Resources.TryGetValue(key, out value)) return true;
            var app = Application.Current;
            if (app != null && ((IResourcesProvider)app).IsResourcesCreated && app.Resources.TryGetValue(key, out value)) return true;
            value = null;
            return false;
        }
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType)); }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public bool CanCascade { get; set; }
        public string Class { get; set; }

        internal IEnumerable<Setter> AllSetters()
        {
            var chain = new List<Style>();
            for (var s = this; s != null && !chain.Contains(s); s = s.BasedOn) chain.Insert(0, s);
            return chain.SelectMany(s => s.Setters);
        }
    }

    [ContentProperty("Value")]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }
    }

    public class FocusEventArgs : EventArgs
    {
        public FocusEventArgs(VisualElement visualElement, bool isFocused) { VisualElement = visualElement; IsFocused = isFocused; }
        public bool IsFocused { get; }
        public VisualElement VisualElement { get; }
    }

    public class VisualElement : Element, IResourcesProvider
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true,
            coerceValue: (b, v) => { var ve = (VisualElement)b; ve._isEnabledExplicit = (bool)v; return (bool)v && ve.IsEnabledCore; });
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).ApplyStyle((Style)n));
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        ResourceDictionary _resources;
        INavigation _navigation;
        bool _isEnabledExplicit = true;

        // False when the element cannot be enabled (e.g. a Button whose Command cannot execute); IsEnabled is then false.
        internal virtual bool IsEnabledCore => true;
        internal void RefreshIsEnabledProperty() => SetValueCore(IsEnabledProperty, _isEnabledExplicit, SetFlags.KeepBinding);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        /// <summary>
        /// Width and Height are fixed at -1 in this stub; in Xamarin.Forms they start at -1 and are
        /// then set by layout to the element's measured size.
        /// </summary>
        public double Width => -1;
        public double Height => -1;

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;

        /// <summary>
        /// Focus here marks the element focused, raises Focused and returns true without any
        /// platform view; in Xamarin.Forms the request goes to the renderer, and the call returns
        /// false when nothing handles it.
        /// </summary>
        public bool Focus()
        {
            if (IsFocused) return true;
            SetValueCore(IsFocusedProperty, true, SetFlags.None);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        /// <summary>
        /// Unfocus likewise clears IsFocused and raises Unfocused directly, where Xamarin.Forms
        /// asks the renderer to drop focus.
        /// </summary>
        public void Unfocus()
        {
            if (!IsFocused) return;
            SetValueCore(IsFocusedProperty, false, SetFlags.None);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = new ResourceDictionary());
            set { _resources = value; OnPropertyChanged(); }
        }

        bool IResourcesProvider.IsResourcesCreated => _resources != null;

        public INavigation Navigation => _navigation ?? (_navigation = new ElementNavigation(this));

        /// <summary>
        /// ForceLayout has an empty body here, while in Xamarin.Forms it invalidates the element
        /// and runs a new layout pass.
        /// </summary>
        public void ForceLayout() { }

        void ApplyStyle(Style style)
        {
            var setters = style?.AllSetters().Where(s => s.Property != null).ToList() ?? new List<Setter>();
            ClearStyleValues(setters.Select(s => s.Property).ToList());
            foreach (var s in setters) ApplyStyleValue(s.Property, s.Value);
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        readonly ElementCollection<IGestureRecognizer> _gestures;

        public View() { _gestures = new ElementCollection<IGestureRecognizer>(this); }

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers => _gestures;
    }

    // Collection whose Element items become logical children of the owner.
    internal class ElementCollection<T> : ObservableCollection<T>
    {
        readonly Element _owner;
        public ElementCollection(Element owner) { _owner = owner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            if (item is Element e) _owner.AddLogicalChild(e);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            if (item is Element e) _owner.RemoveLogicalChild(e);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            if (old is Element oe) _owner.RemoveLogicalChild(oe);
            if (item is Element ne) _owner.AddLogicalChild(ne);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var item in old) if (item is Element e) _owner.RemoveLogicalChild(e);
        }
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TappedEventArgs : EventArgs
    {
        public TappedEventArgs(object parameter) { Parameter = parameter; }
        public object Parameter { get; }
    }

    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public int NumberOfTapsRequired { get => (int)GetValue(NumberOfTapsRequiredProperty); set => SetValue(NumberOfTapsRequiredProperty, value); }

        public event EventHandler Tapped;

        // Renderer-side: what a tap on the view does.
        public void SendTapped(View sender)
        {
            var cmd = Command;
            var p = CommandParameter;
            if (cmd != null && cmd.CanExecute(p)) cmd.Execute(p);
            Tapped?.Invoke(sender, new TappedEventArgs(p));
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public object FindByName(string name) { lock (_names) return name != null && _names.TryGetValue(name, out var v) ? v : null; }

        public void RegisterName(string name, object scopedElement)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("name");
            lock (_names)
            {
                if (_names.ContainsKey(name)) throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope");
                _names[name] = scopedElement;
            }
        }

        public void UnregisterName(string name) { lock (_names) _names.Remove(name); }

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);
        public static void SetNameScope(BindableObject bindable, INameScope value) => bindable.SetValue(NameScopeProperty, value);

        // Registers x:Name on the scope of the given root (creating the scope if needed); a later duplicate replaces the earlier value.
        public static void SetName(Element root, string name, object value)
        {
            var scope = GetNameScope(root) as NameScope;
            if (scope == null) SetNameScope(root, scope = new NameScope());
            lock (scope._names) scope._names[name] = value;
        }

        // The nearest scope on the element or its ancestors.
        internal static INameScope FindScope(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                var s = GetNameScope(e);
                if (s != null) return s;
            }
            return null;
        }
    }
}
