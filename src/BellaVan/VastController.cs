/*
 * Resolves a VAST ad tag at construction. It fetches the XML, follows VASTAdTagURI wrappers for up
 * to five loads, then picks a MediaFile URL and collects the Error, Impression, quartile and
 * complete tracking URLs. Because each wrapper response replaces the previous XML, the URLs come
 * from the last document loaded. Each Request*Track method fires every URL in its list as an
 * asynchronous GET whose response is discarded, with failures only logged. A successful load
 * resets the isAlreadyTrack flags and isRunningVast, which nothing else in the class reads or
 * sets.
 */
using BellaVan;
using System;
using System.Net;
using System.IO;
using System.Xml;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;

namespace BellaVan
{

    public class VastController
    {

        public VastController(string vastUrl)
        {
            Logger.DebugLog("VRAd", "VastController->vastUrl: " + vastUrl);
            String vastResponseStr = LoadVast(vastUrl);
            XmlDocument xmlDoc = GetXmlDocVastRedirectAdTagURI(vastResponseStr);
            // If no MediaFile is found, LoadVastAd returns early with only the error tracking list
            // collected, so calling any other Request*Track afterwards throws.
            LoadVastAd(xmlDoc);
        }
        public string type { get; set; }
        public string videoUrl { get; set; }
        /// <summary>
        /// Null until LoadVastAd assigns them. Each list holds the inner text of matching nodes in
        /// document order and may be empty.
        /// </summary>
        public string[] errorTrackingUrlList { get; set; }
        public string[] impressionTrackingUrlList { get; set; }
        public string[] firstQuartileTrackingUrlList { get; set; }
        public string[] midpointTrackingUrlList { get; set; }
        public string[] thirdQuartileTrackingUrlList { get; set; }
        public string[] completeTrackingUrlList { get; set; }

        /// <summary>
        /// Reset to false after a successful load; no other code in this class reads or changes
        /// them.
        /// </summary>
        public bool isAlreadyTrackImpression { get; set; }
        public bool isAlreadyTrackFirstQuartile { get; set; }
        public bool isAlreadyTrackMidpoint { get; set; }
        public bool isAlreadyTrackThirdQuartile { get; set; }
        public bool isAlreadyTrackComplete { get; set; }
        public bool isRunningVast { get; set; }

        /// <summary>
        /// Returns null whenever HttpGet does, for example on a 404 or 500 response; other HTTP
        /// errors propagate as a WebException.
        /// </summary>
        public String LoadVast(String vastUrl)
        {
            string vastResponseStr = HttpRequestController.HttpGet(vastUrl);
            Logger.DebugLog("VRAd", "VastController->vastResponseStr: " + vastResponseStr);
            return vastResponseStr;
        }

        public XmlDocument GetXmlDocVastRedirectAdTagURI(String vastResponseStr)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With a null XmlResolver, LoadXml does not fetch external DTDs or entities that the
            // response refers to.
            xmlDoc.XmlResolver = null;
            // A null response (404 or 500) leaves the document empty, so no MediaFile is found.
            if (vastResponseStr != null) xmlDoc.LoadXml(vastResponseStr);

            const int maxWrapperDepth = 5;
            int wrapperDepth = 0;
            string vastUrl;
            // Each pass replaces xmlDoc with the wrapper's target. For example, a chain of tag,
            // wrapper, then inline loads twice and returns the inline document. After five loads
            // the loop stops, even if the fifth document is still a wrapper.
            while (wrapperDepth < maxWrapperDepth && null != (vastUrl = GetVASTAdTagURIFromXMLDoc(xmlDoc))){
                // If a wrapper URL returns 404 or 500, LoadVast yields null and the chain ends at
                // this wrapper, which has no MediaFile.
                if (null == (vastResponseStr = LoadVast(vastUrl))) break;
                // Malformed wrapper XML throws XmlException, which propagates out of the
                // constructor.
                xmlDoc.LoadXml(vastResponseStr);
                wrapperDepth++;
            }
            return xmlDoc;
        }

        public void LoadVastAd(XmlDocument xmlDoc)
        {
            // The error list is collected before the null check, so RequestErrorTrack can still
            // report a document that has no MediaFile.
            videoUrl = GetVideoUrlFromXMLDoc(xmlDoc);
            errorTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Error");
            if (videoUrl == null)
            {
                Logger.DebugLog("VRAd", "Can't find video url from VAST");
                return;
            }
            Logger.DebugLog("VRAd", "videoUrl: " + videoUrl);

            impressionTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Impression");
            firstQuartileTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Tracking[@event='firstQuartile']");
            midpointTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Tracking[@event='midpoint']");
            thirdQuartileTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Tracking[@event='thirdQuartile']");
            completeTrackingUrlList = GetTrackingUrlListFromXPathXMLDoc(xmlDoc, "//Tracking[@event='complete']");

            // The early return above skips these, leaving every flag at its default of false.
            this.isAlreadyTrackImpression = false;
            this.isAlreadyTrackFirstQuartile = false;
            this.isAlreadyTrackMidpoint = false;
            this.isAlreadyTrackThirdQuartile = false;
            this.isAlreadyTrackComplete = false;
            this.isRunningVast = false;
        }

