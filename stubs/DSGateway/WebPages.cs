/*
 * Stand-in for the repository server's web pages, served from the local sample repository at its
 * address once a user has logged on: a document's Comments page links the weblog that holds the
 * document's comments, and a weblog entry's page lists the comments made on it. A request without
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
