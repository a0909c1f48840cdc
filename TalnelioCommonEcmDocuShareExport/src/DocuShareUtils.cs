using System;
using System.Collections;
using System.Text;

namespace Talnelio.Common.EcmDocuShareExporter
{
    using Talnelio.Common.EcmExporter;
    using System.Net;
    using System.Collections.Generic;
    using DSGATEWAYLib;
    using System.Threading;
    using System.Text.RegularExpressions;
    using System.Runtime.InteropServices;

    public class DocuShareUtils
    {
        private const long StatusSuccess = 0;
        private const long StatusCouldNotConnectToServer = -102;
        private const long StatusModuleNotFound = -203;
        private const long StatusInvalidSocket = -300;
        private const long StatusInvalidServerOrPort = -400;
        private const long StatusServerNotFound = -500;

        private const int MAX_ASCII_CHAR_CODE = 160;

        private static readonly bool[] LegalUrlChars = new[] {
            false/*0*/, false/*1*/, false/*2*/, false/*3*/, false/*4*/, false/*5*/, false/*6*/, false/*7*/, false/*8*/, false/*9*/,
            false/*10*/, false/*11*/, false/*12*/, false/*13*/, false/*14*/, false/*15*/, false/*16*/, false/*17*/, false/*18*/, false/*19*/,
            false/*20*/, false/*21*/, false/*22*/, false/*23*/, false/*24*/, false/*25*/, false/*26*/, false/*27*/, false/*28*/, false/*29*/,
            false/*30*/, false/*31*/, true/*32*/, true/*33*/, false/*34*/, false/*35*/, true/*36*/, false/*37*/, false/*38*/, true/*39*/,
            true/*40*/, true/*41*/, false/*42*/, true/*43*/, true/*44*/, true/*45*/, true/*46*/, true/*47*/, true/*48*/, true/*49*/,
            true/*50*/, true/*51*/, true/*52*/, true/*53*/, true/*54*/, true/*55*/, true/*56*/, true/*57*/, false/*58*/, true/*59*/,
            false/*60*/, true/*61*/, false/*62*/, false/*63*/, true/*64*/, true/*65*/, true/*66*/, true/*67*/, true/*68*/, true/*69*/,
            true/*70*/, true/*71*/, true/*72*/, true/*73*/, true/*74*/, true/*75*/, true/*76*/, true/*77*/, true/*78*/, true/*79*/,
            true/*80*/, true/*81*/, true/*82*/, true/*83*/, true/*84*/, true/*85*/, true/*86*/, true/*87*/, true/*88*/, true/*89*/,
            true/*90*/, true/*91*/, false/*92*/, true/*93*/, true/*94*/, true/*95*/, true/*96*/, true/*97*/, true/*98*/, true/*99*/,
            true/*100*/, true/*101*/, true/*102*/, true/*103*/, true/*104*/, true/*105*/, true/*106*/, true/*107*/, true/*108*/, true/*109*/,
            true/*110*/, true/*111*/, true/*112*/, true/*113*/, true/*114*/, true/*115*/, true/*116*/, true/*117*/, true/*118*/, true/*119*/,
            true/*120*/, true/*121*/, true/*122*/, false/*123*/, false/*124*/, false/*125*/, false/*126*/, false/*127*/, false/*128*/, false/*129*/,
            false/*130*/, false/*131*/, false/*132*/, false/*133*/, false/*134*/, false/*135*/, false/*136*/, false/*137*/, false/*138*/, false/*139*/,
            false/*140*/, false/*141*/, false/*142*/, false/*143*/, false/*144*/, false/*145*/, false/*146*/, false/*147*/, false/*148*/, false/*149*/,
            false/*150*/, false/*151*/, false/*152*/, false/*153*/, false/*154*/, false/*155*/, false/*156*/, false/*157*/, false/*158*/, false/*159*/
        };

