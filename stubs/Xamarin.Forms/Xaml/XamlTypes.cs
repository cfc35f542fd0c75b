// Stand-in for Xamarin.Forms.Xaml (not served by the package registry): markup-extension interfaces, XamlCompilation/XamlFilePath attributes, XamlParseException.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }
        object TargetProperty { get; }
    }

    public interface IRootObjectProvider
    {
        object RootObject { get; }
    }

    [Flags]
    public enum XamlCompilationOptions
    {
        Skip = 1 << 0,
        Compile = 1 << 1,
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") { FilePath = filePath; }
        public string FilePath { get; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
        public XamlParseException(string message, Exception innerException) : base(message, innerException) { }
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(Format(message, xmlInfo), innerException)
        {
            XmlInfo = xmlInfo;
        }

        public IXmlLineInfo XmlInfo { get; }

        static string Format(string message, IXmlLineInfo li)
            => li != null && li.HasLineInfo() ? $"Position {li.LineNumber}:{li.LinePosition}. {message}" : message;
    }

    sealed class XamlServiceProvider : IServiceProvider, IProvideValueTarget, IRootObjectProvider
    {
        public XamlServiceProvider(object targetObject, object targetProperty, object rootObject)
        {
            TargetObject = targetObject;
            TargetProperty = targetProperty;
            RootObject = rootObject;
        }

        public object TargetObject { get; }
        public object TargetProperty { get; }
        public object RootObject { get; }

        /// <summary>
        /// GetService answers only for the interfaces this class implements (target object and
        /// property, root object) and gives null for any other, such as IXamlTypeResolver or
        /// IXmlLineInfoProvider, which the Xamarin.Forms service provider can supply to markup
        /// extensions.
        /// </summary>
        public object GetService(Type serviceType) => serviceType != null && serviceType.IsInstanceOfType(this) ? this : null;
    }
}
