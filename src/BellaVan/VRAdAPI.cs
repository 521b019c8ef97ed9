/*
 * Turns a JSON ad response into an AdContent. It maps the "type" string to an AdImpressionType and
 * reads the media and the backup ad id. It also reads separate skip flags and skip times for the
 * main ad and the backup ad. Each end card is read into an AdEndCard only when its key is present.
 * AdEndCard in turn reads an image, a notification text and a call-to-action object.
 */
using System;
using SimpleJSON;

namespace BellaVan
{
    public class AdContent
    {
        public AdContent(String str)
        {
            JSONNode content      = JSON.Parse(str);
            // For example, "passback" maps to Passback, while any value other than the three
            // listed maps to Unsupported.
            switch ((string)content["type"]) {
            case "direct":
                this.type = AdImpressionType.Direct;
              break;
            case "bellavan":
                this.type = AdImpressionType.BellavanAdNetwork;
              break;
            case "passback":
                this.type = AdImpressionType.Passback;
              break;
            default:
              this.type = AdImpressionType.Unsupported;
              break;
            }
            // The media object is built whatever the type turned out to be, including Unsupported.
            this.media              = new AdMedia(content["media"]);
            this.backupAdId         = content["backupAdId"].AsInt;
            this.skippable          = content["skippable"].AsBool;
            this.backupAdSkippable  = content["backupAdSkippable"].AsBool;
            this.skipTime           = content["skipTime"].AsInt;
            this.backupAdSkipTime   = content["backupAdSkipTime"].AsInt;
            // When the key is absent, the end card is left null, so readers must check it before
            // use.
            if(content["endCard"] != null) {
                this.endCard = new AdEndCard(content["endCard"]);
            } else {
                this.endCard = null;
            }
            if(content["backupAdEndCard"] != null) {
                this.backupAdEndCard = new AdEndCard(content["backupAdEndCard"]);
            } else {
                this.backupAdEndCard = null;
            }
        }

        public AdImpressionType type { get; set; }

        public AdMedia media { get; set; }

        public int backupAdId { get; set; }

        public Boolean skippable { get; set; }

        public Boolean backupAdSkippable { get; set; }

        public int skipTime { get; set; }

        public int backupAdSkipTime { get; set; }

        public AdEndCard endCard { get; set; }

        public AdEndCard backupAdEndCard { get; set; }
    }

    public class AdEndCard
    {
        public AdEndCard(SimpleJSON.JSONNode jNode) {
          this.img              = jNode["img"];
          this.notificationText = jNode["notificationText"];
          // The call-to-action object is always built from the "cta" node, whether or not that
          // node has content.
          this.cta              = new AdEndCardCTA(jNode["cta"]);
        }

        public string img { get; set; }

        public string notificationText { get; set; }

        public AdEndCardCTA cta { get; set; }
    }
}
