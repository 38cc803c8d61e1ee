// Stand-in for the platform's XAML parser: builds a component's element tree from its .xaml file beside the app's binary.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.UI;
using Windows.UI.Xaml.Media;

namespace Windows.UI.Xaml
{
    internal static class XamlLoader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
        private const string PresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private static readonly string[] PlatformNamespaces = {
            "Windows.UI.Xaml", "Windows.UI.Xaml.Controls", "Windows.UI.Xaml.Controls.Primitives", "Windows.UI.Xaml.Data",
            "Windows.UI.Xaml.Media", "Windows.UI.Xaml.Media.Animation", "Windows.UI.Xaml.Media.Imaging", "Windows.UI.Xaml.Shapes"
        };

        private sealed class Context
        {
            internal string File;
            internal object Component;
            internal Dictionary<string, object> Scope = new Dictionary<string, object>();
        }

        /// <summary>
        /// Reads ms-appx:///PATH and makes its root element <paramref name="component"/> itself.
        /// </summary>
        internal static void Load(object component, Uri resourceLocator)
        {
            string relative = resourceLocator.AbsolutePath.TrimStart('/');
            string path = Path.Combine(Package.Current.InstalledLocation.Path, relative);
            Context context = new Context { File = relative, Component = component };
            XElement root = XDocument.Load(path).Root;
            DependencyObject owner = component as DependencyObject;
            if (owner != null)
                owner.NameScope = context.Scope;
            Fill(context, component, root);
        }

        private static object Create(Context context, XElement element)
        {
            Type type = ResolveType(context, element.Name);
            object created = Activator.CreateInstance(type);
            DependencyObject dependencyObject = created as DependencyObject;
            if (dependencyObject != null && dependencyObject.NameScope == null)
                dependencyObject.NameScope = context.Scope;
            Fill(context, created, element);
            return created;
        }

        private static Type ResolveType(Context context, XName name)
        {
            Type type = null;
            if (name.NamespaceName == PresentationNamespace)
            {
                Assembly platform = typeof(XamlLoader).Assembly;
                type = PlatformNamespaces.Select(ns => platform.GetType(ns + "." + name.LocalName)).FirstOrDefault(t => t != null);
            }
            else if (name.NamespaceName.StartsWith("using:"))
            {
                type = context.Component.GetType().Assembly.GetType(name.NamespaceName.Substring(6) + "." + name.LocalName);
            }
            if (type == null || !type.IsPublic)
                throw new InvalidOperationException(string.Format("{0}: unknown element type {1}", context.File, name.LocalName));
            return type;
        }