        /// <summary>
        /// Return an array of mapped domain names at specific DocuShare Server
        /// </summary>
        public static List<string> GetDocuShareDomainNames(string docuShareServerAddress, ref string errorMessage)
        {
            List<string> names = new List<string>(0);

            if (string.IsNullOrEmpty(docuShareServerAddress))
            {
                return names;
            }

            if (!docuShareServerAddress.EndsWith("/"))
            {
                docuShareServerAddress += "/";
            }

            GatewayHandler dsGatewayHandler = null;
            ClientRequest dsClientRequest = null;
            ServerResponse dsServerResponse = null;

            try
            {
                dsGatewayHandler = new GatewayHandlerClass();
                dsClientRequest = new ClientRequestClass();
                dsGatewayHandler.GatewaySettings.Silent = Convert.ToInt32(true);
                dsGatewayHandler.GatewaySettings.NoErrorDialog = Convert.ToInt32(true);
                dsGatewayHandler.DSAccessData.DocuShareAddress = docuShareServerAddress;
                dsGatewayHandler.GatewaySettings.AddDSCGI = Convert.ToInt32(true);
                dsClientRequest.Method = "POST";
                dsClientRequest.RequestURI = "PROPFIND/Server";
                object version = "1.0";
                object encoding = "UTF-8";
                dsClientRequest.ContentData.DeclareXML(ref version, ref encoding);
                dsClientRequest.ContentData.Text =
                    "<propfind><prop><domains/></prop></propfind>";
                // Queue abort signal
                ThreadPool.QueueUserWorkItem(ServerRequestHandler, dsGatewayHandler);
                int status = dsGatewayHandler.Submit(dsClientRequest);

                if (status == StatusSuccess)
                {
                    dsServerResponse = dsGatewayHandler.ServerResponse;

                    if (dsServerResponse.ContentData.XMLDOM != null)
                    {
                        foreach (IXMLDOMNode node in
                            dsServerResponse.ContentData.XMLDOM.selectNodes("multistatus/response/propstat/prop/domains/domain"))
                        {
                            names.Add(node.Text);
                        }
                    }
                }
                else
                {
                    errorMessage = FindErrorMessage(status);
                }
            }
            finally
            {
                NAR(dsClientRequest);
                dsClientRequest = null;
                NAR(dsServerResponse);
                dsServerResponse = null;
                NAR(dsGatewayHandler);
                dsGatewayHandler = null;
            }

            return names;
        }

        private static void NAR(object o)
        {
            try
            {
                if (o != null)
                {
                    Marshal.FinalReleaseComObject(o);
                }
            }
            catch { }
            finally
            {
                o = null;
            }
        }

        // This is to translate gateway status values into meaningful strings 
        // for our GUI display purpose
        public static string GetErrorMessage(long status)
        {
            switch (status)
            {
                case StatusModuleNotFound:
                    return "Module not found";
                case StatusCouldNotConnectToServer:
                    return "Server is down";
            }

            return "Unknown";
        }

        private static string FindErrorMessage(long status)
        {
            string errMsg = "Failed reading mapped domains from the DocuShare Server. ";
            switch (status)
            {
                case StatusCouldNotConnectToServer:
                    errMsg += "The Server is either down or non reachable. Check the server status and connectivity, before proceeding with the export. Make sure that the outgoing internet connection to the DocuShare server on the port specified is not blocked by your firewall.";
                    break;
                case StatusServerNotFound:
                case StatusInvalidServerOrPort:
                    errMsg += "The exporter could not connect to the server at the given URL and port. Check the Server address, before proceeding with the export.";
                    break;
                case StatusInvalidSocket:
                    errMsg += "The exporter was unable to connect to the server. Verify that the Server address and port are  valid/correct and network connection is enabled, before proceeding with the export.";
                    break;
                default: // Failsafe condition
                    errMsg += "Verify the server status, URL and connectivity, before proceeding with the export.";
                    break;
            }

            return errMsg;
        }

        static void ServerRequestHandler(object state)
        {
            try
            {
                System.Threading.Thread.Sleep(15000);
            }
            catch (ThreadAbortException tae)
            {
                Log.WriteLine(LogLevel.Debug, "Thread - caught ThreadAbortException - resetting.", tae);
                System.Threading.Thread.ResetAbort();
            }

            try
            {
                GatewayHandler dsGatewayHandler = state as GatewayHandler;

                if (dsGatewayHandler != null && dsGatewayHandler.GetStatus() != StatusSuccess)
                {
                    dsGatewayHandler.Cancel();
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, "GatewayHandler is null or not in success state.", ex);
            }
        }

