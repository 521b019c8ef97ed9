/*
 * Holds an end card's call-to-action text and action strings, copied from the matching keys of a
 * SimpleJSON node at construction.
 */
using SimpleJSON;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace BellaVan
{
    public class AdEndCardCTA
    {
        public AdEndCardCTA (JSONNode jNode)
        {
            this.text = jNode ["text"];
            this.action = jNode ["action"];
        }
        public string text { get; set; }
        public string action { get; set; }
    }
}
