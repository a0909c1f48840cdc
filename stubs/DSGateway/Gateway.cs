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
    }

    public interface IXMLDOMNodeList : IEnumerable
    {
        int length { get; }
    }

    /// <summary>An XML document answering XPath queries with the node types the callers iterate.</summary>
    public class XMLDOMDocument
    {
        private readonly XmlDocument _document = new XmlDocument();

        public XMLDOMDocument(string xml)
        {
            _document.LoadXml(xml);
        }

        public string xml => _document.OuterXml;

        public IXMLDOMNodeList selectNodes(string xpath) =>
            new NodeList(_document.SelectNodes(xpath).Cast<XmlNode>().Select(n => (IXMLDOMNode)new Node(n)).ToList());

        private class Node : IXMLDOMNode
        {
            private readonly XmlNode _node;
            public Node(XmlNode node) { _node = node; }
            public string Text => _node.InnerText;
        }

        private class NodeList : IXMLDOMNodeList
        {
            private readonly List<IXMLDOMNode> _nodes;
            public NodeList(List<IXMLDOMNode> nodes) { _nodes = nodes; }
            public int length => _nodes.Count;
            public IEnumerator GetEnumerator() => _nodes.GetEnumerator();
        }
    }

    public class ContentData
    {
        private string _declaration = string.Empty;

        public string Text { get; set; }

        public void DeclareXML(ref object version, ref object encoding)
        {
            _declaration = string.Format("<?xml version=\"{0}\" encoding=\"{1}\"?>", version, encoding);
        }

        /// <summary>The text parsed as XML, or null when it is not XML.</summary>
        public XMLDOMDocument XMLDOM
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
        public string QueriedProperties { get; set; }
    }

    public class DSAccessData
    {
        public string DocuShareAddress { get; set; }
        public string AuthToken { get; set; }
    }

    public interface ClientRequest
    {
        string Method { get; set; }
        string RequestURI { get; set; }
        ContentData ContentData { get; }
    }

    public class ClientRequestClass : ClientRequest
    {
        public string Method { get; set; }
        public string RequestURI { get; set; }
        public ContentData ContentData { get; } = new ContentData();
    }

    public interface ServerResponse
    {
        ContentData ContentData { get; }
    }

    public class ServerResponseClass : ServerResponse
    {
        public ContentData ContentData { get; } = new ContentData();
    }

    public interface GatewayHandler
    {
        GatewaySettings GatewaySettings { get; }
        DSAccessData DSAccessData { get; }
        ServerResponse ServerResponse { get; }
        int Submit(ClientRequest request);
        int GetStatus();
        void Cancel();
    }

    public class GatewayHandlerClass : GatewayHandler
    {
        private int _status;

        public GatewaySettings GatewaySettings { get; } = new GatewaySettings();
        public DSAccessData DSAccessData { get; } = new DSAccessData();
        public ServerResponse ServerResponse { get; private set; }

        /// <summary>Answers the request from the sample repository at DocuShareAddress; returns 0 or a negative status.</summary>
        public int Submit(ClientRequest request)
        {
            var response = new ServerResponseClass();
            var repository = SampleRepository.Find(DSAccessData.DocuShareAddress);
            if (repository == null)
                return _status = SampleRepository.StatusServerNotFound;
            _status = repository.Answer(request.Method, request.RequestURI, request.ContentData.Text, response.ContentData);
            ServerResponse = response;
            return _status;
        }

        public int GetStatus() => _status;

        public void Cancel() { }
    }
}