        /// <summary>
        /// Determines whether the DocuShare Client is installed by checking the registered COM server files.
        /// </summary>
        /// <param name="outIsDSClientLatest">Set to false when an installed client file is older than version 6.0.1.</param>
        /// <returns>
        ///   <c>true</c> if the DocuShare Client installed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDSClientInstalled(ref bool outIsDSClientLatest)
        {
            string[] filesFromDSClient = { "HTMLOBJ.dll", "DSGATEWAY.dll", "XMLOBJ.dll", "DSSVRMAP.dll", "ITEMENUM.dll" };

            string[] subKeyNames = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("CLSID").GetSubKeyNames();
            List<string> matches = new List<string>();
            outIsDSClientLatest = true;
            for (int index = 0; index < subKeyNames.Length; index++)
            {
                string name = subKeyNames[index];
                if (name.Substring(0, 1) != "{") continue;
                var k = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"CLSID\" + name + @"\InprocServer32");
                if (k == null) continue;
                var val = k.GetValue("", "").ToString().ToLower();
#if DEBUG
                Log.WriteLine(LogLevel.Info, val);
#endif
                foreach (string file in filesFromDSClient)
                {
                    if (!matches.Contains(file) && val.Contains(file.ToLower()))
                    {
                        matches.Add(file);
                        if (!outIsDSClientLatest)
                            break;  //we already got the Major, Minor versions from the earlier check and also got a match, hence break.
                        else
                        {
                            //check for DS Client Version >= 6.0.1
                            System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(val);                            

                            if (fileVersionInfo.FileMajorPart < 6)
                            {
                                outIsDSClientLatest = false;
                                break;
                            }

                            if (fileVersionInfo.FileMajorPart == 6 && fileVersionInfo.FileMinorPart < 0)
                            {
                                outIsDSClientLatest = false;
                                break;
                            }

                            if (fileVersionInfo.FileMajorPart == 6 && fileVersionInfo.FileMinorPart == 0 && fileVersionInfo.FileBuildPart < 1)
                            {
                                outIsDSClientLatest = false;
                                break;
                            }
                            break;
                        }                        
                    }
                }
                if (matches.Count == filesFromDSClient.Length)
                    break;
            }
            //return the value back to the caller
            return (matches.Count == filesFromDSClient.Length);
        }

        /// <summary>
        /// Compares the urls.
        /// </summary>
        /// <param name="url1">The URL1.</param>
        /// <param name="url2">The URL2.</param>
        /// <returns>True if the urls have the equal IP address(s), else False</returns>
        public static bool CompareUrls(string url1, string url2)
        {
            string server1Name = GetHostNameOrIPAddress(url1);
            string server2Name = GetHostNameOrIPAddress(url2);
            // An address without a host would resolve to this machine.
            if (string.IsNullOrEmpty(server1Name) || string.IsNullOrEmpty(server2Name))
            {
                return false;
            }

            IPHostEntry entry1 = Dns.GetHostEntry(server1Name);
            IPHostEntry entry2 = Dns.GetHostEntry(server2Name);

            if (entry1.AddressList.Length == 0 || entry2.AddressList.Length == 0)
            {
                return false;
            }

            if (entry1.AddressList.Length != entry2.AddressList.Length)
                return false; //servers do not match as count of IP addresses do not match.

            int isEqualCount = 0;
            for (int i = 0; i < entry1.AddressList.Length; i++)
            {
                if (Array.IndexOf(entry2.AddressList, entry1.AddressList[i]) >= 0)
                    isEqualCount++;
            }

            if (isEqualCount == entry2.AddressList.Length) //servers match as they have same IP address(es).
                return true;
            return false;
        }

