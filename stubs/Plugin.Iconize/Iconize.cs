// Stands in for the NuGet package Xam.Plugin.Iconize (namespace Plugin.Iconize): Iconize.With(module),
// IIcon / IIconModule, the IList<IIcon>.Add(key, character) extension, and the controls IconLabel (a Label)
// and IconButton (a Button) whose Text is an icon key; Iconize.FindIconForKey resolves a key in the registered modules.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Plugin.Iconize
{
    public interface IIcon
    {
        string Key { get; }
        char Character { get; }
    }

    public class Icon : IIcon
    {
        public Icon(string key, char character) { Key = key; Character = character; }
        public string Key { get; }
        public char Character { get; }
    }

    public interface IIconModule
    {
        string FontFamily { get; }
        string FontName { get; }
        string FontPath { get; }
        ICollection<string> Keys { get; }
        IEnumerable<IIcon> Characters { get; }
        IIcon GetIcon(string iconKey);
        bool HasIcon(string iconKey);
    }

    public class IconModule : IIconModule
    {
        readonly Dictionary<string, IIcon> icons;

        public IconModule(string fontFamily, string fontName, string fontPath, IEnumerable<IIcon> icons)
        {
            FontFamily = fontFamily;
            FontName = fontName;
            FontPath = fontPath;
            this.icons = icons.ToDictionary(i => i.Key);
        }

        public string FontFamily { get; }
        public string FontName { get; }
        public string FontPath { get; }
        public ICollection<string> Keys => icons.Keys;
        public IEnumerable<IIcon> Characters => icons.Values;
        public IIcon GetIcon(string iconKey) => iconKey != null && icons.TryGetValue(iconKey, out var i) ? i : null;
        public bool HasIcon(string iconKey) => iconKey != null && icons.ContainsKey(iconKey);
    }

    public static class IconExtensions
    {
        public static void Add(this IList<IIcon> icons, string key, char character) => icons.Add(new Icon(key, character));
    }

    public static class Iconize
    {
        static readonly List<IIconModule> modules = new List<IIconModule>();

        public static IList<IIconModule> Modules => modules;

        public static IconizeInitializer With(IIconModule module) => new IconizeInitializer(module);

        /// <summary>The icon a key names, from the first registered module holding it; null if none does.</summary>
        public static IIcon FindIconForKey(string iconKey) =>
            modules.Select(m => m.GetIcon(iconKey)).FirstOrDefault(i => i != null);

        public static IIconModule FindModuleOf(IIcon icon) => modules.FirstOrDefault(m => m.Characters.Contains(icon));

        public sealed class IconizeInitializer
        {
            internal IconizeInitializer(IIconModule module) => With(module);

            public IconizeInitializer With(IIconModule module)
            {
                lock (modules)
                    if (module != null && !modules.Any(m => m.GetType() == module.GetType() && m.FontFamily == module.FontFamily))
                        modules.Add(module);
                return this;
            }
        }
    }
}