        private static void Fill(Context context, object target, XElement element)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                    continue;
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlNamespace)
                {
                    if (name == "Name")
                    {
                        context.Scope[attribute.Value] = target;
                        FrameworkElement named = target as FrameworkElement;
                        if (named != null)
                            named.Name = attribute.Value;
                    }
                    continue;
                }
                // Attached properties such as Grid.Row and attributes in other namespaces are
                // dropped here, and x: attributes other than Name, such as x:Key, are ignored
                // above; the platform's parser sets attached properties and uses x:Key to key
                // resources.
                if (attribute.Name.Namespace != XNamespace.None || name.Contains('.'))
                    continue;

                EventInfo evt = type.GetEvent(name);
                if (evt != null)
                {
                    MethodInfo handler = context.Component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (handler == null)
                        throw new InvalidOperationException(string.Format("{0}: no handler method {1} for {2}", context.File, attribute.Value, name));
                    evt.AddEventHandler(target, Delegate.CreateDelegate(evt.EventHandlerType, context.Component, handler));
                    continue;
                }
                // Attribute text is converted literally, so markup extensions such as {Binding} or
                // {StaticResource} are not evaluated: a string property receives the braces as
                // text and other property types fail to convert, whereas the platform's parser
                // resolves them.
                PropertyInfo property = type.GetProperty(name);
                if (property != null && property.CanWrite)
                    property.SetValue(target, Convert(property.PropertyType, attribute.Value));
            }

            foreach (XElement child in element.Elements())
            {
                if (child.Name.LocalName.Contains('.'))
                {
                    PropertyInfo property = type.GetProperty(child.Name.LocalName.Substring(child.Name.LocalName.IndexOf('.') + 1));
                    if (property == null)
                        throw new InvalidOperationException(string.Format("{0}: unknown property {1}", context.File, child.Name.LocalName));
                    IList list = property.GetValue(target) as IList;
                    foreach (XElement item in child.Elements())
                    {
                        if (list != null)
                            list.Add(Create(context, item));
                        else
                            property.SetValue(target, Create(context, item));
                    }
                }
                else
                {
                    AddChild(context, target, Create(context, child));
                }
            }
        }

        /// <summary>
        /// A child element goes into Children, Content or Child, or is an item of a collection.
        /// </summary>
        private static void AddChild(Context context, object parent, object child)
        {
            // The content property is chosen by trying these three property names in order, where
            // the platform reads the type's ContentProperty attribute.
            foreach (string name in new[] { "Children", "Content", "Child" })
            {
                PropertyInfo property = parent.GetType().GetProperty(name);
                if (property == null)
                    continue;
                IList list = property.GetValue(parent) as IList;
                if (list != null)
                    list.Add(child);
                else
                    property.SetValue(parent, child);
                return;
            }
            IList items = parent as IList;
            if (items == null)
                throw new InvalidOperationException(string.Format("{0}: {1} cannot hold {2}", context.File, parent.GetType().Name, child.GetType().Name));
            items.Add(child);
        }

        private static object Convert(Type type, string value)
        {
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(string) || underlying == typeof(object))
                return value;
            if (underlying == typeof(double))
                return double.Parse(value, CultureInfo.InvariantCulture);
            if (underlying == typeof(bool))
                return bool.Parse(value);
            if (underlying.IsEnum)
                return Enum.Parse(underlying, value, true);
            if (underlying == typeof(TimeSpan))
                return TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            if (underlying == typeof(Duration))
                return DurationHelper.FromTimeSpan(TimeSpan.Parse(value, CultureInfo.InvariantCulture));
            if (underlying == typeof(Thickness))
            {
                double[] lengths = value.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                return lengths.Length == 1
                    ? ThicknessHelper.FromLengths(lengths[0], lengths[0], lengths[0], lengths[0])
                    : ThicknessHelper.FromLengths(lengths[0], lengths[1], lengths[2], lengths[3]);
            }
            if (underlying == typeof(GridLength))
            {
                if (value == "Auto")
                    return new GridLength { GridUnitType = GridUnitType.Auto };
                if (value.EndsWith("*"))
                    return new GridLength { GridUnitType = GridUnitType.Star, Value = value == "*" ? 1 : double.Parse(value.TrimEnd('*'), CultureInfo.InvariantCulture) };
                return new GridLength { GridUnitType = GridUnitType.Pixel, Value = double.Parse(value, CultureInfo.InvariantCulture) };
            }
            if (underlying == typeof(Brush))
                return new SolidColorBrush(ParseColor(value));
            // Only the types checked above convert; others that the platform's parser handles,
            // such as int, fail here.
            throw new InvalidOperationException("The stand-in cannot convert \"" + value + "\" to " + type.Name);
        }

        private static Color ParseColor(string value)
        {
            if (value.StartsWith("#"))
            {
                uint argb = uint.Parse(value.Substring(1), NumberStyles.HexNumber);
                if (value.Length == 7)
                    argb |= 0xFF000000;
                return ColorHelper.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            PropertyInfo named = typeof(Colors).GetProperty(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null)
                throw new InvalidOperationException("The stand-in knows no colour named " + value);
            return (Color)named.GetValue(null);
        }
    }
}
