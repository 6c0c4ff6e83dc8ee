// Stand-in for the Windows Runtime's XML DOM (Windows.Data.Xml.Dom), not available off Windows:
// a thin layer over System.Xml.
using System;
using System.Collections;
using System.Collections.Generic;
using SystemXml = System.Xml;

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        string InnerText { get; set; }
        string GetXml();
    }

    public class XmlElement : IXmlNode
    {
        private readonly SystemXml.XmlNode m_node;

        internal XmlElement(SystemXml.XmlNode _node)
        {
            m_node = _node;
        }

        public string InnerText
        {
            get { return m_node.InnerText; }
            set { m_node.InnerText = value; }
        }

        public void SetAttribute(string _name, string _value)
        {
            ((SystemXml.XmlElement)m_node).SetAttribute(_name, _value);
        }

        public string GetXml()
        {
            return m_node.OuterXml;
        }
    }

    /// <summary>
    /// The indexer throws ArgumentOutOfRangeException past the end, as the projected list does.
    /// </summary>
    public sealed class XmlNodeList : IReadOnlyList<IXmlNode>
    {
        private readonly List<IXmlNode> m_nodes = new List<IXmlNode>();

        internal XmlNodeList(SystemXml.XmlNodeList _nodes)
        {
            foreach (SystemXml.XmlNode node in _nodes)
            {
                // Every node is wrapped as an XmlElement whatever its kind, whereas the Windows
                // Runtime gives text, attribute and other nodes their own types.
                m_nodes.Add(new XmlElement(node));
            }
        }

        public IXmlNode this[int _index]
        {
            get { return m_nodes[_index]; }
        }

        public int Count
        {
            get { return m_nodes.Count; }
        }

        public IEnumerator<IXmlNode> GetEnumerator()
        {
            return m_nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class XmlDocument : IXmlNode
    {
        private readonly SystemXml.XmlDocument m_document = new SystemXml.XmlDocument();

        public string InnerText
        {
            get { return m_document.InnerText; }
            set { m_document.InnerText = value; }
        }

        public void LoadXml(string _xml)
        {
            m_document.LoadXml(_xml);
        }

        public string GetXml()
        {
            return m_document.OuterXml;
        }

        public XmlNodeList GetElementsByTagName(string _tagName)
        {
            return new XmlNodeList(m_document.GetElementsByTagName(_tagName));
        }

        public IXmlNode SelectSingleNode(string _xpath)
        {
            SystemXml.XmlNode node = m_document.SelectSingleNode(_xpath);
            // Likewise, any matched node comes back as an XmlElement.
            return node == null ? null : new XmlElement(node);
        }
    }
}
