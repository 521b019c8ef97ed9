/*
 * Holds one ad media entry, read at construction from a SimpleJSON node: url and source are taken
 * as strings, and contentId goes through the node's AsInt conversion.
 */
using SimpleJSON;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace BellaVan
{
    public class AdMedia
    {
        public AdMedia (JSONNode jNode)
        {
            this.url = jNode["url"];
            this.contentId = jNode["contentId"].AsInt;
            this.source = jNode["source"];
        }

        public string url { get; set; }
        public int contentId { get; set; }
        public string source { get; set; }
    }
}
