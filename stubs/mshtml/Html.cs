/*
 * Stand-in for the MSHTML document object model: the markup written into a document is parsed by
 * HtmlAgilityPack. As MSHTML does, a table's rows sit in a tbody and child node lists leave out
 * whitespace between elements. Only the members the exporter calls are here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLDOMNode
    {
        object childNodes { get; }
    }

    public interface IHTMLElement
    {
        string innerHTML { get; }
        string innerText { get; }
        object all { get; }
    }

    public interface IHTMLDOMChildrenCollection
    {
        int length { get; }
        object item(int index);
    }

    public interface IHTMLElementCollection : IEnumerable
    {
        object tags(string name);
    }

    public interface DispHTMLTable : IHTMLDOMNode, IHTMLElement
    {
    }

    public interface HTMLTable : DispHTMLTable
    {
    }

    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }
        void write(object[] markup);
        void close();
    }

    public class HTMLDocumentClass : IHTMLDocument2
    {
        private readonly System.Text.StringBuilder _markup = new System.Text.StringBuilder();
        private HtmlDocument _document;

        public void write(object[] markup)
        {
            foreach (var part in markup)
                _markup.Append(part);
        }

        public void close()
        {
            _document = new HtmlDocument();
            _document.LoadHtml(_markup.ToString());
        }

        public IHTMLElement body => new Node(_document.DocumentNode.SelectSingleNode("//body") ?? _document.DocumentNode);
    }

    internal class Node : HTMLTable
    {
        private readonly HtmlNode _node;
        private readonly List<HtmlNode> _children;

        internal Node(HtmlNode node, List<HtmlNode> children = null)
        {
            _node = node;
            _children = children;
        }

        public string innerHTML => _children == null ? _node.InnerHtml : string.Concat(_children.Select(c => c.OuterHtml));
        /// <summary>
        /// The text is HtmlAgilityPack's InnerText, entity-decoded here. Unlike MSHTML, which turns
        /// br and block boundaries into line breaks, tags add no line breaks to it.
        /// </summary>
        public string innerText => WebUtility.HtmlDecode(_children == null ? _node.InnerText : string.Concat(_children.Select(c => c.InnerText)));
        public object all => new Collection(_node.Descendants().Where(d => d.NodeType == HtmlNodeType.Element).ToList());

        public object childNodes
        {
            get
            {
                var nodes = (_children ?? _node.ChildNodes.ToList())
                    .Where(c => c.NodeType == HtmlNodeType.Element || (c.NodeType == HtmlNodeType.Text && c.InnerText.Trim().Length > 0)).ToList();
                // A table without a tbody gets one built from its direct tr rows only, so any
                // caption, thead or tfoot drops out of the list. MSHTML keeps those beside the
                // tbody it inserts.
                if (_children == null && _node.Name == "table" && !nodes.Any(c => c.Name == "tbody"))
                    return new Children(new List<Node> { new Node(_node, nodes.Where(c => c.Name == "tr").ToList()) });
                return new Children(nodes.Select(c => new Node(c)).ToList());
            }
        }
    }

    internal class Children : IHTMLDOMChildrenCollection
    {
        private readonly List<Node> _nodes;
        internal Children(List<Node> nodes) { _nodes = nodes; }
        public int length => _nodes.Count;
        public object item(int index) => _nodes[index];
    }

    internal class Collection : IHTMLElementCollection
    {
        private readonly List<HtmlNode> _nodes;
        internal Collection(List<HtmlNode> nodes) { _nodes = nodes; }
        public object tags(string name) => new Collection(_nodes.Where(n => n.Name == name.ToLowerInvariant()).ToList());
        public IEnumerator GetEnumerator() => _nodes.Select(n => new Node(n)).GetEnumerator();
    }
}
