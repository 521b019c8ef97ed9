/*
 * Parses a JSON string with SimpleJSON into a content description: its title, description, field
 * of view, rendering type name, duration and loop flag. Content builds one ContentMedia for each
 * element of the "medias" array, and each ContentMedia reads its own quality, size, file type, fps
 * and video and audio strings from that element.
 */
using System;
using SimpleJSON;

namespace BellaVan
{
    public class Content
    {
        public Content(String str)
        {
            JSONNode content      = JSON.Parse(str);
            this.title              = content["title"];
            this.description        = content["description"];
            this.fov                = content["fov"].AsInt;
            this.mediaRenderingType = content["mediaRenderingType"];
            this.duration           = content["duration"].AsFloat;
            this.loop               = content["loop"].AsBool;

            // The array is sized from the same Count that bounds the loop, so each slot gets
            // filled in JSON order.
            this.medias = new ContentMedia[content["medias"].Count];
            for(int i = 0; i < content["medias"].Count; i++)
            {
              this.medias[i] = new ContentMedia(content["medias"][i]);
            }
        }

        public string title { get; set; }

        public string description { get; set; }

        public int fov { get; set; }

        public string mediaRenderingType { get; set; }

        public float duration { get; set; }

        public bool loop { get; set; }

        public ContentMedia[] medias { get; set; }
    }

    public class ContentMedia
    {
        /// <summary>
        /// Takes a single element of the "medias" array, not the whole document.
        /// </summary>
        public ContentMedia(SimpleJSON.JSONNode jNode) {
          this.quality    = jNode["quality"];
          this.width      = jNode["width"].AsInt;
          this.height     = jNode["height"].AsInt;
          this.filetype   = jNode["filetype"];
          this.fps        = jNode["fps"].AsInt;
          this.video      = jNode["video"];
          this.audio      = jNode["audio"];
        }

        public string quality { get; set; }

        public int width { get; set; }

        public int height { get; set; }

        public string filetype { get; set; }

        public int fps { get; set; }

        public string video { get; set; }

        public string audio { get; set; }
    }
}
