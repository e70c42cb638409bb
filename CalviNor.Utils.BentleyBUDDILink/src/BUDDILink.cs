/*
 * Looks up a named service URL for a region by calling a web service and reading the url field
 * from its JSON reply. GetNewRequest builds the request and GetBUDDIUrl parses the reply. Any
 * failure is logged and returns an empty string.
 */
using System;
using System.IO;
using System.Net;
using Common.Logging;
using Newtonsoft.Json.Linq;

namespace CalviNor.Utils.BentleyBUDDILink {
  /// <summary>
  /// Bentley Systems Inc. BUDDI class.
  /// </summary>
  public static class BUDDILink {

    private static ILog logger = LogManager.GetLogger(typeof(BUDDILink));

    /// <summary>
    /// Returns BUDDI url by name and region.
    /// </summary>
    /// <param name="name">The BUDDI variable name. Case-sensitive.</param>
    /// <param name="region">The region code.</param>
    /// <returns>BUDDI url</returns>
    public static string GetBUDDIUrl(string name, int region = 1) {
      string resultUrl = string.Empty;
      try {
        logger.Info("Starting to get BUDDI link for " + name);
        // The base comes from the BUDDIServiceUrl app setting, else the default, and name is
        // appended unescaped: name "X", region 1 gives ...GetUrl?url=X&region=1.
        string url = (System.Configuration.ConfigurationManager.AppSettings["BUDDIServiceUrl"] ?? "https://buddi.bentley.com/WebService/") + "GetUrl?url=" + name + "&region=" + region;
        CookieContainer cookies = new CookieContainer();
        HttpWebResponse myResponse = (HttpWebResponse)GetNewRequest(url, cookies).GetResponse();
        // Status 302 reaches here because redirects are not followed; any other status leaves the
        // result empty.
        if (myResponse.StatusCode == HttpStatusCode.Found || myResponse.StatusCode == HttpStatusCode.OK) {
          using (StreamReader sr = new StreamReader(myResponse.GetResponseStream())) {
            string response = sr.ReadToEnd();
            sr.Close();
            // A missing result.url token yields null here, not an empty string.
            resultUrl = (string)JObject.Parse(response).SelectToken("result.url");
          }
        }
      } catch (Exception e) {
        logger.Error("Unknown exception during BUDDI link fecth", e);
      }
      logger.Info("Finished, BUDDI link for " + name + " is " + resultUrl);
      return resultUrl;
    }

    private static HttpWebRequest GetNewRequest(string targetUrl, CookieContainer cc) {
      var wrq = (HttpWebRequest)WebRequest.Create(targetUrl);
      wrq.CookieContainer = cc;
      wrq.AllowAutoRedirect = false;
      wrq.ProtocolVersion = HttpVersion.Version10;
      wrq.KeepAlive = false;
      // Timeouts are in milliseconds, so this is about 11.6 days.
      wrq.Timeout = 1000000000;
      wrq.ReadWriteTimeout = 1000000000;
      return wrq;
    }
  }
}
