// Stand-in for the XAML parser of the Windows Runtime: reads a XAML file of the install folder
// into the stand-in elements. Margins, brushes, fonts' families and grid columns are not modelled
// and are skipped, as are markup extensions.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Windows.ApplicationModel;

namespace Windows.UI.Xaml.Markup
{
    internal static class XamlLoader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] ms_elementNamespaces =
        {
            "Windows.UI.Xaml.Controls", "Windows.UI.Xaml.Controls.Primitives", "Windows.UI.Xaml",
            "Windows.UI.Xaml.Media", "Windows.UI.Xaml.Shapes"
        };

        /// <summary>
        /// The root's attributes and children go to the component; names register with it when it
        /// is an element.
        /// </summary>
        public static void Load(object _component, Uri _location)
        {
            string path = Package.Current.InstalledLocation.PathOf(_location);
            XElement root = XDocument.Load(path).Root;
            Populate(_component, root, _component, _component as FrameworkElement);
        }

        private static void Populate(object _target, XElement _element, object _component, FrameworkElement _nameScope)
        {
            foreach (XAttribute attribute in _element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    continue;
                }
                if (attribute.Name.Namespace == XamlNamespace)
                {
                    if (attribute.Name.LocalName == "Name" && _nameScope != null)
                    {
                        _nameScope.RegisterName(attribute.Value, _target);
                        SetMember(_target, "Name", attribute.Value, _component);
                    }
                    continue;
                }
                SetMember(_target, attribute.Name.LocalName, attribute.Value, _component);
            }

            foreach (XElement child in _element.Elements())
            {
                string name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot < 0)
                {
                    AddChild(_target, child, Create(child, _component, _nameScope));
                    continue;
                }

                PropertyInfo property = _target.GetType().GetProperty(name.Substring(dot + 1));
                if (property == null)
                {
                    // An unknown property element is skipped silently here, whereas the real
                    // parser fails with a parse error.
                    continue;
                }
                foreach (XElement valueElement in child.Elements())
                {
                    Put(_target, property, Create(valueElement, _component, _nameScope));
                }
            }
        }

        private static object Create(XElement _element, object _component, FrameworkElement _nameScope)
        {
            Type type = ms_elementNamespaces
                .Select(ns => typeof(XamlLoader).Assembly.GetType(ns + "." + _element.Name.LocalName))
                .FirstOrDefault(t => t != null);
            if (type == null)
            {
                // An element whose type is not found in these namespaces is dropped along with its
                // whole subtree, whereas the real parser reports an unknown type.
                return null;
            }
            object created = Activator.CreateInstance(type);
            Populate(created, _element, _component, _nameScope);
            return created;
        }

        private static void AddChild(object _parent, XElement _childElement, object _child)
        {
            if (_child == null)
            {
                return;
            }
            ResourceDictionary dictionary = _parent as ResourceDictionary;
            if (dictionary != null)
            {
                dictionary.Add(_childElement.Attribute(XName.Get("Key", XamlNamespace)).Value, _child);
                return;
            }
            foreach (string name in new[] { "Children", "Setters", "Content", "Child" })
            {
                PropertyInfo property = _parent.GetType().GetProperty(name);
                if (property == null)
                {
                    continue;
                }
                Put(_parent, property, _child);
                return;
            }
        }

        /// <summary>
        /// A settable property takes the value; a read-only one is a collection that it joins.
        /// </summary>
        private static void Put(object _target, PropertyInfo _property, object _value)
        {
            if (_value == null)
            {
                return;
            }
            if (_property.CanWrite)
            {
                _property.SetValue(_target, _value);
            }
            else
            {
                ((IList)_property.GetValue(_target)).Add(_value);
            }
        }

        /// <summary>
        /// A delegate field hooks the component's method of that name; a property takes the text
        /// converted to its type.
        /// </summary>
        private static void SetMember(object _target, string _name, string _value, object _component)
        {
            Type type = _target.GetType();
            FieldInfo field = type.GetField(_name);
            if (field != null && typeof(Delegate).IsAssignableFrom(field.FieldType))
            {
                MethodInfo method = _component.GetType().GetMethod(_value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                Delegate handler = Delegate.CreateDelegate(field.FieldType, _component, method);
                field.SetValue(_target, Delegate.Combine((Delegate)field.GetValue(_target), handler));
                return;
            }

            PropertyInfo property = type.GetProperty(_name);
            if (property == null || !property.CanWrite || _value.StartsWith("{"))
            {
                return;
            }
            Type propertyType = property.PropertyType;
            object converted;
            if (propertyType.IsEnum)
            {
                converted = Enum.Parse(propertyType, _value, true);
            }
            else if (propertyType == typeof(Uri))
            {
                converted = new Uri(_value, UriKind.RelativeOrAbsolute);
            }
            else if (propertyType == typeof(string) || propertyType == typeof(object))
            {
                converted = _value;
            }
            else if (propertyType.IsPrimitive)
            {
                converted = Convert.ChangeType(_value, propertyType, CultureInfo.InvariantCulture);
            }
            else
            {
                return;
            }
            property.SetValue(_target, converted);
        }
    }
}