        private static string GetHostNameOrIPAddress(string url)
        {
            Log.WriteLine(LogLevel.Debug, "DocuShareUtils", "Trying to retrieve Hostname/IP from serve address '{0}'", url);

            try
            {
                Uri uri;
                if (System.Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out uri) && uri.IsAbsoluteUri)
                {
                    Log.WriteLine(LogLevel.Debug, "DocuShareUtils", "Hostname/IP using Uri: '{0}'", uri.Host);
                    return uri.Host;
                }

                //default;
                Regex pattern = new Regex(@"^(?:ht)tp(?:s)?\://([^/]+)");
                string match = pattern.Match(url).Value;
                string substring = match.Substring(match.LastIndexOf('/') + 1);
                substring = substring.Substring(0, substring.LastIndexOf(':'));
                Log.WriteLine(LogLevel.Debug, "DocuShareUtils", "Hostname/IP using Regex: '{0}'", substring);
                return substring;
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Debug, "DocuShareUtils", "Failed retrieving Hostname/IP from serve address '{0}'", url, ex);
                return string.Empty; //safe bet;
            }
        }

        /// <summary>
        /// Fixes the URL for DocuShare2.
        /// </summary>
        /// <param name="itemUrl">The item URL.</param>
        /// <returns>The URL with repeated path segments removed; its port and query are kept.</returns>
        public static string FixURLForDocushare2(string itemUrl)
        {
            Uri uri = new Uri(itemUrl);

            List<string> leafs = new List<string>();

            StringBuilder sb = new StringBuilder();

            foreach (string s in uri.Segments)
            {
                if (!leafs.Contains(s))
                    leafs.Add(s);
            }

            foreach (string s in leafs)
            {
                sb.Append(s);
            }
            sb.Append(uri.Query);
            sb.Insert(0, uri.Authority);
            sb.Insert(0, "://");
            sb.Insert(0, uri.Scheme);

            return sb.ToString();
        }

        /// <summary>
        /// Gets the name of the valid sps file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>The file name with illegal characters replaced.</returns>
        public static string GetValidSPSFileName(string fileName)
        {
            string strReplacementChar = "_";
            string strReplaceWithNull = "";

            //Lets decode it before we process.
            string validFileName = Utils.UrlDecode(fileName);

            while (validFileName.IndexOf("..") != -1)
                validFileName = validFileName.Replace("..", ".");

            int index = IndexOfIllegalCharInUrlLeafName(validFileName);
            while (index > -1)
            {
                //If the filename starts w/a '.', replace the first char w/ the replacement char
                if (index == 0)
                    validFileName = strReplacementChar + validFileName.Substring(1);
                else if (index == validFileName.Length - 1)     //End of string?
                    validFileName = validFileName.Substring(0, validFileName.Length - 1) + strReplacementChar;
                else if (String.Compare(strReplaceWithNull, ".") == 0)
                    //If the replacementChar is a '.' and we just removed one then remove the preceeding character
                    validFileName = validFileName.Substring(0, index - 1) + strReplacementChar + validFileName.Substring(index);
                else
                    validFileName = validFileName.Substring(0, index) + strReplacementChar + validFileName.Substring(index + 1);

                index = IndexOfIllegalCharInUrlLeafName(validFileName);
            }

            //trim any leading and trailing spaces
            return validFileName.Trim();
        }

        /// <summary>
        /// Returns the index of the first illegal file character in the URL
        /// leaf name. If none, returns -1
        /// </summary>
        /// <param name="strLeafName">The leaf name to check.</param>
        /// <returns>The index of the first illegal character, or -1.</returns>
        internal static int IndexOfIllegalCharInUrlLeafName(string strLeafName)
        {
            if (strLeafName == null)
                throw new ArgumentNullException();

            if (strLeafName.Length > 0)
            {
                if (strLeafName[0] == '.')
                    return 0;
                if (strLeafName[strLeafName.Length - 1] == '.')
                    return strLeafName.Length - 1;

                char chPrev = '\0';
                for (int i = 0; i < strLeafName.Length; i++)
                {
                    if (!IsLegalCharInUrl(strLeafName[i]))
                        return i;

                    if (strLeafName[i] == '.' && chPrev == '.')
                        return i;

                    chPrev = strLeafName[i];
                }
            }
            return -1;
        }

        /// <summary>
        /// True indicates that the specified character is acceptable in a URL leaf name.
        /// </summary>
        /// <param name="ch">The character to check.</param>
        /// <returns>True if the character is legal.</returns>
        internal static bool IsLegalCharInUrl(char ch)
        {
            if (ch >= MAX_ASCII_CHAR_CODE) // i.e. ch > 159
                return true;

            // The path slash is not allowed inside a leaf name
            if (ch == '/')
                return false;

            return LegalUrlChars[ch];
        }
    }
}
