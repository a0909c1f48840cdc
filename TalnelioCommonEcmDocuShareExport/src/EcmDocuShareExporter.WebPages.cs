/*
 * Scrapes the DocuShare web interface over HTTP to collect export data: weblog handles from a
 * document's Comments page, comment handles from a weblog entry's view page, a weblog entry's
 * properties from its Services page, and event properties from a viewprops page. Every request is
 * an authenticated GET. The configured user name and password become network credentials, and the
 * gateway's AuthToken is split on ';' into cookies placed in a fresh CookieContainer. URLs are
 * built from the normalized, cached DocuShareAddress, except event pages, which use the raw
 * gateway address. CreateDataItemFromWebLogEntryNum combines a scraped page with a COM ItemObj for
 * the same handle to produce a DataItem. Errors are logged and, unless they are WebExceptions
 * while _hideDocumentCommentsWebExceptions is set, added to the execution report; the scraping
 * methods then return false, -1, null or defaults, while RequestHtmlPage lets exceptions reach
 * them.
 */
namespace Talnelio.Common.EcmDocuShareExporter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Text;
    using System.Web;
    using DSGATEWAYLib;
    using DSITEMENUMLib;
    using HtmlAgilityPack;
    using Talnelio.Common.EcmExporter;
    using Talnelio.Common.EcmExporter.Interfaces;
    using Talnelio.Common.ExecutionReport;
    using System.Net;

    public partial class EcmDocuShareExporter : PauseAndResume, IEcmXmlStoreExporter, IFolderByIdResolver, Talnelio.Common.EcmExporter.Interfaces.ISecurityExporter
    {
        /// <summary>
        /// Probes a document's Comments page under the given service library. It returns true only
        /// when the page loads with an OK status and its body mentions a dsweb path. It returns
        /// false for any other status, for a body without such a path, and on any exception. Unlike
        /// FindWeblogHandleNumForDocument, it takes the service library as a parameter instead of
        /// reading _serviceLibrary.
        /// </summary>
        private bool CheckIfUrlexists(int documentHandleNum, String serviceLibrary)
        {
            try
            {
                // Trailing slashes are trimmed from the address so exactly one '/' separates the
                // parts; for service library L and handle 42 the result is
                // '<address>/L/Document-42/Comments'.
                string url = string.Format("{0}/{1}/Document-{2}/Comments", DocuShareAddress.TrimEnd(new Char[] { '/' }), serviceLibrary, documentHandleNum);
                
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Trying to retrieve Weblog Handle Number of Document-{0} from URL '{1}", documentHandleNum, url);

                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
                webrequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)";
                webrequest.Method = "GET";
                webrequest.KeepAlive = true;
                // HttpWebRequest.Timeout is in milliseconds; exceeding it raises a WebException,
                // which lands in the catch below and is subject to the hide-or-report rule there.
                webrequest.Timeout = _docushareTimeOutValue;
                webrequest.Credentials =new NetworkCredential(_customOptions.UserName, _customOptions.Password);
                // A fresh CookieContainer per request means no cookies carry over between calls;
                // the session comes only from the AuthToken segments added in the loop below.
                webrequest.CookieContainer =  new CookieContainer();

                // The gateway's AuthToken is treated as a ';'-separated cookie string; each
                // non-empty segment is handed to SetCookies with the raw gateway address as the
                // cookie URI.
                foreach (string cookieKey in this.Gateway.DSAccessData.AuthToken.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // The per-segment try lets a segment that SetCookies rejects be logged and
                    // skipped while the remaining segments are still added; the other request
                    // builders in this class have no such guard, so there one bad segment aborts
                    // the whole request.
                    try
                    {
                        if (cookieKey.Contains("expires="))
                        {
                            DateTime date = DateTime.Parse(cookieKey.Substring(cookieKey.IndexOf('=') + 1));
                            string tm = date.ToString("dd/MM/yyyy");
                            webrequest.CookieContainer.SetCookies(new Uri(Gateway.DSAccessData.DocuShareAddress), tm);

                        }
                        else
                        {
                            webrequest.CookieContainer.SetCookies(new Uri(Gateway.DSAccessData.DocuShareAddress), cookieKey);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Error, "DocuShare Exporter", ex);
                    }
                }

                // GetResponse throws a WebException for error status codes such as 404 or 500, so
                // those reach the catch rather than the StatusCode check below, which only sees
                // statuses that did not throw.
                using (HttpWebResponse webResponse = (HttpWebResponse)webrequest.GetResponse())
                {
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        if (webResponse.StatusCode != HttpStatusCode.OK)
                        {
                            return false;
                            
                        }
                        else
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                string result = reader.ReadToEnd();
                                // A body containing '/dsweb' anywhere, with or without the
                                // '/docushare' prefix, counts as an existing Comments page.
                                if (result.Contains("/docushare/dsweb")) //version 4
                                {
                                    return true;
                                }
                                else if (result.Contains("/dsweb"))//version 5
                                {
                                    return true;
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "CheckIfUrlexists(): Failed finding Weblog Handle Number of Document-{0}", documentHandleNum, ex);

                // Non-web exceptions are always added to the execution report; WebExceptions are
                // added only when _hideDocumentCommentsWebExceptions is false, and every exception
                // is logged either way.
                if (!(ex is WebException) || !_hideDocumentCommentsWebExceptions)
                {
                    this._executionReport.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Error, "Failed finding Weblog Handle Number of Document-{0}. See logs for details.",documentHandleNum);
                }
            }
            // Reached after a caught exception, or when an OK page contains no dsweb path.
            return false;
        }

        /// <summary>
        /// Reads a document's Comments page in _serviceLibrary and extracts the handle number of
        /// the weblog it links to, taken from the first Atom weblog link in the page. It returns -1
        /// when the status is not OK, the link is absent, the text after it doesn't parse as an
        /// int, or any exception occurs.
        /// </summary>
        private int FindWeblogHandleNumForDocument(int documentHandleNum)
        {
            try
            {
                string url = string.Format("{0}/{1}/Document-{2}/Comments", DocuShareAddress.TrimEnd(new Char[] { '/' }), _serviceLibrary, documentHandleNum);
                Log.WriteLine(LogLevel.Error, "DocuShare Exporter", "Trying to retrieve Weblog Handle Number of Document-{0} from URL '{1}", documentHandleNum, url);

                HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
                webrequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)";
                webrequest.Method = "GET";

                webrequest.KeepAlive = true;
                webrequest.Timeout = _docushareTimeOutValue;
                webrequest.Credentials = new NetworkCredential(_customOptions.UserName, _customOptions.Password);
                webrequest.CookieContainer = new CookieContainer();

                // Unlike CheckIfUrlexists, there is no per-segment try here. A segment that
                // SetCookies rejects throws out of the loop, and the method ends in the catch with
                // -1.
                foreach (string cookieKey in this.Gateway.DSAccessData.AuthToken.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    webrequest.CookieContainer.SetCookies(new Uri(Gateway.DSAccessData.DocuShareAddress), cookieKey);
                }

                using (HttpWebResponse webResponse = (HttpWebResponse)webrequest.GetResponse())
                {
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        if (webResponse.StatusCode != HttpStatusCode.OK)
                        {
                            return -1;
                        }
                        else
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                string result = reader.ReadToEnd();
                                if (result.Contains("/docushare/dsweb/Atom/Weblog-"))//version 5,6
                                {
                                    // Only the first occurrence is used; any later weblog links in
                                    // the page are ignored.
                                    int startIdx = result.IndexOf("/docushare/dsweb/Atom/Weblog-");
                                    int length = "/docushare/dsweb/Atom/Weblog-".Length;
                                    string resultWithoutPath = result.Substring(startIdx + length);
                                    int handle;
                                    // Takes the characters up to the next double quote: for
                                    // 'Atom/Weblog-123"' the substring is '123' and the handle is
                                    // 123. If no quote follows, IndexOf returns -1 and Substring
                                    // throws, which the catch turns into -1 with a report entry.
                                    if (Int32.TryParse(resultWithoutPath.Substring(0, resultWithoutPath.IndexOf("\"")), out handle))
                                    {
                                        return handle;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error,"DocuShare Exporter", "Failed finding Weblog Handle Number of Document-{0}", documentHandleNum, ex);

                // Substring and parsing failures are not WebExceptions, so they are always
                // reported even when web errors are hidden.
                if (!(ex is WebException) || !_hideDocumentCommentsWebExceptions)
                {
                    this._executionReport.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Error, "Failed finding Weblog Handle Number of Document-{0}. See logs for details.", documentHandleNum);
                }
            }

            // -1 is the not-found value callers must check before using the handle.
            return -1; //if number not found

        }

        /// <summary>
        /// Fetches a weblog entry's view page and collects the number ending each
        /// WeblogEntryCommentTitleRegex match. It returns an array, possibly empty, on success, and
        /// null on any exception, so callers must handle both. Matches whose number doesn't parse
        /// are skipped silently.
        /// </summary>
        private System.Collections.Generic.IEnumerable<Int32> FindCommentHandleNumbersOfWebLogEntry(int handleNum)
        {
            try
            {
                // CreateUrlFromParam returns null when IsVersion3OrAbove is false.
                // WebRequest.Create then throws ArgumentNullException inside RequestHtmlPage, and
                // this method returns null through the catch.
                string url = CreateUrlFromParam(handleNum, "view");
                string htmlPage = RequestHtmlPage(url).ToString();
                System.Collections.Generic.List<int> handleNumbers = new List<int>();

                foreach (var commentTitle in WeblogEntryCommentTitleRegex.Matches(htmlPage))
                {
                    string commentTitleStr = commentTitle.ToString();
                    // Takes the text after the last '-', minus its final character. For the match
                    // 'Comment-45"' (length 11, last '-' at 7), the length is 11 - 7 - 2 = 2 and
                    // the substring from index 8 is '45'. A match ending right after its '-' gives
                    // a negative length and throws, which discards every handle gathered so far.
                    int lastIdx = commentTitleStr.Length - commentTitleStr.LastIndexOf('-') - 2; string str = commentTitleStr.Substring(commentTitleStr.LastIndexOf('-') + 1, lastIdx);
                    Int32 id;
                    if (Int32.TryParse(str, out id)) 
                    {
                        handleNumbers.Add(id);
                    }
                }
                return handleNumbers.ToArray();
            }
            catch (Exception ex)
            {
                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed finding comment's handle number of WeblogEntry-{0}", handleNum, ex);
                // Exceptions from the substring step or from a null URL are not WebExceptions and
                // so are always reported.
                if (!(ex is WebException) || !_hideDocumentCommentsWebExceptions)
                {
                    this._executionReport.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Error, "Failed finding comment's handle number of WeblogEntry {0}. See logs for details.", handleNum);
                }

            }

            // Only reached through the catch; success returns from inside the try.
            return null;
        }
        /// <summary>
        /// creates a uri representing the docushare 5,6 weblog view
        /// </summary>
        /// <param name="handleNum">handle number</param>
        /// <param name="urlParam">link parameter such as view, services, propsedit</param>
        /// <returns>a uri representing the docushare weblog view</returns>
        private string CreateUrlFromParam(int handleNum, string urlParam)
        {
            // Returns null below version 3. Both callers in this class pass the result straight to
            // RequestHtmlPage, so an older server surfaces as an exception there rather than as a
            // null check here.
            if (!IsVersion3OrAbove)
                return null;

            string prefix = "/" + urlParam + "/WeblogEntry-";

            // With DocuShareAddress '<address>/docushare/dsweb/', urlParam 'view' and handle 42,
            // the trailing '/' is trimmed and the result is
            // '<address>/docushare/dsweb/view/WeblogEntry-42'.
            return string.Format("{0}{1}{2}", this.DocuShareAddress.TrimEnd(new Char[] { '/' }), prefix, handleNum);
        }        

        #region Properties

        /// <summary>
        /// Gets the DocuShare address to retrieve linked documents
        /// </summary>
        /// <value>DocuShare server address.</value>
        public string DocuShareAddress
        {
            get
            {
                // The normalized address is computed once and cached in _strDocuShareAddress; only
                // a null or empty cached value triggers recomputation on the next read.
                if (string.IsNullOrEmpty(_strDocuShareAddress))
                {
                    // Lowercasing matters beyond display: GetItemURL tests
                    // url.Contains(DocuShareAddress), which is case-sensitive, and the URLs it
                    // receives are built from this same lowercase value.
                    _strDocuShareAddress = Gateway.DSAccessData.DocuShareAddress.ToLower();

                    // When no 'dsweb' appears, 'dsweb/' is appended as is, so
                    // '<address>/docushare/' becomes '<address>/docushare/dsweb/'. Every
                    // 'homepage' substring is then removed, wherever it occurs.
                    if (!_strDocuShareAddress.Contains("dsweb")) _strDocuShareAddress += "dsweb/";
                    _strDocuShareAddress = _strDocuShareAddress.Replace("homepage", string.Empty);
                }

                return _strDocuShareAddress;
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Builds a DataItem for WeblogEntry-handleNum in two stages. First it scrapes the entry's
        /// Services page for title, summary, body, owner, dates and last modifier, choosing a
        /// parser by the numeric server Version. Then it opens the entry through the COM Server to
        /// add lock, record, type and custom properties. Fields the page doesn't yield stay empty
        /// or, in the older-layout parser, null. item only supplies its Name for log messages and
        /// its Href and Name for PostTitle. Returns null if the request, item construction or a COM
        /// call throws.
        /// </summary>
        private Item CreateDataItemFromWebLogEntryNum(int handleNum, Folder parent, Item item)
        {
            try
            {
                // Set once a version-specific parser finds its container, so the fallback loop is
                // skipped. It stays false for versions below 6 or non-numeric versions, which is
                // the only case the fallback handles. A missing container for version 6 or later
                // leaves htmlNodeContent null, so the fallback doesn't run either.
                bool weblogEntryHandlerFoundInNode = false;
                string strUrl = CreateUrlFromParam(handleNum, "Services");

                string htmlPage = RequestHtmlPage(strUrl).ToString();
                string strTitle = string.Empty;
                string strSummary = string.Empty;
                string strBody = string.Empty;
                string strOwner = string.Empty;
                string strCreateDate = string.Empty;
                string strModifiedDate = string.Empty;
                string strLastModifyingUser = string.Empty;
                // RequestHtmlPage returns an empty buffer for a non-OK status that didn't throw;
                // the item is then built with empty fields rather than skipped.
                if (!string.IsNullOrEmpty(htmlPage))
                {
                    HtmlDocument htmlDoc = new HtmlDocument();
                    htmlDoc.LoadHtml(htmlPage);
                    decimal version;
                    HtmlNode htmlNodeContent = null;
                    // decimal.TryParse reads the Version with a dot as decimal point; a Version
                    // that doesn't parse falls to the older-layout selector in the outer else.
                    if (decimal.TryParse(this.Version, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out version))
                    {
                        
                        // Exact decimal comparison: '6' and '6.0' both equal 6, while '6.1' goes
                        // to the branch for later versions and '5.5' to the older layout.
                        if (version == (decimal)6)
                        {
                            // Here each property row sits inside this fieldset. A row is
                            // recognized by the PropHelp link path it contains, and its value is
                            // read from the span with class 'fieldvalue'.
                            htmlNodeContent = htmlDoc.DocumentNode.SelectSingleNode("//fieldset[@class ='group xmlServiceLibViewPropsWrapper-group']");
                            
                            if (htmlNodeContent != null)
                            {
                                foreach (HtmlNode htmlNodeChild in htmlNodeContent.ChildNodes)
                                {
                                    string htmlNodeChildInnerHtml = htmlNodeChild.InnerHtml;
                                    // Skips empty rows and rows whose inner HTML is exactly a CRLF
                                    // line break, which carry no property.
                                    if (!string.IsNullOrEmpty(htmlNodeChildInnerHtml) && !(htmlNodeChildInnerHtml == "\r\n"))
                                    {
                                        // HtmlNode.CreateNode builds a single node, so a row with
                                        // several children is wrapped in one div to keep them all
                                        // together, including the value span.
                                        if (htmlNodeChild.ChildNodes.Count > 1)
                                        {
                                            htmlNodeChildInnerHtml = "<div>" + htmlNodeChildInnerHtml + "</div>";
                                        }

                                        // Parsing the row's inner HTML as its own node gives it a
                                        // separate document, so the '//' searches below look only
                                        // within this row rather than across the whole page.
                                        HtmlNode htmlNodeProps = HtmlNode.CreateNode(htmlNodeChildInnerHtml);

                                        // The branches are tested in order and the first match
                                        // wins; a row holding more than one PropHelp path is read
                                        // only for the earliest one in this chain.
                                        if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/Object.title"))
                                        {
                                            // A row without the value span makes SelectSingleNode
                                            // return null, so InnerText throws; the catch logs it
                                            // and the field keeps its previous value. Every field
                                            // below is handled the same way.
                                            try
                                            {
                                                strTitle = htmlNodeProps.SelectSingleNode("//span[@class='fieldvalue']").InnerText;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Title '{0}'", item.Name, ex);
                                            }
                                        }
                                        else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/Object.summary"))
                                        {
                                            try
                                            {
                                                // Summary text is HTML-decoded first and then passed
                                                // through Utils.ClearHtmlTags; an empty decoded
                                                // value skips the tag clearing.
                                                strSummary = HttpUtility.HtmlDecode(htmlNodeProps.SelectSingleNode("//span[@class='fieldvalue']").InnerText);

                                                if (!string.IsNullOrEmpty(strSummary))
                                                {
                                                    strSummary = Utils.ClearHtmlTags(strSummary);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Summary '{0}'", item.Name, ex);
                                            }
                                        }
                                        else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/Object.description"))
                                        {
                                            try
                                            {
                                                strBody = HttpUtility.HtmlDecode(htmlNodeProps.SelectSingleNode("//span[@class='fieldvalue']").InnerText);

                                                if (!string.IsNullOrEmpty(strBody))
                                                {
                                                    strBody = Utils.ClearHtmlTags(strBody);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Body '{0}'", item.Name, ex);
                                            }
                                        }
                                        else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/owner"))
                                        {
                                            try
                                            {
                                                strOwner = htmlNodeProps.SelectSingleNode("//span[@class='fieldvalue']").InnerText;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Owner '{0}'", item.Name, ex);
                                            }
                                        }
                                        else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/Object.create_date"))
                                        {
                                            try
                                            {
                                                strCreateDate = htmlNodeProps.SelectSingleNode("//span[@class='fieldvalue']").InnerText;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for CreateDate '{0}'", item.Name, ex);
                                            }
                                        }
                                        else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/Object.modified_date"))
                                        {
                                            try
                                            {
                                                strModifiedDate = htmlNodeProps.SelectSingleNode("//span[@class='fieldvalue']").InnerText;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for ModifiedDate '{0}'", item.Name, ex);
                                            }
                                        }
                                        else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/link.source.modifiedBy"))
                                        {
                                            try
                                            {
                                                strLastModifyingUser = htmlNodeProps.SelectSingleNode("//span[@class='fieldvalue']").InnerText;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for ModifiedBy '{0}'", item.Name, ex);
                                            }
                                        }
                                       
                                    }
                                }
                                // Marked found even when no row matched a known property, so a
                                // version-6 page is never re-read by the fallback loop.
                                weblogEntryHandlerFoundInNode = true;
                            }
                        }
                        else if (version > (decimal)6)
                        {
                            // For versions above 6, the page is expected to hold an element named
                            // object whose handle attribute is 'WeblogEntry-<n>', for example
                            // 'WeblogEntry-42'; its child elements are matched by tag name below.
                            htmlNodeContent = htmlDoc.DocumentNode.SelectSingleNode(string.Format("//object[@handle='{0}']", "WeblogEntry-" + handleNum.ToString()));

                            if (htmlNodeContent != null)
                            {
                                try
                                {
                                    // The owner is taken from the first ownerfullname under any
                                    // data element that has an attribute, searched across the
                                    // whole page rather than only the entry's object. A failure is
                                    // logged and leaves the owner empty.
                                    strOwner = htmlDoc.DocumentNode.SelectSingleNode("//data[@*]/ownerfullname").InnerText;
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Owner '{0}'", item.Name, ex.Message);
                                }

                                foreach (HtmlNode htmlNodeChild in htmlNodeContent.ChildNodes)
                                {
                                    // Text nodes and div children are skipped; other children are
                                    // matched by element name, and unmatched names are ignored.
                                    if (!htmlNodeChild.Name.Equals("#text") && !htmlNodeChild.Name.Equals("div"))
                                    {

                                        if (htmlNodeChild.Name.Equals("title"))
                                        {
                                            try
                                            {
                                                strTitle = htmlNodeChild.InnerText;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Title '{0}'", item.Name, ex);
                                            }
                                        }
                                        else if (htmlNodeChild.Name.Equals("summary"))
                                        {
                                            try
                                            {
                                                strSummary = htmlNodeChild.InnerText;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Summary '{0}'", item.Name, ex);
                                            }
                                        }
                                        else if (htmlNodeChild.Name.Equals("description_untagged"))
                                        {
                                            try
                                            {
                                                strBody = htmlNodeChild.InnerText;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Body '{0}'", item.Name, ex);
                                            }
                                        }
                                        else if (htmlNodeChild.Name.Equals("create_date") )
                                        {
                                            try
                                            {
                                                DateTime creationDate;
                                                // The date is parsed with DateTime.TryParse under
                                                // the current culture and stored back as
                                                // DateTime.ToString() text. An unparsable value
                                                // leaves the field empty for ConvertToDateTime.
                                                if (DateTime.TryParse(htmlNodeChild.InnerText, out creationDate))
                                                {
                                                    strCreateDate = creationDate.ToString();
                                                }

                                                // The owner was read before this loop, so an empty
                                                // owner here means that lookup failed; it is logged
                                                // again for each create_date element.
                                                if (string.IsNullOrEmpty(strOwner)) Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Owner '{0}'", item.Name);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for CreateDate '{0}'", item.Name, ex);
                                            }
                                        }
                                        else if (htmlNodeChild.Name.Equals("modified_date"))
                                        {
                                            try
                                            {
                                                DateTime modifcationDate;
                                                if (DateTime.TryParse(htmlNodeChild.InnerText, out modifcationDate))
                                                {
                                                    strModifiedDate = modifcationDate.ToString();
                                                }
                                                // This layout has no modifier element, so the
                                                // last-modifying user is set to the owner's full
                                                // name. With no owner, it stays empty and is logged.
                                                if (!string.IsNullOrEmpty(strOwner)) strLastModifyingUser = strOwner;
                                                else Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for ModifiedBy '{0}'", item.Name);
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for ModifiedDate '{0}'", item.Name, ex);
                                            }
                                        }
                                    }
                                }
                                weblogEntryHandlerFoundInNode = true;
                            }
                        }
                        else
                        {
                            // Versions below 6 use the default-group div layout, which only the
                            // fallback loop below reads.
                            htmlNodeContent = htmlDoc.DocumentNode.SelectSingleNode("//div[@class ='group default-group xmlServiceLibViewPropsWrapper']");
                        }
                    }
                    else
                    {
                        htmlNodeContent = htmlDoc.DocumentNode.SelectSingleNode("//div[@class ='group default-group xmlServiceLibViewPropsWrapper']");
                    }

                    // Runs only for the div layout, because version 6 and later either set the
                    // found flag or left htmlNodeContent null.
                    if (!weblogEntryHandlerFoundInNode && htmlNodeContent!=null)
                    {
                        foreach (HtmlNode htmlNodeChild in htmlNodeContent.ChildNodes)
                        {
                            string htmlNodeChildInnerHtml = htmlNodeChild.InnerHtml;
                            if (!string.IsNullOrEmpty(htmlNodeChildInnerHtml) && !(htmlNodeChildInnerHtml == "\r\n"))
                            {

                                HtmlNode htmlNodeProps = HtmlNode.CreateNode(htmlNodeChildInnerHtml);
                                string htmlNodeChildInnerText = htmlNodeChild.InnerText;

                                if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/Object.title"))
                                {
                                    try
                                    {
                                        // The value is the text after the first colon of the row's
                                        // inner text, leading space included: 'Title: Minutes'
                                        // yields ' Minutes'. A row without a colon gives null
                                        // rather than an empty string.
                                        strTitle = !string.IsNullOrEmpty(htmlNodeChildInnerText) && htmlNodeChildInnerText.Contains(":") ? htmlNodeChildInnerText.Split(new char[] { ':' }, 2)[1] : null;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Title '{0}'", item.Name, ex);
                                    }
                                }
                                else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/Object.summary"))
                                {
                                    try
                                    {
                                        strSummary = !string.IsNullOrEmpty(htmlNodeChildInnerText) && htmlNodeChildInnerText.Contains(":") ? htmlNodeChildInnerText.Split(new char[] { ':' }, 2)[1] : null;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Summary '{0}'", item.Name, ex);
                                    }
                                }
                                else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/Object.description"))
                                {
                                    try
                                    {
                                        // Body, owner, dates and modifier also pass through
                                        // Utils.ClearHtmlTags here, while title and summary are
                                        // kept as split.
                                        strBody = !string.IsNullOrEmpty(htmlNodeChildInnerText) && htmlNodeChildInnerText.Contains(":") ? Utils.ClearHtmlTags(htmlNodeChildInnerText.Split(new char[] { ':' }, 2)[1]) : null;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Body '{0}'", item.Name, ex);
                                    }
                                }
                                else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/owner"))
                                {
                                    try
                                    {
                                        strOwner = !string.IsNullOrEmpty(htmlNodeChildInnerText) && htmlNodeChildInnerText.Contains(":") ? Utils.ClearHtmlTags(htmlNodeChildInnerText.Split(new char[] { ':' })[1]) : null;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for Owner '{0}'", item.Name, ex);
                                    }
                                }
                                else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/Object.create_date"))
                                {
                                    try
                                    {
                                        int startIdx = htmlNodeChildInnerText.IndexOf(':');
                                        int lastIdx = htmlNodeChildInnerText.LastIndexOf(' ');
                                        // Dates take the text after the first colon up to the last
                                        // space, dropping the final space-separated token. For
                                        // 'Label: A B', startIdx is 5, lastIdx is 8 and
                                        // Substring(6, 2) gives ' A'. If the last space comes
                                        // before the colon, the negative length throws and the
                                        // catch logs it.
                                        strCreateDate = !string.IsNullOrEmpty(htmlNodeChildInnerText) && startIdx > -1 && lastIdx > -1 ? Utils.ClearHtmlTags(htmlNodeChildInnerText.Substring(startIdx + (1), (lastIdx - startIdx - 1))) : null;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for CreateDate '{0}'", item.Name, ex);
                                    }
                                }
                                else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/Object.modified_date"))
                                {
                                    try
                                    {
                                        int startIdx = htmlNodeChildInnerText.IndexOf(':');
                                        int lastIdx = htmlNodeChildInnerText.LastIndexOf(' ');
                                        strModifiedDate = !string.IsNullOrEmpty(htmlNodeChildInnerText) && startIdx > -1 && lastIdx > -1 ? Utils.ClearHtmlTags(htmlNodeChildInnerText.Substring(startIdx + (1), (lastIdx - startIdx - 1))) : null;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for ModifiedDate '{0}'", item.Name, ex);
                                    }
                                }
                                else if (htmlNodeChildInnerHtml.Contains("/docushare/dsweb/PropHelp/link.source.modifiedBy"))
                                {
                                    try
                                    {
                                        strLastModifyingUser = !string.IsNullOrEmpty(htmlNodeChildInnerText) && htmlNodeChildInnerText.Contains(":") ? Utils.ClearHtmlTags(htmlNodeChildInnerText.Split(new char[] { ':' })[1]) : null;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for ModifiedBy '{0}'", item.Name, ex);
                                    }
                                }
                            }
                        }
                    }
                    weblogEntryHandlerFoundInNode = false;
                }


                // strHandle is passed twice to the DataItem constructor and is also stored as
                // HandleProperty.
                string strHandle = "WeblogEntry-" + handleNum.ToString();
                DataItem di;
                
                // strTitle goes to the constructor as scraped, while TitleProperty below receives
                // the tag-cleared form.
                di = new DataItem(
                    parent, strTitle, strHandle, DocuSharePropertySets.WeblogEntryPropertySet, strHandle, string.Empty
                );


                AddPropertyValue(di, DocuShareProperties.BodyProperty, strBody);
                AddPropertyValue(di, DocuShareProperties.OwnerProperty, strOwner);
                AddPropertyValue(di, DocuShareProperties.SummaryProperty, strSummary);
                // ConvertToDateTime receives whichever text format the chosen parser produced, or
                // an empty string or null when nothing was found.
                AddPropertyValue(di, DocuShareProperties.TimeCreatedProperty, ConvertToDateTime(strCreateDate));
                AddPropertyValue(di, DocuShareProperties.TimeModifiedProperty, ConvertToDateTime(strModifiedDate));
                AddPropertyValue(di, DocuShareProperties.TitleProperty, Utils.ClearHtmlTags(strTitle));
                // strUrl is still the Services page URL and can't be null here, because a null URL
                // already failed in RequestHtmlPage. GetItemURL replaces it with the item's own
                // URL when it can resolve one.
                strUrl = GetItemURL(strUrl);
                AddPropertyValue(di, DocuShareProperties.ItemUrlProperty, strUrl);
                AddPropertyValue(di, DocuShareProperties.HandleProperty, strHandle);
                AddPropertyValue(di, DocuShareProperties.ModifiedByProperty, strLastModifyingUser);
                // Joins the passed item's Href and Name with ';#'; for Href 'H' and Name 'N' the
                // value is 'H;#N'.
                AddPropertyValue(di, DocuShareProperties.PostTitle, item.Href + ";#" + item.Name);

                ItemObj itemGeneric = null;
                try
                {
                    // If we hit a webLog entry, we need to set the appropriate fields
                    itemGeneric = (ItemObj)Server.CreateObject("WeblogEntry-" + handleNum.ToString());
                    // Only a nonzero LockedByNum is stored, as 'User-<n>'; zero leaves
                    // LockedByProperty unset. If Server.CreateObject itself throws, the outer
                    // catch discards the whole item, including everything already scraped.
                    if (itemGeneric.LockedByNum != 0)
                    {
                        AddPropertyValue(di, DocuShareProperties.LockedByProperty, "User-" + itemGeneric.LockedByNum.ToString());
                    }
                    // IsDeclareReady and IsRecord each have their own try, so a failed read stores
                    // the string 'false' instead of aborting the item.
                    try
                    {
                        AddPropertyValue(di, DocuShareProperties.IsDeclareReadyProperty, itemGeneric.IsDeclareReady);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed to read IsDeclareReady property. Setting IsDeclaredReady property to 'false'", ex);
                        AddPropertyValue(di, DocuShareProperties.IsDeclareReadyProperty, "false");
                    }
                    try
                    {
                        AddPropertyValue(di, DocuShareProperties.IsRecordProperty, itemGeneric.IsRecord);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed to read IsRecordProperty property. Setting IsRecordProperty property to 'false'", ex);
                        AddPropertyValue(di, DocuShareProperties.IsRecordProperty, "false");
                    }
                    AddPropertyValue(di, DocuShareProperties.TypeNumProperty, itemGeneric.TypeNum);
                    AddPropertyValue(di, DocuShareProperties.BaseTypeNumProperty, itemGeneric.BaseTypeNum);
                    // The root type number and name are fixed constants here, while type and base
                    // type come from itemGeneric.
                    AddPropertyValue(di, DocuShareProperties.RootTypeNumProperty, 33);
                    // Type names go through AddTypePropertyValue so that they are registered as
                    // choices before being stored.
                    AddTypePropertyValue(di, DocuShareProperties.TypeProperty, itemGeneric.Type);
                    AddTypePropertyValue(di, DocuShareProperties.BaseTypeProperty, itemGeneric.BaseType);
                    AddTypePropertyValue(di, DocuShareProperties.RootTypeProperty, "Weblog Entry");
                    // AddCustomProperties receives the live COM object, so it must run here,
                    // before the finally hands that object to NAR.
                    AddCustomProperties(di, itemGeneric, "Weblog Entry");
                }
                finally
                {
                    // The finally passes the object to NAR even when a property read throws,
                    // before that exception reaches the outer catch.
                    NAR(itemGeneric);
                    itemGeneric = null;
                }

                return di;
            }
            catch (Exception e)
            {
                // Field-level parse failures were handled in their own tries; only request,
                // construction and COM failures end here with null.
                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error,"DocuShare Exporter", "Failed creating item from Handle '{0}'", handleNum, e);
                if (!(e is WebException) || !_hideDocumentCommentsWebExceptions)
                {
                    this._executionReport.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Error, "Failed creating item from Handle {0}. See logs for details.", handleNum);
                }
                return null;
            }
        }

        /// <summary>
        /// Replace server prefix with the docushare index for the system.
        /// </summary>
        /// <param name="url">URL to be resolved</param>
        /// <returns>Updated URL</returns>
        private string GetItemURL(string url)
        {
            // The case-sensitive test compares against the lowercase DocuShareAddress. A URL that
            // doesn't contain it, or that GetItemAndPropFromURL can't resolve, is returned
            // unchanged.
            if (url.Contains(this.DocuShareAddress))
            {
                IItemObj itemRef = GetItemAndPropFromURL(url);
                if (itemRef != null)
                {
                    // For base type numbers 3 and 12, the item's Name is appended to its URL with
                    // a '/'; any other base type uses the URL alone.
                    if (itemRef.BaseTypeNum == (int)DocushareApiTypes.File || itemRef.BaseTypeNum == 12)
                    {
                        url = itemRef.URL + "/" + itemRef.Name;
                    }
                    else
                    {
                        url = itemRef.URL;
                    }
                }
            }
            return url;
        }

        private void AddTypePropertyValue(Item item, Property typeProperty, string type)
        {
            // For Choice properties, an unseen type name is first added to Choices, with Contains
            // keeping out duplicates, so the stored value is among the choices. Other property
            // types are stored directly.
            if (typeProperty.PropertyType == PropertyType.Choice && !typeProperty.Choices.Contains(type))
            {
                typeProperty.Choices.Add(type);
            }
            AddPropertyValue(item, typeProperty, type);
        }
        /// <summary>
        /// Performs the authenticated GET shared by the scraping methods and returns the body as
        /// text. A non-OK status that didn't throw yields an empty builder. There is no catch, so
        /// request, cookie and read errors, WebExceptions included, reach the caller, which makes
        /// the hide-or-report decision.
        /// </summary>
        private StringBuilder RequestHtmlPage(string requestUriAddress)
        {
            StringBuilder strBuf = new StringBuilder();

            byte[] buf = new byte[1024];
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buf.Length)];
            Decoder decoder = Encoding.UTF8.GetDecoder();

            HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(requestUriAddress);
            webrequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322)";
            webrequest.Method = "GET";

            webrequest.KeepAlive = true;
            webrequest.Timeout = this._docushareTimeOutValue;
            webrequest.Credentials = new NetworkCredential(_customOptions.UserName, _customOptions.Password);
            webrequest.CookieContainer = new CookieContainer();

            foreach (string authTokenPart in this.Gateway.DSAccessData.AuthToken.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                webrequest.CookieContainer.SetCookies(new Uri(Gateway.DSAccessData.DocuShareAddress), authTokenPart);
            }

            using (HttpWebResponse webResponse = (HttpWebResponse)webrequest.GetResponse())
            {
                using (Stream stream = webResponse.GetResponseStream())
                {
                    if (webResponse.StatusCode == HttpStatusCode.OK)
                    {

                        int numBytes;
                        do
                        {
                            // Stream.Read may return fewer bytes than the buffer holds; the loop
                            // ends only when it returns 0 at the end of the stream.
                            numBytes = stream.Read(buf, 0, buf.Length);
                            if (numBytes != 0)
                            {
                                // The page is read as UTF-8; the decoder keeps a character that a
                                // chunk boundary splits until its remaining bytes arrive.
                                int numChars = decoder.GetChars(buf, 0, numBytes, chars, 0);
                                strBuf.Append(chars, 0, numChars);
                            }
                        }
                        while (numBytes > 0);
                    }
                }
            }
            return strBuf;
        }
        /// <summary>
        /// Extracts the event's title, description and repeat type
        /// </summary>
        /// <param name="eventHandle">Handle of the event</param>
        /// <param name="eventProperties">Receives the title, description and repeat type</param>
        private void GetMissingEventProperties(string eventHandle, ref MissingEventProperties eventProperties)
        {
            // Each field starts as "0". If the request or parsing throws, the caller receives "0"
            // for every field ParseHtmlDocToGetEventProps had not yet set.
            eventProperties.Title = "0";
            eventProperties.Description = "0";
            eventProperties.RepeatType = "0";
            try
            {
                // Uses the raw gateway address, not DocuShareAddress, and concatenates directly,
                // so that address must end with '/'. For handle H, the page is
                // '<address>viewprops/H'.
                string pageUrl = Gateway.DSAccessData.DocuShareAddress + "viewprops" + '/' + eventHandle;
                Log.WriteLine(LogLevel.Detailed, "DocuShare Exporter", "Requesting HTML page of '{0}'.", pageUrl);
                // eventProperties is passed on by ref so the parser writes into the same value the
                // caller supplied.
                ParseHtmlDocToGetEventProps(RequestHtmlPage(pageUrl), ref eventProperties);
            }
            catch (Exception ex)
            {
                Log.WriteLine(Talnelio.Common.EcmExporter.LogLevel.Error, "DocuShare Exporter", "Failed extracting values for title, description and repeat type for the event '{0}'", eventHandle, ex);
                // As elsewhere, non-web failures are always reported, and WebExceptions only when
                // _hideDocumentCommentsWebExceptions is false.
                if (!(ex is WebException) || !_hideDocumentCommentsWebExceptions)
                {
                    this._executionReport.AddEntry(Talnelio.Common.ExecutionReport.ExecutionReportEntryType.Error, "Failed extracting values for title, description and repeat type for the event  {0}. See logs for details.", eventHandle);
                }
            }
        }
        #endregion
    }
}
