/*
 * Checks the SimpleJSON node model and the content and ad models built from JSON text. The models
 * fill fields from the keys present and leave absent ones at null, zero or false. A lookup of a
 * missing key yields a node that equals null, reads as empty and can be assigned through. Printing
 * reproduces parsed text exactly, and binary serialization writes a tag byte before each value.
 * The class needs no scene, so it does not derive from SceneTest.
 */
using System.IO;
using BellaVan;
using SimpleJSON;
using Xunit;

public class JsonTests
{
    [Fact]
    public void ContentIsBuiltFromADocumentWithTwoMedias()
    {
        Content content = new Content("{\"title\": \"Reef\", \"fov\": 90, \"mediaRenderingType\": \"360video\", \"duration\": 12.5, \"loop\": true, " +
            "\"medias\": [{\"quality\": \"480p\", \"width\": 854, \"video\": \"//host/a.mp4\"}, {\"quality\": \"720p\", \"height\": 720, \"fps\": 30}]}");

        Assert.Equal("Reef", content.title);
        // The document has no description key, so the field stays null.
        Assert.Null(content.description);
        Assert.Equal(90, content.fov);
        Assert.Equal(12.5f, content.duration);
        Assert.True(content.loop);
        Assert.Equal(2, content.medias.Length);
        Assert.Equal("480p", content.medias[0].quality);
        Assert.Equal(854, content.medias[0].width);
        Assert.Equal("//host/a.mp4", content.medias[0].video);
        // The first media has no height key, so it reads as 0.
        Assert.Equal(0, content.medias[0].height);
        Assert.Equal(720, content.medias[1].height);
        Assert.Equal(30, content.medias[1].fps);
        // A document without medias gives an empty array, not null.
        Assert.Empty(new Content("{}").medias);
    }

    [Fact]
    public void AdContentIsBuiltWithAndWithoutEndCard()
    {
        AdContent direct = new AdContent("{\"type\": \"direct\", \"media\": {\"contentId\": 7}, \"skippable\": true, \"skipTime\": 3, " +
            "\"endCard\": {\"img\": \"i.png\", \"notificationText\": \"n\", \"cta\": {\"text\": \"Go\", \"action\": \"a\"}}}");
        // The type string selects the enum: "direct" gives Direct and "bellavan" gives
        // BellavanAdNetwork.
        Assert.Equal(AdImpressionType.Direct, direct.type);
        Assert.Equal(7, direct.media.contentId);
        Assert.Null(direct.media.url);
        Assert.True(direct.skippable);
        Assert.Equal(3, direct.skipTime);
        Assert.Equal("i.png", direct.endCard.img);
        Assert.Equal("Go", direct.endCard.cta.text);
        Assert.Equal("a", direct.endCard.cta.action);
        // Without a backupAdEndCard key the field is null.
        Assert.Null(direct.backupAdEndCard);

        AdContent network = new AdContent("{\"type\": \"bellavan\", \"media\": {\"url\": \"//v\", \"source\": \"s\"}, \"backupAdId\": 9, " +
            "\"backupAdEndCard\": {\"img\": \"b.png\"}}");
        Assert.Equal(AdImpressionType.BellavanAdNetwork, network.type);
        Assert.Equal("//v", network.media.url);
        Assert.Equal("s", network.media.source);
        Assert.Equal(9, network.backupAdId);
        Assert.Null(network.endCard);
        // An end card with no cta key still gets a cta object, whose text is null.
        Assert.Null(network.backupAdEndCard.cta.text);
        Assert.Equal(AdImpressionType.Passback, new AdContent("{\"type\": \"passback\"}").type);
        // A missing type maps to Unsupported.
        Assert.Equal(AdImpressionType.Unsupported, new AdContent("{}").type);
    }

    [Fact]
    public void MissingKeysEqualNullAndReadAsEmpty()
    {
        JSONNode node = JSON.Parse("{\"a\": {\"b\": 1}, \"list\": [1]}");

        // Missing keys, keys under missing keys, and indexes past the end all compare equal to
        // null.
        Assert.True(node["x"] == null);
        Assert.True(node["x"]["y"] == null);
        Assert.True(node["list"][5] == null);
        Assert.False(node["a"] == null);
        // Such a node reads as 0, false or a null string, so chained reads never throw.
        Assert.Equal(0, node["x"].AsInt);
        Assert.False(node["x"].AsBool);
        Assert.Null((string)node["x"]);
        Assert.Equal(1, node["a"]["b"].AsInt);

        // Assigning through the missing chain creates x and then y, so the value reads back.
        node["x"]["y"] = "made";
        Assert.Equal("made", (string)node["x"]["y"]);
    }

    [Fact]
    public void ParsedDocumentPrintsTheSameAgain()
    {
        // The text follows the printer's own spacing: no space around colons, ", " between
        // entries, and spaces inside array brackets. That is why printing reproduces it character
        // for character.
        string text = "{\"n\":5, \"s\":\"q\\\"\\\\\\n\", \"b\":true, \"z\":null, \"d\":2.5, \"big\":12345678901, \"l\":[ 1, \"x\" ], \"e\":{}}";
        JSONNode node = JSON.Parse(text);

        Assert.Equal(text, node.ToString());
        Assert.Equal(text, JSON.Parse(node.ToString()).ToString());
        // Reading the string decodes the escapes for quote, backslash and newline.
        Assert.Equal("q\"\\\n", (string)node["s"]);
        Assert.Equal("A", (string)JSON.Parse("[\"\\u0041\"]")[0]);
        // 12345678901 exceeds the int range, so it is tagged as a long.
        Assert.Equal(JSONBinaryTag.LongValue, node["big"].Tag);
        Assert.Equal(2.5, node["d"].AsDouble);
        // Passing a prefix switches to the indented form. Each level adds three spaces, and each
        // entry starts on a new line after " \n".
        Assert.Equal("{ \n   \"n\" : 5, \n   \"l\" : [ \n      1, \n      \"x\"\n   ]\n}", JSON.Parse("{\"n\":5,\"l\":[1,\"x\"]}").ToString(""));
        // The missing colon makes parsing throw FormatException.
        Assert.Throws<System.FormatException>(() => JSON.Parse("{\"a\" 1}"));
    }

    [Fact]
    public void BuiltNodesSerializeWithTheirTags()
    {
        JSONClass root = new JSONClass();
        root["n"] = new JSONData(5);
        root["s"] = "hi";
        JSONArray list = new JSONArray();
        list.Add(null, new JSONData(true));
        // A null string still becomes a node and prints as null.
        list.Add(null, new JSONData((string)null));
        root["l"] = list;
        Assert.Equal("{\"n\":5, \"s\":\"hi\", \"l\":[ true, null ]}", root.ToString());

        MemoryStream bytes = new MemoryStream();
        root.Serialize(new BinaryWriter(bytes));
        MemoryStream expected = new MemoryStream();
        BinaryWriter w = new BinaryWriter(expected);
        // A class writes its tag byte and entry count, then each key followed by that value's tag
        // and payload.
        w.Write((byte)2); w.Write(3);
        w.Write("n"); w.Write((byte)4); w.Write(5);
        w.Write("s"); w.Write((byte)3); w.Write("hi");
        // The array writes its tag and a count of 2, then a tagged bool and a tag for null with no
        // payload after it.
        w.Write("l"); w.Write((byte)1); w.Write(2); w.Write((byte)6); w.Write(true); w.Write((byte)9);
        Assert.Equal(expected.ToArray(), bytes.ToArray());
    }
}
