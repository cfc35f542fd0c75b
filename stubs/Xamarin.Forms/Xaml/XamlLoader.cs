// Stand-in for Xamarin.Forms.Xaml (not served by the package registry): run-time XAML loader (LoadFromXaml) that populates an x:Class instance from its embedded XAML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            XamlLoader.Load(view, callingType, XamlLoader.FindXaml(callingType));
            return view;
        }

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, string xaml)
        {
            XamlLoader.Load(view, view.GetType(), xaml);
            return view;
        }
    }

    static partial class XamlLoader
    {
        internal const string XFUri = "http://xamarin.com/schemas/2014/forms";
        internal const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml";
        internal const string X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly XName XName_ = XName.Get("Name", X2009), XKey = XName.Get("Key", X2009);
        static readonly Assembly XFAssembly = typeof(BindableObject).Assembly;
        static readonly Dictionary<Assembly, Dictionary<string, string>> xamlByClass = new Dictionary<Assembly, Dictionary<string, string>>();

        sealed class Context
        {
            public object Root;
            public Type RootType;
            public Assembly Asm;
            public Element NameScope;
            public bool InTemplate;
            public List<object> Stack = new List<object>();
        }

        internal static string FindXaml(Type type)
        {
            Dictionary<string, string> map;
            lock (xamlByClass)
            {
                if (!xamlByClass.TryGetValue(type.Assembly, out map))
                {
                    map = new Dictionary<string, string>();
                    foreach (var res in type.Assembly.GetManifestResourceNames())
                    {
                        if (!res.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)) continue;
                        string text;
                        using (var s = type.Assembly.GetManifestResourceStream(res))
                        using (var r = new StreamReader(s))
                            text = r.ReadToEnd();
                        var cls = ReadClass(text);
                        if (cls != null && !map.ContainsKey(cls)) map[cls] = text;
                    }
                    xamlByClass[type.Assembly] = map;
                }
            }
            if (!map.TryGetValue(type.FullName, out var xaml))
                throw new XamlParseException($"No embedded XAML resource with x:Class=\"{type.FullName}\" in assembly {type.Assembly.GetName().Name}");
            return xaml;
        }

        static string ReadClass(string text)
        {
            try
            {
                using (var reader = XmlReader.Create(new StringReader(text)))
                {
                    reader.MoveToContent();
                    return reader.GetAttribute("Class", X2009) ?? reader.GetAttribute("Class", X2006);
                }
            }
            catch (XmlException) { return null; }
        }

        internal static void Load(object root, Type callingType, string xaml)
        {
            XDocument doc;
            try { doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo); }
            catch (XmlException e)
            {
                throw new XamlParseException($"{e.Message} (in XAML of {callingType.FullName})", new LineInfo(e.LineNumber, e.LinePosition), e);
            }
            var ctx = new Context { Root = root, RootType = callingType, Asm = callingType.Assembly, NameScope = root as Element };
            ctx.Stack.Add(root);
            Populate(root, doc.Root, ctx);
        }

        sealed class LineInfo : IXmlLineInfo
        {
            public LineInfo(int line, int pos) { LineNumber = line; LinePosition = pos; }
            public int LineNumber { get; }
            public int LinePosition { get; }
            public bool HasLineInfo() => true;
        }

        static XamlParseException Err(Context ctx, IXmlLineInfo li, string message, Exception inner = null)
            => new XamlParseException($"{message} (in XAML of {ctx.RootType.FullName})", li, inner);

        static Exception Unwrap(Context ctx, IXmlLineInfo li, Exception e, string what)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            if (e is XamlParseException) ExceptionDispatchInfo.Capture(e).Throw();
            return Err(ctx, li, $"{what}: {e.GetType().Name}: {e.Message}", e);
        }

        // ---------------- objects ----------------

        static object Create(XElement el, Context ctx)
        {
            var type = TryResolveType(el.Name, ctx) ?? throw Err(ctx, el, $"Type {el.Name.LocalName} not found in xmlns {el.Name.NamespaceName}");
            if (type == typeof(DataTemplate)) return CreateDataTemplate(el, ctx);

            var text = el.HasElements ? null : el.Value.Trim();
            if ((type.IsValueType || type == typeof(string)) && !string.IsNullOrEmpty(text))
                return ConvertFromString(text, type, null, el, ctx);

            object obj;
            try
            {
                if (type == typeof(Style))
                {
                    var tt = el.Attribute("TargetType") ?? throw Err(ctx, el, "Style needs a TargetType");
                    obj = new Style(ResolveTypeName(tt.Value, el, ctx));
                }
                else obj = Construct(type, el, ctx);
            }
            catch (Exception e) when (!(e is XamlParseException)) { throw Unwrap(ctx, el, e, $"Cannot create {type.FullName}"); }

            if (ctx.InTemplate && ctx.NameScope == null && obj is Element scope) ctx.NameScope = scope;
            ctx.Stack.Add(obj);
            try { Populate(obj, el, ctx); }
            finally { ctx.Stack.RemoveAt(ctx.Stack.Count - 1); }
            return obj;
        }

        static object Construct(Type type, XElement el, Context ctx)
        {
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var argsEl = el.Elements().FirstOrDefault(IsXArguments);
            if (argsEl != null)
            {
                var args = argsEl.Elements().Select(a => Create(a, ctx)).ToArray();
                var factory = (string)el.Attribute(XName.Get("FactoryMethod", X2009));
                var candidates = factory != null
                    ? type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == factory).Cast<MethodBase>()
                    : ctors;
                foreach (var c in candidates)
                {
                    var ps = c.GetParameters();
                    if (ps.Length != args.Length || !ps.Select((p, i) => IsAssignable(args[i], p.ParameterType)).All(b => b)) continue;
                    return c is ConstructorInfo ci ? ci.Invoke(args) : c.Invoke(null, args);
                }
                throw Err(ctx, argsEl, $"No {factory ?? "constructor"} of {type.FullName} takes ({string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"))})");
            }
            var cs = el.Attribute("CachingStrategy");
            if (cs != null)
            {
                var c = ctors.FirstOrDefault(k => k.GetParameters().Length == 1 && k.GetParameters()[0].ParameterType.Name == "ListViewCachingStrategy");
                if (c != null) return c.Invoke(new[] { Enum.Parse(c.GetParameters()[0].ParameterType, cs.Value.Trim(), true) });
            }
            if (type.IsValueType || ctors.Any(k => k.GetParameters().Length == 0)) return Activator.CreateInstance(type, true);
            var ctor = ctors.FirstOrDefault(k => k.GetParameters().All(p => p.HasDefaultValue || p.ParameterType.IsEnum))
                ?? throw Err(ctx, el, $"{type.FullName} has no parameterless constructor");
            return ctor.Invoke(ctor.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : Activator.CreateInstance(p.ParameterType)).ToArray());
        }

        static DataTemplate CreateDataTemplate(XElement el, Context ctx)
        {
            var body = el.Elements().FirstOrDefault(e => !IsPropertyElement(e));
            var ancestors = new List<object>(ctx.Stack);
            var root = ctx.Root;
            var rootType = ctx.RootType;
            var asm = ctx.Asm;
            return new DataTemplate(() =>
            {
                if (body == null) return null;
                var tctx = new Context { Root = root, RootType = rootType, Asm = asm, InTemplate = true, Stack = new List<object>(ancestors) };
                return Create(body, tctx);
            });
        }

        static void Populate(object obj, XElement el, Context ctx)
        {
            var name = el.Attribute(XName_);
            if (name != null && ctx.NameScope != null) NameScope.SetName(ctx.NameScope, name.Value, obj);

            var attrs = el.Attributes().ToList();
            if (obj is Setter) attrs = attrs.OrderBy(a => a.Name.LocalName == "Property" ? 0 : 1).ToList();
            foreach (var a in attrs)
            {
                if (a.IsNamespaceDeclaration) continue;
                var ns = a.Name.NamespaceName;
                if (ns == X2009 || ns == X2006) continue;
                if (ns.Length > 0 && ns != XFUri && !ns.StartsWith("clr-namespace:") && !ns.StartsWith("using:")) continue;
                if (a.Name.LocalName == "CachingStrategy" && FindProperty(obj.GetType(), "CachingStrategy")?.CanWrite != true) continue;
                if (obj is Style && a.Name.LocalName == "TargetType") continue;
                SetAttribute(obj, el, a, ctx);
            }

            string text = null;
            foreach (var node in el.Nodes())
            {
                if (node is XElement child)
                {
                    if (IsXArguments(child)) continue;
                    if (IsPropertyElement(child)) SetPropertyElement(obj, child, ctx);
                    else AddContent(obj, Create(child, ctx), child, ctx);
                }
                else if (node is XText t && !string.IsNullOrWhiteSpace(t.Value)) text += t.Value;
            }
            if (text != null)
            {
                var cp = ContentPropertyName(obj.GetType()) ?? throw Err(ctx, el, $"{obj.GetType().Name} has no content property for text");
                SetMember(obj, cp, text.Trim(), el, ctx);
            }
        }

        static bool IsPropertyElement(XElement e) => e.Name.LocalName.IndexOf('.') > 0;

        static bool IsXArguments(XElement e) => e.Name.LocalName == "Arguments" && (e.Name.NamespaceName == X2009 || e.Name.NamespaceName == X2006);

        static void SetAttribute(object obj, XElement el, XAttribute a, Context ctx)
        {
            var local = a.Name.LocalName;
            string prop = local;
            Type attachedOwner = null;
            int dot = local.LastIndexOf('.');
            if (dot > 0)
            {
                var ns = a.Name.Namespace == XNamespace.None ? el.GetDefaultNamespace() : a.Name.Namespace;
                var owner = TryResolveType(ns + local.Substring(0, dot), ctx);
                prop = local.Substring(dot + 1);
                if (owner != null && !owner.IsInstanceOfType(obj)) attachedOwner = owner;
            }
            object value = a.Value;
            if (a.Value.StartsWith("{}")) value = a.Value.Substring(2);
            else if (a.Value.StartsWith("{"))
            {
                var target = attachedOwner != null ? (object)FindBindableProperty(attachedOwner, prop) : (object)FindBindableProperty(obj.GetType(), prop) ?? FindProperty(obj.GetType(), prop);
                value = EvaluateMarkup(a.Value, el, a, ctx, obj, target);
            }
            if (attachedOwner != null) SetAttached(obj, attachedOwner, prop, value, a, ctx);
            else SetMember(obj, prop, value, a, ctx);
        }

        static void SetPropertyElement(object obj, XElement pe, Context ctx)
        {
            var local = pe.Name.LocalName;
            int dot = local.LastIndexOf('.');
            var owner = TryResolveType(pe.Name.Namespace + local.Substring(0, dot), ctx);
            var prop = local.Substring(dot + 1);
            var children = pe.Elements().ToList();
            var values = children.Select(c => Create(c, ctx)).ToList();
            if (children.Count == 0)
            {
                var text = pe.Value.Trim();
                if (text.Length > 0) values.Add(text);
            }
            if (owner != null && !owner.IsInstanceOfType(obj))
            {
                foreach (var v in values) SetAttached(obj, owner, prop, v, pe, ctx);
                return;
            }
            var pi = FindProperty(obj.GetType(), prop);
            var bp = FindBindableProperty(obj.GetType(), prop);
            var ptype = bp?.ReturnType ?? pi?.PropertyType;
            if (values.Count == 1 && !(ptype != null && IsCollectionType(ptype) && !IsAssignable(values[0], ptype)))
            {
                SetMember(obj, prop, values[0], pe, ctx);
                return;
            }
            if (pi == null) throw Err(ctx, pe, $"No property {prop} on {obj.GetType().FullName}");
            var coll = pi.GetValue(obj);
            if (coll == null)
            {
                if (!pi.CanWrite) throw Err(ctx, pe, $"Collection property {prop} on {obj.GetType().Name} is null");
                coll = Activator.CreateInstance(pi.PropertyType, true);
                pi.SetValue(obj, coll);
            }
            for (int i = 0; i < values.Count; i++) AddToCollection(coll, values[i], i < children.Count ? children[i] : pe, ctx);
        }

        static void AddContent(object obj, object child, XElement childEl, Context ctx)
        {
            var type = obj.GetType();
            var cp = ContentPropertyName(type);
            if (cp == null)
            {
                if (obj is IDictionary<string, object> || obj is IList || FindAdd(type, child) != null) { AddToCollection(obj, child, childEl, ctx); return; }
                throw Err(ctx, childEl, $"{type.FullName} has no content property");
            }
            var pi = FindProperty(type, cp);
            var bp = FindBindableProperty(type, cp);
            var ptype = bp?.ReturnType ?? pi?.PropertyType;
            if (ptype != null && IsCollectionType(ptype) && !IsAssignable(child, ptype))
            {
                var coll = pi?.GetValue(obj) ?? throw Err(ctx, childEl, $"Content collection {cp} of {type.Name} is null");
                AddToCollection(coll, child, childEl, ctx);
            }
            else SetMember(obj, cp, child, childEl, ctx);
        }

        static bool IsCollectionType(Type t)
            => t != typeof(string) && (typeof(IList).IsAssignableFrom(t) || typeof(IDictionary<string, object>).IsAssignableFrom(t)
               || t.GetInterfaces().Concat(new[] { t }).Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)));

        static bool IsAssignable(object value, Type t) => value == null ? !t.IsValueType : (Nullable.GetUnderlyingType(t) ?? t).IsInstanceOfType(value);

        static MethodInfo FindAdd(Type collType, object item)
            => collType.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1 && (item == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(item)));

        static void AddToCollection(object coll, object item, XElement itemEl, Context ctx)
        {
            if (coll is IDictionary<string, object> dict)
            {
                var key = itemEl?.Attribute(XKey)?.Value;
                if (key == null && item is IDictionary<string, object> other)
                {
                    foreach (var kv in other.ToList()) dict[kv.Key] = kv.Value;
                    return;
                }
                if (key == null && item is Style st && st.TargetType != null) key = st.TargetType.FullName;
                if (key == null) throw Err(ctx, itemEl, "Resources need an x:Key");
                // A repeated x:Key overwrites the earlier entry through the indexer in this stub,
                // unlike Xamarin.Forms, which adds resources with ResourceDictionary.Add and
                // throws for a key that is already present.
                dict[key] = item;
                return;
            }
            try
            {
                var add = FindAdd(coll.GetType(), item);
                if (add != null) { add.Invoke(coll, new[] { item }); return; }
                if (coll is IList list) { list.Add(item); return; }
            }
            catch (Exception e) when (!(e is XamlParseException)) { throw Unwrap(ctx, itemEl, e, $"Cannot add {item?.GetType().Name} to {coll.GetType().Name}"); }
            throw Err(ctx, itemEl, $"Cannot add {item?.GetType().Name} to {coll.GetType().Name}");
        }

        // ---------------- members ----------------

        static readonly Dictionary<Type, string> contentProps = new Dictionary<Type, string>();

        internal static string ContentPropertyName(Type type)
        {
            lock (contentProps)
            {
                if (contentProps.TryGetValue(type, out var name)) return name;
                for (var t = type; t != null && name == null; t = t.BaseType)
                    foreach (var ca in t.GetCustomAttributesData())
                        if (ca.AttributeType.Name == "ContentPropertyAttribute" && ca.ConstructorArguments.Count == 1)
                        {
                            name = ca.ConstructorArguments[0].Value as string;
                            break;
                        }
                contentProps[type] = name;
                return name;
            }
        }

        internal static BindableProperty FindBindableProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (f != null && typeof(BindableProperty).IsAssignableFrom(f.FieldType)) return (BindableProperty)f.GetValue(null);
                var p = t.GetProperty(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (p != null && typeof(BindableProperty).IsAssignableFrom(p.PropertyType)) return (BindableProperty)p.GetValue(null);
            }
            return null;
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetIndexParameters().Length == 0);
                if (p != null) return p;
            }
            return null;
        }

        static EventInfo FindEvent(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var e = t.GetEvent(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (e != null) return e;
            }
            return null;
        }

        static void SetMember(object obj, string name, object value, IXmlLineInfo li, Context ctx)
        {
            var type = obj.GetType();
            try
            {
                if (obj is Setter setter && (name == "Property" || name == "Value"))
                {
                    if (name == "Property")
                        setter.Property = value as BindableProperty ?? ResolveSetterProperty(value as string, li, ctx);
                    else
                        setter.Value = value is BindingBase || setter.Property == null ? value : ConvertValue(value, setter.Property.ReturnType, StyleTargetType(ctx), li, ctx);
                    return;
                }
                if (value is string handler)
                {
                    var ev = FindEvent(type, name);
                    if (ev != null) { WireEvent(obj, ev, handler, li, ctx); return; }
                }
                var bp = FindBindableProperty(type, name);
                var pi = FindProperty(type, name);
                if (value is BindingBase binding && !(pi != null && typeof(BindingBase).IsAssignableFrom(pi.PropertyType)))
                {
                    if (bp != null && obj is BindableObject bo) { bo.SetBinding(bp, binding); return; }
                    throw Err(ctx, li, $"Cannot bind {type.Name}.{name}: there is no BindableProperty {name}Property");
                }
                if (bp != null && obj is BindableObject target)
                {
                    target.SetValue(bp, ConvertValue(value, bp.ReturnType, type, li, ctx));
                    return;
                }
                if (pi != null)
                {
                    var set = pi.GetSetMethod(true);
                    if (set != null) { set.Invoke(obj, new[] { ConvertValue(value, pi.PropertyType, type, li, ctx) }); return; }
                    var current = pi.GetValue(obj);
                    if (current != null && IsCollectionType(pi.PropertyType)) { AddToCollection(current, value, li as XElement, ctx); return; }
                    throw Err(ctx, li, $"Property {type.Name}.{name} is read-only");
                }
                throw Err(ctx, li, $"No property, bindable property, or event found for '{name}' on {type.FullName}");
            }
            catch (Exception e) when (!(e is XamlParseException)) { throw Unwrap(ctx, li, e, $"Cannot set {type.Name}.{name}"); }
        }

        static void SetAttached(object obj, Type owner, string name, object value, IXmlLineInfo li, Context ctx)
        {
            try
            {
                var bp = FindBindableProperty(owner, name);
                if (bp != null && obj is BindableObject bo)
                {
                    if (value is BindingBase b) bo.SetBinding(bp, b);
                    else bo.SetValue(bp, ConvertValue(value, bp.ReturnType, obj.GetType(), li, ctx));
                    return;
                }
                var setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(obj));
                if (setter == null) throw Err(ctx, li, $"No attached property {owner.Name}.{name} for {obj.GetType().Name}");
                setter.Invoke(null, new[] { obj, ConvertValue(value, setter.GetParameters()[1].ParameterType, obj.GetType(), li, ctx) });
            }
            catch (Exception e) when (!(e is XamlParseException)) { throw Unwrap(ctx, li, e, $"Cannot set {owner.Name}.{name}"); }
        }

        static void WireEvent(object obj, EventInfo ev, string handler, IXmlLineInfo li, Context ctx)
        {
            Delegate d = null;
            for (var t = ctx.RootType; t != null && d == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != handler) continue;
                    d = m.IsStatic ? Delegate.CreateDelegate(ev.EventHandlerType, m, false) : Delegate.CreateDelegate(ev.EventHandlerType, ctx.Root, m, false);
                    if (d != null) break;
                }
            if (d == null) throw Err(ctx, li, $"No method {handler} with a signature matching {ev.Name} ({ev.EventHandlerType.Name}) on {ctx.RootType.FullName}");
            var add = ev.GetAddMethod(true);
            add.Invoke(obj, new object[] { d });
        }

        static Type StyleTargetType(Context ctx)
        {
            for (int i = ctx.Stack.Count - 1; i >= 0; i--)
                if (ctx.Stack[i] is Style s) return s.TargetType;
            return null;
        }

        static BindableProperty ResolveSetterProperty(string name, IXmlLineInfo li, Context ctx)
        {
            if (string.IsNullOrWhiteSpace(name)) throw Err(ctx, li, "Setter without Property");
            name = name.Trim();
            Type owner = StyleTargetType(ctx);
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                owner = ResolveTypeName(name.Substring(0, dot), li as XElement ?? (li as XAttribute)?.Parent, ctx);
                name = name.Substring(dot + 1);
            }
            if (owner == null) throw Err(ctx, li, $"Setter Property {name} outside a Style with a TargetType");
            return FindBindableProperty(owner, name) ?? throw Err(ctx, li, $"No BindableProperty {name} on {owner.FullName}");
        }

        // ---------------- types ----------------

        static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
        static readonly Dictionary<string, Type> xTypes = new Dictionary<string, Type>
        {
            ["Object"] = typeof(object), ["String"] = typeof(string), ["Boolean"] = typeof(bool), ["Int32"] = typeof(int),
            ["Int64"] = typeof(long), ["Double"] = typeof(double), ["Single"] = typeof(float), ["Decimal"] = typeof(decimal),
            ["Char"] = typeof(char), ["Byte"] = typeof(byte), ["DateTime"] = typeof(DateTime), ["TimeSpan"] = typeof(TimeSpan), ["Uri"] = typeof(Uri),
        };

        static Type TryResolveType(XName name, Context ctx)
        {
            var ns = name.NamespaceName;
            var local = name.LocalName;
            // Only these primitive names resolve in the x namespaces in this stub, so an element
            // such as x:Array gives null here, unlike Xamarin.Forms, which also resolves x:Array
            // and other x markup extensions written as elements.
            if (ns == X2009 || ns == X2006) return xTypes.TryGetValue(local, out var xt) ? xt : null;
            var key = ns + "|" + local + "|" + ctx.Asm.FullName;
            lock (typeCache)
            {
                if (typeCache.TryGetValue(key, out var cached)) return cached;
                Type found = null;
                if (ns == XFUri)
                    found = XFAssembly.GetType("Xamarin.Forms." + local) ?? XFAssembly.GetType("Xamarin.Forms.Xaml." + local);
                else if (ns.StartsWith("clr-namespace:") || ns.StartsWith("using:"))
                {
                    var parts = ns.Substring(ns.IndexOf(':') + 1).Split(';');
                    var full = parts[0].Trim() + "." + local;
                    var asmName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="))?.Substring(9).Trim();
                    var candidates = new List<Assembly>();
                    if (!string.IsNullOrEmpty(asmName))
                        try { candidates.Add(Assembly.Load(new AssemblyName(asmName))); } catch { }
                    candidates.Add(ctx.Asm);
                    candidates.Add(typeof(object).Assembly);
                    candidates.Add(XFAssembly);
                    candidates.AddRange(AppDomain.CurrentDomain.GetAssemblies());
                    foreach (var asm in candidates)
                    {
                        try { found = asm.GetType(full); } catch { found = null; }
                        if (found != null) break;
                    }
                }
                typeCache[key] = found;
                return found;
            }
        }

        static Type ResolveTypeName(string qualified, XElement el, Context ctx)
        {
            qualified = qualified.Trim();
            if (qualified.StartsWith("{")) return EvaluateMarkup(qualified, el, el, ctx, null, null) as Type;
            int colon = qualified.IndexOf(':');
            var ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            var local = qualified.Substring(colon + 1);
            if (ns == null) throw Err(ctx, el, $"Undeclared xmlns prefix in {qualified}");
            return TryResolveType(ns + local, ctx) ?? throw Err(ctx, el, $"Type {qualified} not found");
        }
    }
}
