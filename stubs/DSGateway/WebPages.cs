/*
 * Stand-in for the repository server's web pages, served from the local sample repository at its
 * address once a user has logged on: a document's Comments page links the weblog that holds the
 * document's comments, a weblog entry's page lists the comments made on it and its Services page
 * gives its properties, and a document's Routing page links a status report for each of its
 * routings. A request without
 * the session cookie of a logged-on user is refused.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DSGATEWAYLib
{
    public static class WebPages
    {
        private static HttpListener _listener;

        /// <summary>Starts serving the repository's pages at its address, once per process.</summary>
        public static void Serve(SampleRepository repository)
        {
            lock (typeof(WebPages))
            {
                if (_listener != null)
                    return;
                _listener = new HttpListener();
                _listener.Prefixes.Add(repository.Address);
                try { _listener.Start(); }
                catch (HttpListenerException) { return; } // the address is taken: no pages, as with a server whose pages are down
            }
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    var context = _listener.GetContext();
                    try { Answer(repository, context); }
                    catch (Exception) { context.Response.StatusCode = 500; }
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        private static void Answer(SampleRepository repository, HttpListenerContext context)
        {
            var session = context.Request.Cookies["DSSESSION"];
            if (session == null || repository.Find(session.Value) == null)
            {
                context.Response.StatusCode = 401;
                return;
            }
            var path = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string page = null;
            // .../dsweb/ServicesLib/Document-N/Comments links the document and the weblog of its comments.
            if (path.Length >= 4 && path[path.Length - 3] == "ServicesLib" && path[path.Length - 1] == "Comments")
            {
                var document = repository.Find(path[path.Length - 2]);
                var weblog = (string)document?.Attribute("comments");
                if (document != null)
                    page = string.Format("<html><body><a href=\"{0}dsweb/View/{1}\">{1}</a>{2}</body></html>", new Uri(repository.Address).AbsolutePath,
                        (string)document.Attribute("handle"), weblog == null ? "" : string.Format("<a href=\"{0}dsweb/Atom/{1}\">Comments</a>", new Uri(repository.Address).AbsolutePath, weblog));
            }
            // .../dsweb/view/WeblogEntry-N lists the comments on the entry.
            else if (path.Length >= 2 && path[path.Length - 2] == "view" && path[path.Length - 1].StartsWith("WeblogEntry-"))
            {
                var entry = repository.Find(path[path.Length - 1]);
                if (entry != null)
                    page = "<html><body>" + string.Concat(entry.Elements("wikipage").Select(c => string.Format(
                        "<a class=\"weblog-entry-comment-title\" href=\"{0}dsweb/View/{1}\">{2}</a>",
                        new Uri(repository.Address).AbsolutePath, (string)c.Attribute("handle"), (string)c.Attribute("title")))) + "</body></html>";
            }
            // .../dsweb/Services/WeblogEntry-N gives the entry's properties (layout of version 6.5 on).
            else if (path.Length >= 2 && path[path.Length - 2] == "Services" && path[path.Length - 1].StartsWith("WeblogEntry-"))
            {
                var entry = repository.Find(path[path.Length - 1]);
                var owner = entry == null ? null : repository.Find((string)entry.Attribute("owner") ?? "");
                if (entry != null)
                    page = new XElement("html", new XElement("body",
                        new XElement("data", new XAttribute("handle", (string)entry.Attribute("handle")), new XElement("ownerfullname", (string)owner?.Attribute("title"))),
                        new XElement("object", new XAttribute("handle", (string)entry.Attribute("handle")),
                            new[] { ("title", "title"), ("summary", "summary"), ("description_untagged", "description"), ("create_date", "created"), ("modified_date", "modified") }
                                .Select(field => new XElement(field.Item1, (string)entry.Attribute(field.Item2)))))).ToString();
            }
            // .../dsweb/ServicesLib/Document-N/Routing links a report page for each routing of the document.
            else if (path.Length >= 4 && path[path.Length - 3] == "ServicesLib" && path[path.Length - 1] == "Routing")
            {
                var document = repository.Find(path[path.Length - 2]);
                if (document != null)
                    page = "<html><body><table>" + string.Concat(document.Elements("routing").Select(r => string.Format(
                        "<tr><td class='name'><a href=\"javascript:openTaskWindow('/docushare/','report_base.jsp?reportType=routing&amp;handle={0}&amp;routing={1}');\" class='taskWindowReport'>{1}</a></td></tr>\n",
                        (string)document.Attribute("handle"), (string)r.Attribute("title")))) + "</table></body></html>";
            }
            // .../dsweb/routing/report_base.jsp?handle=Document-N&routing=T gives the routing's status table:
            // the recipient, status and date headers, the step, then a row a recipient.
            else if (path.Length >= 2 && path[path.Length - 2] == "routing" && path[path.Length - 1] == "report_base.jsp")
            {
                var routing = repository.Find(context.Request.QueryString["handle"] ?? "")?.Elements("routing")
                    .FirstOrDefault(r => (string)r.Attribute("title") == context.Request.QueryString["routing"]);
                if (routing != null)
                    page = "<html><body><h2>Status</h2><table class=\"colltable\"><tr><th class=\"name\">Recipient</th><th class=\"name\">Status</th><th class=\"name\">Date</th></tr>"
                        + string.Format("<tr><td class=\"name\">{0}</td></tr>", (string)routing.Attribute("title"))
                        + string.Concat(routing.Elements("recipient").Select(r => string.Format("<tr><td class=\"name\">{0}</td><td class=\"name\">{1}</td><td class=\"name\">{2}</td></tr>",
                            (string)repository.Find((string)r.Attribute("user"))?.Attribute("title"), (string)r.Attribute("status"), (string)r.Attribute("date"))))
                        + "</table></body></html>";
            }
            if (page == null)
            {
                context.Response.StatusCode = 404;
                return;
            }
            var body = Encoding.UTF8.GetBytes(page);
            context.Response.ContentType = "text/html";
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
