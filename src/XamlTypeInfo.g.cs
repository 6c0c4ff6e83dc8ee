using System;
using Windows.UI.Xaml.Markup;

namespace WinMetroRunner.WinMetroRunner_XamlTypeInfo
{
    /// <summary>
    /// The XAML-generated type information of the app: its page.
    /// </summary>
    internal class XamlTypeInfoProvider
    {
        private readonly IXamlType m_mainPageType = new XamlUserType(typeof(WinMetroRunner.MainPage));

        public IXamlType GetXamlTypeByType(Type type)
        {
            return type == m_mainPageType.UnderlyingType ? m_mainPageType : null;
        }

        public IXamlType GetXamlTypeByName(string typeName)
        {
            return typeName == m_mainPageType.FullName ? m_mainPageType : null;
        }
    }

    internal class XamlUserType : IXamlType
    {
        public XamlUserType(Type underlyingType)
        {
            UnderlyingType = underlyingType;
        }

        public string FullName
        {
            get { return UnderlyingType.FullName; }
        }

        public Type UnderlyingType { get; private set; }

        public object ActivateInstance()
        {
            return Activator.CreateInstance(UnderlyingType);
        }
    }
}
