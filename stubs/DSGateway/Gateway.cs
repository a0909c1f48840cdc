/*
 * Stand-in for the repository's COM gateway library (DSGATEWAYLib). Requests are answered by
 * SampleRepository, which reads the local sample repository XML instead of talking to a server.
 * Only the members the exporter calls are here.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DSGATEWAYLib
{
    public interface IXMLDOMNode
    {
        string Text { get; }
        string nodeName { get; }
        object nodeTypedValue { get; }
        string xml { get; }
        IXMLDOMNode firstChild { get; }
        IXMLDOMNode nextSibling { get; }
    }

    public interface IXMLDOMNodeList : IEnumerable
    {
        int length { get; }
        int Length { get; }
        void Reset();
        IXMLDOMNode nextNode();
    }

    public interface IXMLDOMDocument
    {
        string xml { get; }
        IXMLDOMNodeList selectNodes(string xpath);
        IXMLDOMNodeList getElementsByTagName(string name);
    }

    public enum GatewayHandlerReturnCode { GwReturnCode_OK = 0 }

    /// <summary>An XML document answering XPath queries with the node types the callers iterate.</summary>
    public class XMLDOMDocument : IXMLDOMDocument
    {
        private readonly XmlDocument _document = new XmlDocument();

        public XMLDOMDocument(string xml)
        {
            _document.LoadXml(xml);
        }

        public string xml => _document.OuterXml;

        public IXMLDOMNodeList selectNodes(string xpath) => List(_document.SelectNodes(xpath));

        public IXMLDOMNodeList getElementsByTagName(string name) => List(_document.GetElementsByTagName(name));

        private static IXMLDOMNodeList List(XmlNodeList nodes) =>
            new NodeList(nodes.Cast<XmlNode>().Select(n => (IXMLDOMNode)new Node(n)).ToList());

        private class Node : IXMLDOMNode
        {
            private readonly XmlNode _node;
            public Node(XmlNode node) { _node = node; }
            public string Text => _node.InnerText;
            public string nodeName => _node.Name;
            /// <summary>
            /// nodeTypedValue is always the inner text in this stub, whereas MSXML converts it to
            /// the node's declared data type, such as a byte array for bin.base64.
            /// </summary>
            public object nodeTypedValue => _node.InnerText;
            public string xml => _node.OuterXml;
            public IXMLDOMNode firstChild => _node.FirstChild == null ? null : new Node(_node.FirstChild);
            public IXMLDOMNode nextSibling => _node.NextSibling == null ? null : new Node(_node.NextSibling);
        }

        private class NodeList : IXMLDOMNodeList
        {
            private readonly List<IXMLDOMNode> _nodes;
            private int _position;
            public NodeList(List<IXMLDOMNode> nodes) { _nodes = nodes; }
            public int length => _nodes.Count;
            public int Length => _nodes.Count;
            public void Reset() { _position = 0; }
            public IXMLDOMNode nextNode() => _position < _nodes.Count ? _nodes[_position++] : null;
            public IEnumerator GetEnumerator() => _nodes.GetEnumerator();
        }
    }

    public class ContentData
    {
        private string _declaration = string.Empty;

        public string Text { get; set; }

        /// <summary>Adds a body part; a property list becomes the names a PROPFIND asks for.</summary>
        public void Add(ref object part)
        {
            Text += part is PropertyIDs ids ? "<propfind><prop>" + string.Concat(ids.Names.Select(n => "<" + n + "/>")) + "</prop></propfind>" : part as string;
        }

        public void DeclareXML(ref object version, ref object encoding)
        {
            _declaration = string.Format("<?xml version=\"{0}\" encoding=\"{1}\"?>", version, encoding);
        }

        /// <summary>The text parsed as XML, or null when it is not XML.</summary>
        public IXMLDOMDocument XMLDOM
        {
            get
            {
                try { return string.IsNullOrEmpty(Text) ? null : new XMLDOMDocument(Text); }
                catch (XmlException) { return null; }
            }
        }
    }

    public class GatewaySettings
    {
        public int Silent { get; set; }
        public int NoErrorDialog { get; set; }
        public int AddDSCGI { get; set; }
        public PropertyIDs QueriedProperties { get; } = new PropertyIDs();
    }

    /// <summary>The property names a request asks for, loaded from a comma separated list.</summary>
    public class PropertyIDs
    {
        public List<string> Names { get; } = new List<string>();

        public void Load(ref object names, ref object unused)
        {
            Names.Clear();
            Names.AddRange(((string)names).Split(',').Select(n => n.Trim()).Where(n => n.Length > 0));
        }
    }

    public interface IDSAccessData
    {
        string DocuShareAddress { get; set; }
        string AuthToken { get; set; }
    }

    public class DSAccessData : IDSAccessData
    {
        public string DocuShareAddress { get; set; }
        public string AuthToken { get; set; }
    }

    public class ClientRequest
    {
        public string Method { get; set; }
        public string RequestURI { get; set; }
        public ContentData ContentData { get; } = new ContentData();
        public Dictionary<string, object> Headers { get; } = new Dictionary<string, object>();
        public void set_Header(string name, object value) { Headers[name] = value; }
    }

    public class ClientRequestClass : ClientRequest
    {
    }

    public interface ServerResponse
    {
        ContentData ContentData { get; }
    }

    public class ServerResponseClass : ServerResponse
    {
        public ContentData ContentData { get; } = new ContentData();
    }

    public interface IGatewayHandler
    {
        GatewaySettings GatewaySettings { get; }
        DSAccessData DSAccessData { get; }
        ServerResponse ServerResponse { get; }
        int Submit(ClientRequest request);
        int GetStatus();
        void Cancel();
        void AwaitCompletion();
    }

    public interface GatewayHandler : IGatewayHandler
    {
    }

    public class GatewayHandlerClass : GatewayHandler
    {
        private int _status;

        /// <summary>Set by the server that opened the gateway; a gateway made on its own finds it by address.</summary>
        internal SampleRepository Repository { get; set; }

        public GatewaySettings GatewaySettings { get; } = new GatewaySettings();
        public DSAccessData DSAccessData { get; } = new DSAccessData();
        public ServerResponse ServerResponse { get; private set; }

        /// <summary>Answers the request from the sample repository at DocuShareAddress; returns 0 or a negative status.</summary>
        public int Submit(ClientRequest request)
        {
            var response = new ServerResponseClass();
            var repository = Repository ?? SampleRepository.At(DSAccessData.DocuShareAddress);
            if (repository == null)
                return _status = SampleRepository.StatusServerNotFound;
            _status = repository.Answer(request.Method, request.RequestURI, request.ContentData.Text, response.ContentData, DSAccessData.AuthToken);
            ServerResponse = response;
            return _status;
        }

        public int GetStatus() => _status;

        public void Cancel() { }

        public void AwaitCompletion() { }
    }
}
