/*
 * Static entry point that hands a JSON string to JSONNode.Parse.
 */
namespace SimpleJSON {

    public static class JSON {

        public static JSONNode Parse(string jsonString) {
            return JSONNode.Parse(jsonString);
        }
    }
}
