// Stands in for the Iconize font-module packages the app registers (Xam.Plugin.Iconize.Material and
// Xam.Plugin.Iconize.FontAwesome): each module lists the icon keys the app shows, with their font code points.
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Iconize.Fonts
{
    static class Table
    {
        public static IEnumerable<IIcon> Of(params (string key, int code)[] icons) => icons.Select(i => (IIcon)new Icon(i.key, (char)i.code)).ToList();
    }

    /// <summary>
    /// Unlike the published Iconize font modules, which map every icon of their font, these tables
    /// hold only the keys listed, so Iconize.FindIconForKey gives null for any other key of the
    /// same font.
    /// </summary>
    public sealed class MaterialModule : IconModule
    {
        public MaterialModule() : base("Material Icons", "Material Icons", "iconize-material.ttf", Table.Of(
            ("md-access-time", 0xe192), ("md-alarm-on", 0xe858), ("md-assignment", 0xe85d), ("md-compare-arrows", 0xe915),
            ("md-credit-card", 0xe870), ("md-date-range", 0xe916), ("md-face", 0xe87c), ("md-home", 0xe88a),
            ("md-insert-drive-file", 0xe24d), ("md-library-books", 0xe02f), ("md-local-hospital", 0xe548),
            ("md-receipt", 0xe8b0), ("md-search", 0xe8b6), ("md-settings", 0xe8b8)))
        { }
    }

    public sealed class FontAwesomeSolidModule : IconModule
    {
        public FontAwesomeSolidModule() : base("Font Awesome 5 Free", "Font Awesome 5 Free Solid", "iconize-fontawesome-solid.ttf", Table.Of(
            ("fas-archive", 0xf187), ("fas-bullseye", 0xf140), ("fas-circle", 0xf111), ("fas-desktop", 0xf108),
            ("fas-envelope", 0xf0e0), ("fas-file", 0xf15b), ("fas-file-archive", 0xf1c6), ("fas-file-excel", 0xf1c3),
            ("fas-file-image", 0xf1c5), ("fas-file-pdf", 0xf1c1), ("fas-file-word", 0xf1c2), ("fas-file-alt", 0xf15c),
            ("fas-graduation-cap", 0xf19d), ("fas-heartbeat", 0xf21e), ("fas-plus-square", 0xf0fe),
            ("fas-sign-in-alt", 0xf2f6), ("fas-sign-out-alt", 0xf2f5), ("fas-sort", 0xf0dc)))
        { }
    }

    public sealed class FontAwesomeRegularModule : IconModule
    {
        public FontAwesomeRegularModule() : base("Font Awesome 5 Free", "Font Awesome 5 Free Regular", "iconize-fontawesome-regular.ttf", Table.Of(
            ("far-money-bill-alt", 0xf3d1), ("far-newspaper", 0xf1ea), ("far-user", 0xf007)))
        { }
    }

    public sealed class FontAwesomeBrandsModule : IconModule
    {
        public FontAwesomeBrandsModule() : base("Font Awesome 5 Brands", "Font Awesome 5 Brands Regular", "iconize-fontawesome-brands.ttf", Table.Of(
            ("fab-android", 0xf17b), ("fab-apple", 0xf179)))
        { }
    }
}
