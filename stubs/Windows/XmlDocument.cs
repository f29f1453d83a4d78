// Stand-in for the WinRT XML DOM (Windows.Data.Xml.Dom) as 009 UpdatesAvailable uses it, over
// System.Xml: a document, its nodes, attributes, text nodes, node lists and attribute maps.
using System.Collections;
using System.Collections.Generic;

namespace Windows.Data.Xml.Dom
{
    /// <summary>
    /// A node of an XmlDocument.
    /// </summary>
    public interface IXmlNode
    {
        object NodeValue { get; set; }

        XmlNamedNodeMap Attributes { get; }

        IXmlNode AppendChild(IXmlNode newChild);
    }

    /// <summary>
    /// The base of the node wrappers: every node stands for one System.Xml node.
    /// </summary>
    public abstract class XmlNodeBase : IXmlNode
    {
        internal XmlNodeBase(System.Xml.XmlNode node)
        {
            Node = node;
        }

        internal System.Xml.XmlNode Node { get; }

        public object NodeValue
        {
            get { return Node.Value; }
            set { Node.Value = value?.ToString(); }
        }

        public XmlNamedNodeMap Attributes => Node.Attributes == null ? null : new XmlNamedNodeMap(Node.Attributes);

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            return Wrap(Node.AppendChild(((XmlNodeBase)newChild).Node));
        }

        internal static IXmlNode Wrap(System.Xml.XmlNode node)
        {
            switch (node)
            {
                case null:
                    return null;
                case System.Xml.XmlAttribute attribute:
                    return new XmlAttribute(attribute);
                case System.Xml.XmlText text:
                    return new XmlText(text);
                // Any other node, such as a comment, a CDATA section or the document itself, is
                // wrapped as an XmlElement, whereas WinRT gives each kind its own node type.
                default:
                    return new XmlElement(node);
            }
        }
    }

    public sealed class XmlElement : XmlNodeBase
    {
        internal XmlElement(System.Xml.XmlNode node)
            : base(node)
        {
        }
    }

    public sealed class XmlAttribute : XmlNodeBase
    {
        internal XmlAttribute(System.Xml.XmlAttribute node)
            : base(node)
        {
        }
    }

    public sealed class XmlText : XmlNodeBase
    {
        internal XmlText(System.Xml.XmlText node)
            : base(node)
        {
        }
    }

    /// <summary>
    /// The attributes of an element.
    /// </summary>
    public sealed class XmlNamedNodeMap
    {
        readonly System.Xml.XmlAttributeCollection attributes;

        internal XmlNamedNodeMap(System.Xml.XmlAttributeCollection attributes)
        {
            this.attributes = attributes;
        }

        public IXmlNode SetNamedItem(IXmlNode node)
        {
            return XmlNodeBase.Wrap(attributes.SetNamedItem(((XmlNodeBase)node).Node));
        }
    }

    /// <summary>
    /// The nodes a search found, in document order.
    /// </summary>
    public sealed class XmlNodeList : IReadOnlyList<IXmlNode>
    {
        readonly System.Xml.XmlNodeList nodes;

        internal XmlNodeList(System.Xml.XmlNodeList nodes)
        {
            this.nodes = nodes;
        }

        public int Count => nodes.Count;

        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public IXmlNode this[int index] => XmlNodeBase.Wrap(nodes[index]);

        public IXmlNode Item(uint index)
        {
            return this[(int)index];
        }

        public IEnumerator<IXmlNode> GetEnumerator()
        {
            foreach (System.Xml.XmlNode node in nodes)
            {
                yield return XmlNodeBase.Wrap(node);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// An XML document.
    /// </summary>
    public sealed class XmlDocument
    {
        internal System.Xml.XmlDocument Document { get; } = new System.Xml.XmlDocument();

        public XmlNodeList GetElementsByTagName(string tagName)
        {
            return new XmlNodeList(Document.GetElementsByTagName(tagName));
        }

        public XmlAttribute CreateAttribute(string name)
        {
            return new XmlAttribute(Document.CreateAttribute(name));
        }

        public XmlText CreateTextNode(string data)
        {
            return new XmlText(Document.CreateTextNode(data));
        }
    }
}
