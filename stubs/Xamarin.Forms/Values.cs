// Stand-in for Xamarin.Forms (not served by the package registry): value types (Color, Thickness, LayoutOptions, GridLength, Font, ImageSource) and enums.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public struct Color : IEquatable<Color>
    {
        readonly int _mode; // 0 default, 1 rgb
        readonly float _r, _g, _b, _a;

        public Color(double r, double g, double b, double a)
        {
            _mode = 1;
            _r = (float)Clamp(r); _g = (float)Clamp(g); _b = (float)Clamp(b); _a = (float)Clamp(a);
        }

        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }

        Color(int mode) { _mode = mode; _r = _g = _b = _a = -1; }

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public double R => _r;
        public double G => _g;
        public double B => _b;
        public double A => _a;
        public bool IsDefault => _mode == 0;

        public double Hue
        {
            get
            {
                if (IsDefault) return -1;
                double max = Math.Max(_r, Math.Max(_g, _b)), min = Math.Min(_r, Math.Min(_g, _b)), d = max - min;
                if (d == 0) return 0;
                double h = max == _r ? ((_g - _b) / d) % 6 : max == _g ? (_b - _r) / d + 2 : (_r - _g) / d + 4;
                h /= 6; return h < 0 ? h + 1 : h;
            }
        }

        public double Luminosity => IsDefault ? -1 : (Math.Max(_r, Math.Max(_g, _b)) + Math.Min(_r, Math.Min(_g, _b))) / 2;

        public double Saturation
        {
            get
            {
                if (IsDefault) return -1;
                double max = Math.Max(_r, Math.Max(_g, _b)), min = Math.Min(_r, Math.Min(_g, _b)), d = max - min;
                if (d == 0) return 0;
                var l = (max + min) / 2;
                return d / (1 - Math.Abs(2 * l - 1));
            }
        }

        public static Color Default => new Color(0);
        public static Color Accent { get; internal set; } = FromRgb(0x33, 0x99, 0xFF);

        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);
        public Color WithAlpha(double alpha) => new Color(R, G, B, alpha);

        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);
        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromUint(uint argb) => FromRgba((int)((argb >> 16) & 0xff), (int)((argb >> 8) & 0xff), (int)(argb & 0xff), (int)(argb >> 24));

        public static Color FromHsla(double h, double s, double l, double a = 1)
        {
            double c = (1 - Math.Abs(2 * l - 1)) * s, hp = h * 6, x = c * (1 - Math.Abs(hp % 2 - 1)), m = l - c / 2;
            double r = 0, g = 0, b = 0;
            if (hp < 1) { r = c; g = x; } else if (hp < 2) { r = x; g = c; } else if (hp < 3) { g = c; b = x; }
            else if (hp < 4) { g = x; b = c; } else if (hp < 5) { r = x; b = c; } else { r = c; b = x; }
            return new Color(r + m, g + m, b + m, a);
        }

        public static Color FromHex(string hex)
        {
            if (hex == null || hex.Length < 3) return Default;
            var h = hex.Trim().TrimStart('#');
            int P(int i, int n) { var s = h.Substring(i, n); if (n == 1) s += s; return int.Parse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture); }
            try
            {
                switch (h.Length)
                {
                    case 3: return FromRgb(P(0, 1), P(1, 1), P(2, 1));
                    case 4: return FromRgba(P(1, 1), P(2, 1), P(3, 1), P(0, 1));
                    case 6: return FromRgb(P(0, 2), P(2, 2), P(4, 2));
                    case 8: return FromRgba(P(2, 2), P(4, 2), P(6, 2), P(0, 2));
                }
            }
            catch (FormatException) { }
            return Default;
        }

        // Named colour (case-insensitive) or hex; used by conversions.
        internal static Color Parse(string value)
        {
            var v = value?.Trim() ?? "";
            if (v.StartsWith("#")) return FromHex(v);
            if (v.StartsWith("Color.", StringComparison.OrdinalIgnoreCase)) v = v.Substring(6);
            if (v.Equals("Default", StringComparison.OrdinalIgnoreCase)) return Default;
            if (v.Equals("Accent", StringComparison.OrdinalIgnoreCase)) return Accent;
            var f = typeof(Color).GetField(v, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (f != null && f.FieldType == typeof(Color)) return (Color)f.GetValue(null);
            throw new FormatException($"Cannot convert \"{value}\" into Xamarin.Forms.Color");
        }

        public string ToHex()
        {
            int C(double d) => (int)Math.Round(d * 255);
            return $"#{C(A):X2}{C(R):X2}{C(G):X2}{C(B):X2}";
        }

        public bool Equals(Color other) => _mode == other._mode && (_mode == 0 || (_r == other._r && _g == other._g && _b == other._b && _a == other._a));
        public override bool Equals(object obj) => obj is Color c && Equals(c);
        public override int GetHashCode() => _mode == 0 ? -1 : (_r, _g, _b, _a).GetHashCode();
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override string ToString() => IsDefault ? "[Color: Default]" : string.Format(CultureInfo.InvariantCulture, "[Color: A={0}, R={1}, G={2}, B={3}, Hue={4}, Saturation={5}, Luminosity={6}]", A, R, G, B, Hue, Saturation, Luminosity);

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color AliceBlue = FromUint(0xFFF0F8FF);
        public static readonly Color AntiqueWhite = FromUint(0xFFFAEBD7);
        public static readonly Color Aqua = FromUint(0xFF00FFFF);
        public static readonly Color Aquamarine = FromUint(0xFF7FFFD4);
        public static readonly Color Azure = FromUint(0xFFF0FFFF);
        public static readonly Color Beige = FromUint(0xFFF5F5DC);
        public static readonly Color Bisque = FromUint(0xFFFFE4C4);
        public static readonly Color Black = FromUint(0xFF000000);
        public static readonly Color BlanchedAlmond = FromUint(0xFFFFEBCD);
        public static readonly Color Blue = FromUint(0xFF0000FF);
        public static readonly Color BlueViolet = FromUint(0xFF8A2BE2);
        public static readonly Color Brown = FromUint(0xFFA52A2A);
        public static readonly Color BurlyWood = FromUint(0xFFDEB887);
        public static readonly Color CadetBlue = FromUint(0xFF5F9EA0);
        public static readonly Color Chartreuse = FromUint(0xFF7FFF00);
        public static readonly Color Chocolate = FromUint(0xFFD2691E);
        public static readonly Color Coral = FromUint(0xFFFF7F50);
        public static readonly Color CornflowerBlue = FromUint(0xFF6495ED);
        public static readonly Color Cornsilk = FromUint(0xFFFFF8DC);
        public static readonly Color Crimson = FromUint(0xFFDC143C);
        public static readonly Color Cyan = FromUint(0xFF00FFFF);
        public static readonly Color DarkBlue = FromUint(0xFF00008B);
        public static readonly Color DarkCyan = FromUint(0xFF008B8B);
        public static readonly Color DarkGoldenrod = FromUint(0xFFB8860B);
        public static readonly Color DarkGray = FromUint(0xFFA9A9A9);
        public static readonly Color DarkGreen = FromUint(0xFF006400);
        public static readonly Color DarkKhaki = FromUint(0xFFBDB76B);
        public static readonly Color DarkMagenta = FromUint(0xFF8B008B);
        public static readonly Color DarkOliveGreen = FromUint(0xFF556B2F);
        public static readonly Color DarkOrange = FromUint(0xFFFF8C00);
        public static readonly Color DarkOrchid = FromUint(0xFF9932CC);
        public static readonly Color DarkRed = FromUint(0xFF8B0000);
        public static readonly Color DarkSalmon = FromUint(0xFFE9967A);
        public static readonly Color DarkSeaGreen = FromUint(0xFF8FBC8F);
        public static readonly Color DarkSlateBlue = FromUint(0xFF483D8B);
        public static readonly Color DarkSlateGray = FromUint(0xFF2F4F4F);
        public static readonly Color DarkTurquoise = FromUint(0xFF00CED1);
        public static readonly Color DarkViolet = FromUint(0xFF9400D3);
        public static readonly Color DeepPink = FromUint(0xFFFF1493);
        public static readonly Color DeepSkyBlue = FromUint(0xFF00BFFF);
        public static readonly Color DimGray = FromUint(0xFF696969);
        public static readonly Color DodgerBlue = FromUint(0xFF1E90FF);
        public static readonly Color Firebrick = FromUint(0xFFB22222);
        public static readonly Color FloralWhite = FromUint(0xFFFFFAF0);
        public static readonly Color ForestGreen = FromUint(0xFF228B22);
        public static readonly Color Fuchsia = FromUint(0xFFFF00FF);
        public static readonly Color Gainsboro = FromUint(0xFFDCDCDC);
        public static readonly Color GhostWhite = FromUint(0xFFF8F8FF);
        public static readonly Color Gold = FromUint(0xFFFFD700);
        public static readonly Color Goldenrod = FromUint(0xFFDAA520);
        public static readonly Color Gray = FromUint(0xFF808080);
        public static readonly Color Green = FromUint(0xFF008000);
        public static readonly Color GreenYellow = FromUint(0xFFADFF2F);
        public static readonly Color Honeydew = FromUint(0xFFF0FFF0);
        public static readonly Color HotPink = FromUint(0xFFFF69B4);
        public static readonly Color IndianRed = FromUint(0xFFCD5C5C);
        public static readonly Color Indigo = FromUint(0xFF4B0082);
        public static readonly Color Ivory = FromUint(0xFFFFFFF0);
        public static readonly Color Khaki = FromUint(0xFFF0E68C);
        public static readonly Color Lavender = FromUint(0xFFE6E6FA);
        public static readonly Color LavenderBlush = FromUint(0xFFFFF0F5);
        public static readonly Color LawnGreen = FromUint(0xFF7CFC00);
        public static readonly Color LemonChiffon = FromUint(0xFFFFFACD);
        public static readonly Color LightBlue = FromUint(0xFFADD8E6);
        public static readonly Color LightCoral = FromUint(0xFFF08080);
        public static readonly Color LightCyan = FromUint(0xFFE0FFFF);
        public static readonly Color LightGoldenrodYellow = FromUint(0xFFFAFAD2);
        public static readonly Color LightGray = FromUint(0xFFD3D3D3);
        public static readonly Color LightGreen = FromUint(0xFF90EE90);
        public static readonly Color LightPink = FromUint(0xFFFFB6C1);
        public static readonly Color LightSalmon = FromUint(0xFFFFA07A);
        public static readonly Color LightSeaGreen = FromUint(0xFF20B2AA);
        public static readonly Color LightSkyBlue = FromUint(0xFF87CEFA);
        public static readonly Color LightSlateGray = FromUint(0xFF778899);
        public static readonly Color LightSteelBlue = FromUint(0xFFB0C4DE);
        public static readonly Color LightYellow = FromUint(0xFFFFFFE0);
        public static readonly Color Lime = FromUint(0xFF00FF00);
        public static readonly Color LimeGreen = FromUint(0xFF32CD32);
        public static readonly Color Linen = FromUint(0xFFFAF0E6);
        public static readonly Color Magenta = FromUint(0xFFFF00FF);
        public static readonly Color Maroon = FromUint(0xFF800000);
        public static readonly Color MediumAquamarine = FromUint(0xFF66CDAA);
        public static readonly Color MediumBlue = FromUint(0xFF0000CD);
        public static readonly Color MediumOrchid = FromUint(0xFFBA55D3);
        public static readonly Color MediumPurple = FromUint(0xFF9370DB);
        public static readonly Color MediumSeaGreen = FromUint(0xFF3CB371);
        public static readonly Color MediumSlateBlue = FromUint(0xFF7B68EE);
        public static readonly Color MediumSpringGreen = FromUint(0xFF00FA9A);
        public static readonly Color MediumTurquoise = FromUint(0xFF48D1CC);
        public static readonly Color MediumVioletRed = FromUint(0xFFC71585);
        public static readonly Color MidnightBlue = FromUint(0xFF191970);
        public static readonly Color MintCream = FromUint(0xFFF5FFFA);
        public static readonly Color MistyRose = FromUint(0xFFFFE4E1);
        public static readonly Color Moccasin = FromUint(0xFFFFE4B5);
        public static readonly Color NavajoWhite = FromUint(0xFFFFDEAD);
        public static readonly Color Navy = FromUint(0xFF000080);
        public static readonly Color OldLace = FromUint(0xFFFDF5E6);
        public static readonly Color Olive = FromUint(0xFF808000);
        public static readonly Color OliveDrab = FromUint(0xFF6B8E23);
        public static readonly Color Orange = FromUint(0xFFFFA500);
        public static readonly Color OrangeRed = FromUint(0xFFFF4500);
        public static readonly Color Orchid = FromUint(0xFFDA70D6);
        public static readonly Color PaleGoldenrod = FromUint(0xFFEEE8AA);
        public static readonly Color PaleGreen = FromUint(0xFF98FB98);
        public static readonly Color PaleTurquoise = FromUint(0xFFAFEEEE);
        public static readonly Color PaleVioletRed = FromUint(0xFFDB7093);
        public static readonly Color PapayaWhip = FromUint(0xFFFFEFD5);
        public static readonly Color PeachPuff = FromUint(0xFFFFDAB9);
        public static readonly Color Peru = FromUint(0xFFCD853F);
        public static readonly Color Pink = FromUint(0xFFFFC0CB);
        public static readonly Color Plum = FromUint(0xFFDDA0DD);
        public static readonly Color PowderBlue = FromUint(0xFFB0E0E6);
        public static readonly Color Purple = FromUint(0xFF800080);
        public static readonly Color Red = FromUint(0xFFFF0000);
        public static readonly Color RosyBrown = FromUint(0xFFBC8F8F);
        public static readonly Color RoyalBlue = FromUint(0xFF4169E1);
        public static readonly Color SaddleBrown = FromUint(0xFF8B4513);
        public static readonly Color Salmon = FromUint(0xFFFA8072);
        public static readonly Color SandyBrown = FromUint(0xFFF4A460);
        public static readonly Color SeaGreen = FromUint(0xFF2E8B57);
        public static readonly Color SeaShell = FromUint(0xFFFFF5EE);
        public static readonly Color Sienna = FromUint(0xFFA0522D);
        public static readonly Color Silver = FromUint(0xFFC0C0C0);
        public static readonly Color SkyBlue = FromUint(0xFF87CEEB);
        public static readonly Color SlateBlue = FromUint(0xFF6A5ACD);
        public static readonly Color SlateGray = FromUint(0xFF708090);
        public static readonly Color Snow = FromUint(0xFFFFFAFA);
        public static readonly Color SpringGreen = FromUint(0xFF00FF7F);
        public static readonly Color SteelBlue = FromUint(0xFF4682B4);
        public static readonly Color Tan = FromUint(0xFFD2B48C);
        public static readonly Color Teal = FromUint(0xFF008080);
        public static readonly Color Thistle = FromUint(0xFFD8BFD8);
        public static readonly Color Tomato = FromUint(0xFFFF6347);
        public static readonly Color Turquoise = FromUint(0xFF40E0D0);
        public static readonly Color Violet = FromUint(0xFFEE82EE);
        public static readonly Color Wheat = FromUint(0xFFF5DEB3);
        public static readonly Color White = FromUint(0xFFFFFFFF);
        public static readonly Color WhiteSmoke = FromUint(0xFFF5F5F5);
        public static readonly Color Yellow = FromUint(0xFFFFFF00);
        public static readonly Color YellowGreen = FromUint(0xFF9ACD32);
        public static readonly Color RebeccaPurple = FromUint(0xFF663399);
    }

    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;
        public bool IsDefault => Left == 0 && Top == 0 && Right == 0 && Bottom == 0;

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

        internal static Thickness Parse(string value)
        {
            var p = value.Split(',').Select(s => double.Parse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture)).ToArray();
            switch (p.Length)
            {
                case 1: return new Thickness(p[0]);
                case 2: return new Thickness(p[0], p[1]);
                case 4: return new Thickness(p[0], p[1], p[2], p[3]);
            }
            throw new FormatException($"Cannot convert \"{value}\" into Xamarin.Forms.Thickness");
        }

        public bool Equals(Thickness o) => Left == o.Left && Top == o.Top && Right == o.Right && Bottom == o.Bottom;
        public override bool Equals(object obj) => obj is Thickness t && Equals(t);
        public override int GetHashCode() => (Left, Top, Right, Bottom).GetHashCode();
        public static bool operator ==(Thickness a, Thickness b) => a.Equals(b);
        public static bool operator !=(Thickness a, Thickness b) => !a.Equals(b);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
    }

    public enum LayoutAlignment { Start = 0, Center = 1, End = 2, Fill = 3 }

    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public bool Equals(LayoutOptions o) => Alignment == o.Alignment && Expands == o.Expands;
        public override bool Equals(object obj) => obj is LayoutOptions l && Equals(l);
        public override int GetHashCode() => ((int)Alignment << 1) | (Expands ? 1 : 0);
        public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength : IEquatable<GridLength>
    {
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Star => new GridLength(1, GridUnitType.Star);

        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value)) throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            Value = value; GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public bool IsStar => GridUnitType == GridUnitType.Star;

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public bool Equals(GridLength o) => Value == o.Value && GridUnitType == o.GridUnitType;
        public override bool Equals(object obj) => obj is GridLength g && Equals(g);
        public override int GetHashCode() => (Value, GridUnitType).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Value, GridUnitType);
    }

    public enum NamedSize { Default = 0, Micro = 1, Small = 2, Medium = 3, Large = 4, Body = 5, Header = 6, Title = 7, Subtitle = 8, Caption = 9 }

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1 << 0, Italic = 1 << 1 }

    public struct Font : IEquatable<Font>
    {
        public string FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public NamedSize NamedSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }
        public bool UseNamedSize => FontSize <= 0;
        public bool IsDefault => FontFamily == null && FontSize == 0 && NamedSize == NamedSize.Default && FontAttributes == FontAttributes.None;
        public static Font Default => default(Font);

        public Font WithSize(double size) => new Font { FontFamily = FontFamily, FontSize = size, NamedSize = 0, FontAttributes = FontAttributes };
        public Font WithSize(NamedSize size) => new Font { FontFamily = FontFamily, FontSize = 0, NamedSize = size, FontAttributes = FontAttributes };
        public Font WithAttributes(FontAttributes fontAttributes) => new Font { FontFamily = FontFamily, FontSize = FontSize, NamedSize = NamedSize, FontAttributes = fontAttributes };

        public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };
        public static Font OfSize(string name, NamedSize size) => new Font { FontFamily = name, NamedSize = size };
        public static Font SystemFontOfSize(double size) => new Font { FontSize = size };
        public static Font SystemFontOfSize(NamedSize size) => new Font { NamedSize = size };
        public static Font SystemFontOfSize(double size, FontAttributes attributes) => new Font { FontSize = size, FontAttributes = attributes };
        public static Font SystemFontOfSize(NamedSize size, FontAttributes attributes) => new Font { NamedSize = size, FontAttributes = attributes };
        public static Font BoldSystemFontOfSize(double size) => SystemFontOfSize(size, FontAttributes.Bold);
        public static Font BoldSystemFontOfSize(NamedSize size) => SystemFontOfSize(size, FontAttributes.Bold);

        public bool Equals(Font o) => FontFamily == o.FontFamily && FontSize == o.FontSize && NamedSize == o.NamedSize && FontAttributes == o.FontAttributes;
        public override bool Equals(object obj) => obj is Font f && Equals(f);
        public override int GetHashCode() => (FontFamily, FontSize, NamedSize, FontAttributes).GetHashCode();
        public static bool operator ==(Font a, Font b) => a.Equals(b);
        public static bool operator !=(Font a, Font b) => !a.Equals(b);
    }

    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }
    public enum TextAlignment { Start, Center, End }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }
    public enum SeparatorVisibility { Default, None }
    public enum ListViewCachingStrategy { RetainElement = 0, RecycleElement = 1 << 0, RecycleElementAndDataTemplate = 3 }
    public enum ListViewSelectionMode { None, Single }
    public enum ToolbarItemOrder { Default, Primary, Secondary }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum MasterBehavior { Default = 0, Popover = 1, Split = 2, SplitOnLandscape = 3, SplitOnPortrait = 4 }
    public enum DependencyFetchTarget { GlobalInstance, NewInstance }
    public enum TargetIdiom { Unsupported, Phone, Tablet, Desktop, TV, Watch }

    public abstract class ImageSource : Element
    {
        public virtual bool IsEmpty => false;
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };
        /// <summary>
        /// No check that the address is absolute, unlike Xamarin.Forms, which throws an
        /// ArgumentException for a relative one.
        /// </summary>
        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => System.Threading.Tasks.Task.FromResult(stream()) };
        public static implicit operator ImageSource(string source) =>
            Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
        public static implicit operator ImageSource(Uri uri) => FromUri(uri);
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);
        public string File { get => (string)GetValue(FileProperty); set => SetValue(FileProperty, value); }
        public override bool IsEmpty => string.IsNullOrEmpty(File);
        public static implicit operator FileImageSource(string file) => new FileImageSource { File = file };
        public static implicit operator string(FileImageSource file) => file?.File;
        public override string ToString() => "File: " + File;
    }

    /// <summary>
    /// Holds only the address. The Xamarin.Forms class also downloads and caches the image and has
    /// caching settings that this stub lacks.
    /// </summary>
    public sealed class UriImageSource : ImageSource
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(Uri), typeof(UriImageSource), null);
        public Uri Uri { get => (Uri)GetValue(UriProperty); set => SetValue(UriProperty, value); }
        public override bool IsEmpty => Uri == null;
        public override string ToString() => "Uri: " + Uri;
    }

    public sealed class StreamImageSource : ImageSource
    {
        public Func<System.Threading.CancellationToken, System.Threading.Tasks.Task<Stream>> Stream { get; set; }
        public override bool IsEmpty => Stream == null;
    }
}
