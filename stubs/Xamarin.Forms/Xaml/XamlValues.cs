// Stand-in for Xamarin.Forms.Xaml (not served by the package registry): markup extensions ({Binding}, {StaticResource}, {x:Static}, app IMarkupExtensions) and string-to-value conversion.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    static partial class XamlLoader
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        // ---------------- markup extensions ----------------

        static object EvaluateMarkup(string text, XElement el, IXmlLineInfo li, Context ctx, object targetObject, object targetProperty)
        {
            int i = 0;
            try
            {
                var v = ParseMarkup(text, ref i, el, li, ctx, targetObject, targetProperty);
                SkipWs(text, ref i);
                if (i < text.Length) throw Err(ctx, li, $"Unexpected text after markup extension: {text}");
                return v;
            }
            catch (IndexOutOfRangeException) { throw Err(ctx, li, $"Unterminated markup extension: {text}"); }
            catch (ArgumentOutOfRangeException) { throw Err(ctx, li, $"Unterminated markup extension: {text}"); }
        }

        static void SkipWs(string s, ref int i) { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

        static object ParseMarkup(string s, ref int i, XElement el, IXmlLineInfo li, Context ctx, object targetObject, object targetProperty)
        {
            if (s[i] != '{') throw Err(ctx, li, $"Markup extension expected: {s}");
            i++;
            SkipWs(s, ref i);
            int start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '}' && s[i] != ',') i++;
            var name = s.Substring(start, i - start);
            var args = new List<KeyValuePair<string, object>>();
            while (true)
            {
                SkipWs(s, ref i);
                if (s[i] == '}') { i++; break; }
                if (s[i] == ',') { i++; continue; }
                var piece = ReadPiece(s, ref i, true, el, li, ctx, targetObject, targetProperty, out bool nested);
                SkipWs(s, ref i);
                if (!nested && i < s.Length && s[i] == '=')
                {
                    i++;
                    var val = ReadPiece(s, ref i, false, el, li, ctx, targetObject, targetProperty, out _);
                    args.Add(new KeyValuePair<string, object>(((string)piece).Trim(), val));
                }
                else args.Add(new KeyValuePair<string, object>(null, piece));
            }
            return ProvideMarkup(name, args, el, li, ctx, targetObject, targetProperty);
        }

        static object ReadPiece(string s, ref int i, bool stopAtEquals, XElement el, IXmlLineInfo li, Context ctx, object targetObject, object targetProperty, out bool nested)
        {
            nested = false;
            SkipWs(s, ref i);
            if (s[i] == '{')
            {
                nested = true;
                return ParseMarkup(s, ref i, el, li, ctx, targetObject, targetProperty);
            }
            var sb = new StringBuilder();
            if (s[i] == '\'' || s[i] == '"')
            {
                char q = s[i++];
                while (s[i] != q)
                {
                    if (s[i] == '\\') i++;
                    sb.Append(s[i++]);
                }
                i++;
                return sb.ToString();
            }
            while (i < s.Length && s[i] != ',' && s[i] != '}' && !(stopAtEquals && s[i] == '='))
            {
                if (s[i] == '\\') i++;
                sb.Append(s[i++]);
            }
            return sb.ToString().Trim();
        }

        static object ProvideMarkup(string name, List<KeyValuePair<string, object>> args, XElement el, IXmlLineInfo li, Context ctx, object targetObject, object targetProperty)
        {
            int colon = name.IndexOf(':');
            var ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(name.Substring(0, colon));
            if (ns == null) throw Err(ctx, li, $"Undeclared xmlns prefix in {{{name}}}");
            var local = name.Substring(colon + 1);
            object Positional() => args.FirstOrDefault(a => a.Key == null).Value;
            object Named(string n) => args.FirstOrDefault(a => a.Key == n).Value;

            if (ns == XFUri || ns == X2009 || ns == X2006)
            {
                switch (local)
                {
                    case "Binding":
                    case "BindingExtension":
                        return MakeBinding(args, li, ctx);
                    case "StaticResource":
                    case "StaticResourceExtension":
                    // DynamicResource is resolved here exactly like StaticResource, as one lookup
                    // of the current value; in Xamarin.Forms it sets a dynamic reference that
                    // follows later changes to the resource.
                    case "DynamicResource":
                    case "DynamicResourceExtension":
                        return LookupResource((string)(Positional() ?? Named("Key")), li, ctx);
                    case "Static":
                    case "StaticExtension":
                        return StaticMember((string)(Positional() ?? Named("Member")), el, li, ctx);
                    case "Null":
                    case "NullExtension":
                        return null;
                    case "Type":
                    case "TypeExtension":
                        return ResolveTypeName((string)(Positional() ?? Named("TypeName")), el, ctx);
                    case "Reference":
                    case "ReferenceExtension":
                        var refName = (string)(Positional() ?? Named("Name"));
                        // With no name scope this gives null, whereas the Xamarin.Forms
                        // ReferenceExtension throws a XamlParseException when it cannot find the
                        // named object.
                        return ctx.NameScope?.FindByName<object>(refName.Trim());
                }
            }

            var type = TryResolveType(ns + (local + "Extension"), ctx) ?? TryResolveType(ns + local, ctx)
                ?? throw Err(ctx, li, $"Markup extension {name} not found (no {local}Extension in xmlns {ns.NamespaceName})");
            object ext;
            try { ext = Activator.CreateInstance(type, true); }
            catch (Exception e) { throw Unwrap(ctx, li, e, $"Cannot create {type.FullName}"); }
            foreach (var a in args)
            {
                var prop = a.Key ?? ContentPropertyName(type) ?? throw Err(ctx, li, $"{type.Name} takes no positional argument (no [ContentProperty])");
                SetMember(ext, prop, a.Value, li, ctx);
            }
            if (!(ext is IMarkupExtension me)) return ext;
            try { return me.ProvideValue(new XamlServiceProvider(targetObject, targetProperty, ctx.Root)); }
            catch (Exception e) when (!(e is XamlParseException)) { throw Unwrap(ctx, li, e, $"{type.Name}.ProvideValue failed"); }
        }

        static Binding MakeBinding(List<KeyValuePair<string, object>> args, IXmlLineInfo li, Context ctx)
        {
            string path = ".", format = null;
            var mode = BindingMode.Default;
            IValueConverter converter = null;
            object parameter = null, source = null;
            var extra = new List<KeyValuePair<string, object>>();
            foreach (var a in args)
            {
                switch (a.Key)
                {
                    case null:
                    case "Path": path = string.IsNullOrWhiteSpace(a.Value as string) ? "." : ((string)a.Value).Trim(); break;
                    case "Mode": mode = (BindingMode)Enum.Parse(typeof(BindingMode), ((string)a.Value).Trim(), true); break;
                    case "Converter":
                        converter = a.Value as IValueConverter ?? throw Err(ctx, li, $"Binding Converter is not an IValueConverter: {a.Value}");
                        break;
                    case "ConverterParameter": parameter = a.Value; break;
                    case "StringFormat": format = a.Value as string; break;
                    case "Source": source = a.Value; break;
                    default: extra.Add(a); break;
                }
            }
            var binding = new Binding(path, mode, converter, parameter, format, source);
            foreach (var a in extra)
            {
                var pi = FindProperty(typeof(Binding), a.Key) ?? throw Err(ctx, li, $"Binding has no property {a.Key}");
                pi.SetValue(binding, ConvertValue(a.Value, pi.PropertyType, typeof(Binding), li, ctx));
            }
            return binding;
        }

        static object LookupResource(string key, IXmlLineInfo li, Context ctx)
        {
            if (key == null) throw Err(ctx, li, "StaticResource without a key");
            key = key.Trim();
            for (int i = ctx.Stack.Count - 1; i >= 0; i--)
            {
                var o = ctx.Stack[i];
                var dict = o as IDictionary<string, object> ?? ResourcesOf(o);
                if (dict != null && dict.TryGetValue(key, out var v)) return v;
            }
            var app = Application.Current;
            if (app != null)
            {
                var dict = ResourcesOf(app);
                if (dict != null && dict.TryGetValue(key, out var v)) return v;
            }
            throw Err(ctx, li, $"StaticResource not found for key {key}");
        }

        static IDictionary<string, object> ResourcesOf(object o)
        {
            if (o == null || o is IDictionary<string, object>) return null;
            if (o is IResourcesProvider rp) return rp.IsResourcesCreated ? rp.Resources : null;
            var pi = FindProperty(o.GetType(), "Resources");
            if (pi == null || !typeof(IDictionary<string, object>).IsAssignableFrom(pi.PropertyType)) return null;
            return pi.GetValue(o) as IDictionary<string, object>;
        }

        static object StaticMember(string member, XElement el, IXmlLineInfo li, Context ctx)
        {
            if (string.IsNullOrWhiteSpace(member)) throw Err(ctx, li, "x:Static without a member");
            member = member.Trim();
            int dot = member.LastIndexOf('.');
            if (dot < 0) throw Err(ctx, li, $"x:Static member must be Type.Member: {member}");
            var type = ResolveTypeName(member.Substring(0, dot), el, ctx);
            var name = member.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var f = type.GetField(name, flags);
            if (f != null) return f.GetValue(null);
            var p = type.GetProperty(name, flags);
            if (p != null) return p.GetValue(null);
            throw Err(ctx, li, $"x:Static: no static field or property {name} on {type.FullName}");
        }

        // ---------------- value conversion ----------------

        static object ConvertValue(object value, Type target, Type owner, IXmlLineInfo li, Context ctx)
        {
            if (value == null) return target.IsValueType && Nullable.GetUnderlyingType(target) == null ? Activator.CreateInstance(target) : null;
            if (target.IsInstanceOfType(value)) return value;
            var t = Nullable.GetUnderlyingType(target) ?? target;
            if (t.IsInstanceOfType(value)) return value;
            if (value is string s) return ConvertFromString(s, t, owner, li, ctx);
            var imp = FindImplicit(t, value.GetType());
            if (imp != null) return imp.Invoke(null, new[] { value });
            if (t == typeof(string)) return Convert.ToString(value, Inv);
            try
            {
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t) && !t.IsEnum) return Convert.ChangeType(value, t, Inv);
                if (t.IsEnum && value.GetType().IsPrimitive) return Enum.ToObject(t, value);
            }
            catch (Exception e) { throw Err(ctx, li, $"Cannot convert {value} ({value.GetType().Name}) to {t.FullName}", e); }
            throw Err(ctx, li, $"Cannot convert {value.GetType().FullName} to {t.FullName}");
        }

        static MethodInfo FindImplicit(Type target, Type from)
        {
            foreach (var t in new[] { target, from })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if ((m.Name == "op_Implicit" || m.Name == "op_Explicit") && target.IsAssignableFrom(m.ReturnType)
                        && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsAssignableFrom(from))
                        return m;
            return null;
        }

        static object ConvertFromString(string s, Type t, Type owner, IXmlLineInfo li, Context ctx)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            try
            {
                if (t == typeof(string) || t == typeof(object)) return s;
                var v = s.Trim();
                if (t.IsEnum) return Enum.Parse(t, v.Replace('|', ','), true);
                if (t == typeof(bool)) return bool.Parse(v);
                if (t == typeof(double))
                {
                    if (double.TryParse(v, NumberStyles.Float, Inv, out var d)) return d;
                    // Any double target accepts a NamedSize name such as Large here, sized for
                    // owner or else Label; in Xamarin.Forms only properties that carry a
                    // FontSizeConverter, such as FontSize, take named sizes.
                    if (Enum.TryParse(v, true, out NamedSize size)) return Device.GetNamedSize(size, owner ?? typeof(Label));
                }
                if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(v, t, Inv);
                if (t == typeof(Color)) return ParseColor(v);
                if (t == typeof(Thickness)) return ParseThickness(v);
                if (t == typeof(GridLength)) return ParseGridLength(v);
                if (t == typeof(Font))
                {
                    if (double.TryParse(v, NumberStyles.Float, Inv, out var fs)) return Font.SystemFontOfSize(fs);
                    return Font.SystemFontOfSize((NamedSize)Enum.Parse(typeof(NamedSize), v, true));
                }
                if (t == typeof(DateTime)) return DateTime.Parse(v, Inv);
                if (t == typeof(TimeSpan)) return TimeSpan.Parse(v, Inv);
                if (t == typeof(Uri)) return new Uri(v, UriKind.RelativeOrAbsolute);
                if (t == typeof(Type)) return ResolveTypeName(v, li as XElement ?? (li as XAttribute)?.Parent, ctx);
                if (TryTypeConverter(t, v, out var converted)) return converted;
                var named = StaticNamed(t, v);
                if (named != null) return named;
                var imp = FindImplicit(t, typeof(string));
                if (imp != null) return imp.Invoke(null, new object[] { v });
                var factory = t.GetMethod("FromFile", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null)
                    ?? t.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(string) }, null);
                if (factory != null && t.IsAssignableFrom(factory.ReturnType)) return factory.Invoke(null, new object[] { v });
            }
            catch (Exception e) when (!(e is XamlParseException))
            {
                throw Err(ctx, li, $"Cannot convert \"{s}\" into {t.FullName}: {(e is TargetInvocationException ? e.InnerException?.Message : e.Message)}", e);
            }
            throw Err(ctx, li, $"Cannot convert \"{s}\" into {t.FullName}");
        }

        static object StaticNamed(Type t, string name)
        {
            int dot = name.LastIndexOf('.');
            if (dot > 0 && name.Substring(0, dot) == t.Name) name = name.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var f = t.GetFields(flags).FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase) && t.IsAssignableFrom(x.FieldType));
            if (f != null) return f.GetValue(null);
            var p = t.GetProperties(flags).FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase) && t.IsAssignableFrom(x.PropertyType) && x.GetIndexParameters().Length == 0);
            return p?.GetValue(null);
        }

        static bool TryTypeConverter(Type t, string value, out object result)
        {
            result = null;
            var ca = t.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType.Name == "TypeConverterAttribute" && a.ConstructorArguments.Count == 1);
            if (ca == null) return false;
            var arg = ca.ConstructorArguments[0].Value;
            var convType = arg as Type ?? (arg is string n ? Type.GetType(n) : null);
            if (convType == null) return false;
            var conv = Activator.CreateInstance(convType, true);
            var m = convType.GetMethod("ConvertFromInvariantString", new[] { typeof(string) });
            if (m == null) return false;
            result = m.Invoke(conv, new object[] { value });
            return true;
        }

        static Color ParseColor(string v)
        {
            if (v.StartsWith("#")) return Color.FromHex(v);
            var named = StaticNamed(typeof(Color), v);
            if (named != null) return (Color)named;
            throw new FormatException($"unknown color {v}");
        }

        static Thickness ParseThickness(string v)
        {
            var p = v.Split(',').Select(x => double.Parse(x.Trim(), NumberStyles.Float, Inv)).ToArray();
            switch (p.Length)
            {
                case 1: return new Thickness(p[0]);
                case 2: return new Thickness(p[0], p[1]);
                case 4: return new Thickness(p[0], p[1], p[2], p[3]);
                default: throw new FormatException($"Thickness needs 1, 2 or 4 values: {v}");
            }
        }

        static GridLength ParseGridLength(string v)
        {
            if (string.Equals(v, "Auto", StringComparison.OrdinalIgnoreCase)) return GridLength.Auto;
            if (v.EndsWith("*"))
            {
                var n = v.Substring(0, v.Length - 1).Trim();
                return new GridLength(n.Length == 0 ? 1 : double.Parse(n, NumberStyles.Float, Inv), GridUnitType.Star);
            }
            return new GridLength(double.Parse(v, NumberStyles.Float, Inv), GridUnitType.Absolute);
        }
    }
}
