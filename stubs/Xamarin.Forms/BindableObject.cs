// Stand-in for Xamarin.Forms (not served by the package registry): BindableObject, BindableProperty and the binding engine.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public enum BindingMode { Default, TwoWay, OneWay, OneWayToSource, OneTime }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public static readonly object UnsetValue = new object();

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isReadOnly)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsReadOnly = isReadOnly;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        public bool IsReadOnly { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => Create(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator);

        public static BindablePropertyKey CreateReadOnly(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWayToSource, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindablePropertyKey(new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true));

        internal object GetDefault(BindableObject bindable) => DefaultValueCreator != null ? DefaultValueCreator(bindable) : DefaultValue;
        public override string ToString() => (DeclaringType?.Name ?? "") + "." + PropertyName;
    }

    public sealed class BindablePropertyKey
    {
        internal BindablePropertyKey(BindableProperty property) { BindableProperty = property; }
        public BindableProperty BindableProperty { get; }
    }

    [Flags]
    internal enum SetFlags { None = 0, FromBinding = 1, Inherited = 2, FromStyle = 4, KeepBinding = 8 }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        sealed class Slot
        {
            public object Value;
            public bool IsSet;
            public bool DefaultCreated;
            public BindingExpression Binding;
        }

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object), typeof(BindableObject), null,
            propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        bool _contextExplicit;
        object _inheritedContext;
        HashSet<BindableProperty> _styled;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            lock (_slots)
            {
                if (_slots.TryGetValue(property, out var s) && (s.IsSet || s.DefaultCreated)) return s.Value;
                if (property.DefaultValueCreator == null) return property.DefaultValue;
                var v = property.DefaultValueCreator(this);
                if (s == null) _slots[property] = s = new Slot();
                s.Value = v; s.DefaultCreated = true;
                return v;
            }
        }

        public bool IsSet(BindableProperty targetProperty)
        {
            lock (_slots) return _slots.TryGetValue(targetProperty, out var s) && s.IsSet;
        }

        /// <summary>
        /// Neither overload checks IsReadOnly, so in this stub a read-only property can be set
        /// through the plain BindableProperty like any other. Xamarin.Forms instead throws
        /// InvalidOperationException unless the BindablePropertyKey overload is used.
        /// </summary>
        public void SetValue(BindableProperty property, object value) => SetValueCore(property, value, SetFlags.None);
        public void SetValue(BindablePropertyKey propertyKey, object value) => SetValueCore(propertyKey.BindableProperty, value, SetFlags.None);

        /// <summary>
        /// No read-only check is made here either: this stub clears a read-only property given only
        /// its BindableProperty, while Xamarin.Forms throws InvalidOperationException and requires
        /// the BindablePropertyKey overload.
        /// </summary>
        public void ClearValue(BindableProperty property)
        {
            if (property == BindingContextProperty)
            {
                _contextExplicit = false;
                SetValueCore(property, _inheritedContext, SetFlags.Inherited | SetFlags.KeepBinding);
                return;
            }
            object old, now;
            lock (_slots)
            {
                if (!_slots.TryGetValue(property, out var s) || !s.IsSet) return;
                old = s.Value; s.IsSet = false; s.DefaultCreated = false; s.Value = null;
            }
            now = GetValue(property);
            if (!Equals(old, now)) RaiseChanged(property, old, now);
        }

        public void ClearValue(BindablePropertyKey propertyKey) => ClearValue(propertyKey.BindableProperty);

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null) throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null) throw new ArgumentNullException(nameof(binding));
            // Only the concrete Binding class is accepted, and any other BindingBase makes this
            // stub throw NotSupportedException. Xamarin.Forms accepts other BindingBase kinds as
            // well, such as TemplateBinding.
            var b = binding as Binding ?? throw new NotSupportedException("Only Binding is supported");
            var expr = new BindingExpression(this, targetProperty, b);
            BindingExpression old;
            lock (_slots)
            {
                if (!_slots.TryGetValue(targetProperty, out var s)) _slots[targetProperty] = s = new Slot();
                old = s.Binding; s.Binding = expr;
            }
            old?.Unapply();
            expr.Apply(targetProperty == BindingContextProperty ? _inheritedContext : BindingContext);
        }

        public void RemoveBinding(BindableProperty property)
        {
            BindingExpression old;
            lock (_slots)
            {
                if (!_slots.TryGetValue(property, out var s)) return;
                old = s.Binding; s.Binding = null;
            }
            old?.Unapply();
        }

        internal BindingExpression GetBinding(BindableProperty property)
        {
            lock (_slots) return _slots.TryGetValue(property, out var s) ? s.Binding : null;
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null) return;
            bindable._inheritedContext = value;
            var ctxBinding = bindable.GetBinding(BindingContextProperty);
            if (ctxBinding != null) { ctxBinding.Apply(value); return; }
            if (bindable._contextExplicit) return;
            bindable.SetValueCore(BindingContextProperty, value, SetFlags.Inherited | SetFlags.KeepBinding);
        }

        protected void ApplyBindings()
        {
            List<KeyValuePair<BindableProperty, BindingExpression>> list;
            lock (_slots) list = _slots.Where(kv => kv.Value.Binding != null).Select(kv => new KeyValuePair<BindableProperty, BindingExpression>(kv.Key, kv.Value.Binding)).ToList();
            var ctx = BindingContext;
            foreach (var kv in list)
                if (kv.Key != BindingContextProperty) kv.Value.Apply(ctx);
        }

        void BindingContextChangedCore()
        {
            ApplyBindings();
            OnBindingContextChanged();
        }

        internal void SetValueCore(BindableProperty property, object value, SetFlags flags)
        {
            if (property == null) throw new ArgumentNullException(nameof(property));
            if (!ValueConverter.TryConvert(value, property.ReturnType, out var converted))
            {
                if ((flags & SetFlags.FromBinding) != 0) return;
                throw new ArgumentException($"Value of type {value?.GetType()} is not assignable to {property.PropertyName} ({property.ReturnType})");
            }
            value = converted;
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value was an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null) value = property.CoerceValue(this, value);
            if (property == BindingContextProperty && (flags & (SetFlags.Inherited | SetFlags.FromBinding)) == 0) _contextExplicit = true;

            object old;
            BindingExpression binding;
            lock (_slots)
            {
                if (!_slots.TryGetValue(property, out var s)) _slots[property] = s = new Slot();
                old = s.IsSet || s.DefaultCreated ? s.Value : property.DefaultValueCreator != null ? property.DefaultValueCreator(this) : property.DefaultValue;
                binding = s.Binding;
                if (binding != null && (flags & (SetFlags.FromBinding | SetFlags.KeepBinding | SetFlags.FromStyle)) == 0)
                {
                    var mode = binding.Mode;
                    if (mode == BindingMode.OneWay || mode == BindingMode.OneTime) { s.Binding = null; binding.Unapply(); binding = null; }
                }
                s.Value = value; s.IsSet = true; s.DefaultCreated = false;
                if ((flags & SetFlags.FromStyle) != 0) (_styled ?? (_styled = new HashSet<BindableProperty>())).Add(property);
                else _styled?.Remove(property);
            }
            if (Equals(old, value)) return;
            RaiseChanged(property, old, value, binding, flags);
        }

        void RaiseChanged(BindableProperty property, object old, object value, BindingExpression binding = null, SetFlags flags = SetFlags.None)
        {
            // Only the property's own changing delegate runs here, and OnPropertyChanging is never
            // called on a value change. In this stub the PropertyChanging event therefore stays
            // silent, while Xamarin.Forms raises it before the new value is stored.
            property.PropertyChanging?.Invoke(this, old, value);
            if ((flags & SetFlags.FromBinding) == 0) binding?.TargetChanged(value);
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, old, value);
        }

        internal void ApplyStyleValue(BindableProperty property, object value)
        {
            lock (_slots)
            {
                if (_slots.TryGetValue(property, out var s) && (s.Binding != null || (s.IsSet && !(_styled?.Contains(property) ?? false)))) return;
            }
            SetValueCore(property, value, SetFlags.FromStyle);
        }

        internal void ClearStyleValues(ICollection<BindableProperty> keep)
        {
            List<BindableProperty> toClear;
            lock (_slots) toClear = _styled?.Where(p => !keep.Contains(p)).ToList() ?? new List<BindableProperty>();
            foreach (var p in toClear) { _styled.Remove(p); ClearValue(p); }
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        protected void UnapplyBindings()
        {
            List<BindingExpression> list;
            lock (_slots) list = _slots.Values.Where(s => s.Binding != null).Select(s => s.Binding).ToList();
            foreach (var b in list) b.Unapply();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public string StringFormat { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }
        internal BindingBase() { }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding() { }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path; Mode = mode; Converter = converter; ConverterParameter = converterParameter; StringFormat = stringFormat; Source = source;
        }

        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }

        internal string[] Parts
        {
            get
            {
                var p = Path?.Trim();
                if (string.IsNullOrEmpty(p) || p == SelfPath) return new string[0];
                return p.Split('.').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray();
            }
        }

        // Reads the path on a source object (used for Picker.ItemDisplayBinding).
        internal object Evaluate(object source)
        {
            object obj = source;
            foreach (var part in Parts)
            {
                if (obj == null) return null;
                var pi = BindingExpression.FindProperty(obj.GetType(), part);
                if (pi == null) return null;
                obj = pi.GetValue(obj);
            }
            if (Converter != null) obj = Converter.Convert(obj, typeof(string), ConverterParameter, CultureInfo.CurrentUICulture);
            if (obj != null && StringFormat != null) obj = string.Format(StringFormat, obj);
            return obj;
        }
    }

    internal sealed class BindingExpression
    {
        readonly BindableObject _target;
        readonly BindableProperty _property;
        readonly Binding _binding;
        readonly object _sync = new object();
        readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> _subs = new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        object _context;
        object _lastObj;
        PropertyInfo _lastProp;
        bool _applied;
        int _version;

        public BindingExpression(BindableObject target, BindableProperty property, Binding binding)
        {
            _target = target; _property = property; _binding = binding;
        }

        public BindingMode Mode => _binding.Mode != BindingMode.Default ? _binding.Mode : _property.DefaultBindingMode;

        public void Apply(object context)
        {
            lock (_sync) { _context = context; _applied = true; }
            Refresh();
        }

        public void Unapply()
        {
            lock (_sync) { _applied = false; Unsubscribe(); _lastObj = null; _lastProp = null; _version++; }
        }

        void Unsubscribe()
        {
            foreach (var kv in _subs) kv.Key.PropertyChanged -= kv.Value;
            _subs.Clear();
        }

        void Refresh()
        {
            object value; bool resolved = true; int version;
            BindingMode mode = Mode;
            lock (_sync)
            {
                if (!_applied) return;
                Unsubscribe();
                version = ++_version;
                object obj = _binding.Source ?? _context;
                var parts = _binding.Parts;
                _lastObj = null; _lastProp = null;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (obj == null) { resolved = false; break; }
                    if ((mode == BindingMode.OneWay || mode == BindingMode.TwoWay) && obj is INotifyPropertyChanged inpc)
                    {
                        var name = parts[i];
                        PropertyChangedEventHandler h = (s, e) =>
                        {
                            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || e.PropertyName == "Item[]") SourceChanged(version);
                        };
                        inpc.PropertyChanged += h;
                        _subs.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(inpc, h));
                    }
                    var pi = FindProperty(obj.GetType(), parts[i]);
                    // A path segment with an indexer such as Items[0] finds no property here and
                    // leaves the path unresolved, so the target gets FallbackValue or the default.
                    // Xamarin.Forms parses indexers in binding paths.
                    if (pi == null || pi.GetIndexParameters().Length > 0) { resolved = false; break; }
                    if (i == parts.Length - 1) { _lastObj = obj; _lastProp = pi; }
                    try { obj = pi.CanRead ? pi.GetValue(obj) : null; }
                    catch (TargetInvocationException) { obj = null; resolved = false; break; }
                }
                value = obj;
            }

            if (mode == BindingMode.OneWayToSource) { TargetChanged(_target.GetValue(_property)); return; }
            if (!resolved)
                value = _binding.FallbackValue ?? _property.GetDefault(_target);
            else
            {
                if (_binding.Converter != null)
                    value = _binding.Converter.Convert(value, _property.ReturnType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
                if (value != null && _binding.StringFormat != null)
                    value = string.Format(_binding.StringFormat, value);
                if (value == null && _binding.TargetNullValue != null) value = _binding.TargetNullValue;
            }
            if (ReferenceEquals(value, BindableProperty.UnsetValue)) value = _property.GetDefault(_target);
            if (!ValueConverter.TryConvert(value, _property.ReturnType, out var converted)) return;
            _target.SetValueCore(_property, converted, SetFlags.FromBinding);
        }

        void SourceChanged(int version)
        {
            if (version != _version) return;
            Refresh();
        }

        public void TargetChanged(object value)
        {
            var mode = Mode;
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource) return;
            object obj; PropertyInfo pi;
            lock (_sync) { obj = _lastObj; pi = _lastProp; }
            if (obj == null || pi == null || !pi.CanWrite) return;
            if (_binding.Converter != null)
                value = _binding.Converter.ConvertBack(value, pi.PropertyType, _binding.ConverterParameter, CultureInfo.CurrentUICulture);
            if (ReferenceEquals(value, BindableProperty.UnsetValue)) return;
            if (!ValueConverter.TryConvert(value, pi.PropertyType, out var converted)) return;
            pi.SetValue(obj, converted);
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (pi != null && pi.GetIndexParameters().Length == 0) return pi;
            }
            foreach (var itf in type.GetInterfaces())
            {
                var pi = itf.GetProperty(name);
                if (pi != null) return pi;
            }
            return null;
        }
    }

    internal static class ValueConverter
    {
        public static bool TryConvert(object value, Type target, out object result)
        {
            result = value;
            if (target == typeof(object)) return true;
            var underlying = Nullable.GetUnderlyingType(target);
            if (value == null)
            {
                if (target.IsValueType && underlying == null) result = Activator.CreateInstance(target);
                return true;
            }
            var type = underlying ?? target;
            if (type.IsInstanceOfType(value)) return true;
            try
            {
                if (type == typeof(string)) { result = value.ToString(); return true; }
                if (type.IsEnum)
                {
                    if (value is string s) { result = Enum.Parse(type, s.Trim(), true); return true; }
                    result = Enum.ToObject(type, System.Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
                    return true;
                }
                var op = FindImplicit(type, value.GetType(), type) ?? FindImplicit(value.GetType(), value.GetType(), type);
                if (op != null) { result = op.Invoke(null, new[] { value }); return true; }
                if (value is string str)
                {
                    if (type == typeof(Color)) { result = Color.Parse(str); return true; }
                    if (type == typeof(TimeSpan)) { result = TimeSpan.Parse(str, CultureInfo.InvariantCulture); return true; }
                    if (type == typeof(Thickness)) { result = Thickness.Parse(str); return true; }
                    if (type == typeof(Uri)) { result = new Uri(str, UriKind.RelativeOrAbsolute); return true; }
                }
                if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal) || type == typeof(DateTime)))
                {
                    result = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception) { }
            result = null;
            return false;
        }

        static MethodInfo FindImplicit(Type onType, Type from, Type to)
        {
            foreach (var m in onType.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (m.Name != "op_Implicit" || !to.IsAssignableFrom(m.ReturnType)) continue;
                var ps = m.GetParameters();
                if (ps.Length == 1 && ps[0].ParameterType.IsAssignableFrom(from)) return m;
            }
            return null;
        }
    }
}