        public void RequestErrorTrack()
        {
            RequestTrackfromUrlList(errorTrackingUrlList);
        }

        public void RequestImpressionTrack()
        {
            RequestTrackfromUrlList(impressionTrackingUrlList);
        }

        public void RequestFirstQuartileTrack()
        {
            RequestTrackfromUrlList(firstQuartileTrackingUrlList);
        }

        public void RequestMidpointTrack()
        {
            RequestTrackfromUrlList(midpointTrackingUrlList);
        }

        public void RequestThirdQuartileTrack()
        {
            RequestTrackfromUrlList(thirdQuartileTrackingUrlList);
        }

        public void RequestCompleteTrack()
        {
            RequestTrackfromUrlList(completeTrackingUrlList);
        }

        // webrequest wrapper
        private void StartWebRequest(string url)
        {
            // Null or empty entries, such as a blank Impression node, are skipped without sending
            // a request.
            if (url == null || url == "")
            {
                return;
            }

            if (url.StartsWith ("//"))
                url = "http:" + url;
            
            // Synchronous failures, such as an invalid URI, are swallowed so one bad URL does not
            // stop the rest of the list.
            try
            {
                HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                // Returns at once; FinishWebRequest completes the request on a callback thread.
                req.BeginGetResponse(new AsyncCallback(FinishWebRequest), req);
               
            }
            catch
            {
            }
        }

        private void FinishWebRequest(IAsyncResult result)
        {
            // EndGetResponse runs on a thread-pool callback, so an HTTP error thrown there is
            // caught here; the response is closed unread.
            try
            {
                using (HttpWebResponse resp = (result.AsyncState as HttpWebRequest).EndGetResponse(result) as HttpWebResponse) { }
            }
            catch (WebException webException)
            {
                Logger.DebugLog("VRAd", webException.Message);
            }
        }

        private void RequestTrackfromUrlList(string[] urlList)
        {
            // urlList must not be null; see the early return in LoadVastAd, before which only
            // the error list is collected.
            Logger.DebugLog("VRAd", "urlList.Length: " + urlList.Length);
            // Used only to number the log lines; it advances after each request is started.
            int i = 1;
            foreach (string url in urlList)
            {
                try
                {
                    Logger.DebugLog("VRAd", i + ".) requestTrackfromUrlList: " + url);
                    StartWebRequest(url);
                    i += 1;
                }
                catch (WebException webException)
                {
                    Logger.DebugLog("VRAd", webException.Message);
                }
            }

        }

        /// <summary>
        /// The array is sized to the match count, so no match gives an empty array rather than
        /// null. Unprefixed XPath names match only elements that have no namespace.
        /// </summary>
        static string[] GetTrackingUrlListFromXPathXMLDoc(XmlDocument xmlDoc, string xpath)
        {
            XmlNodeList nodeList = xmlDoc.SelectNodes(xpath);
            string[] trackingUrlList = new string[nodeList.Count];
            int i = 0;
            foreach (XmlNode node in nodeList)
            {
                trackingUrlList[i] = node.InnerText;

                i += 1;
            }
            return trackingUrlList;
        }

        /// <summary>
        /// Picks the widest MediaFile narrower than the screen's longer side, or keeps the first
        /// MediaFile when none qualifies. For example, on 1920x1080 with widths 640, 1280 and 1920:
        /// 640 is taken, 1280 replaces it, and 1920 fails the strict &lt; test, giving 1280. If the
        /// only width were 2560, the first node's URL would be returned.
        /// </summary>
        static string GetVideoUrlFromXMLDoc(XmlDocument xmlDoc)
        {
            string xpath = "//MediaFile";
            XmlNodeList nodeList = xmlDoc.SelectNodes(xpath);

            // The longer side is used so the same file is chosen in portrait and landscape.
            int screenWidthAndHeightMax = 0;
            if (Screen.width > Screen.height)
                screenWidthAndHeightMax = Screen.width;
            else
                screenWidthAndHeightMax = Screen.height;

            string videoUrl = null;
            int tempWidthMax = 0;

            foreach (XmlNode node in nodeList)
            {
                // Every MediaFile needs a numeric width attribute; a missing one throws
                // NullReferenceException and a non-numeric one throws FormatException.
                int width = int.Parse(node.Attributes["width"].Value);

                if (width > tempWidthMax && width < screenWidthAndHeightMax)
                {
                    videoUrl = node.InnerText;
                    tempWidthMax = width;
                }
                else if(videoUrl == null)
                {
                    videoUrl = node.InnerText;
                }
            }

            return videoUrl;
        }

        /// <summary>
        /// Only the first VASTAdTagURI in document order is followed; null means the document is
        /// treated as the final ad.
        /// </summary>
        static string GetVASTAdTagURIFromXMLDoc(XmlDocument xmlDoc)
        {
            string xpath = "//VASTAdTagURI";
            XmlNode node = xmlDoc.SelectSingleNode(xpath);
            if (node != null)
            {
                return node.InnerText;
            }
            return null;
        }
    }
}
