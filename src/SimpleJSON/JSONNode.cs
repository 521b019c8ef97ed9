/*
 * Defines the base node whose virtual members JSONArray and JSONLazyCreator override, typed As*
 * accessors that turn a node's text Value to and from numbers and booleans, an == rule that lets a
 * missing-key placeholder equal null, and a recursive-descent parser. Parse hands the text to
 * ParseElement, which looks at the first non-space character. It builds objects and arrays through
 * Add, strings through ParseString, and bare tokens into data nodes tagged by their number type.
 * All reading goes through one position index passed by ref, so each helper leaves it just past
 * what it consumed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON {

    /// <summary>
    /// Base of every JSON node. A plain node holds nothing: its indexers read null, its Value is
    /// empty and its As* getters read 0 or false.
    /// </summary>
    public class JSONNode {

        /// <summary>
        /// Records the kind of value a node holds; the As* setters and the parser set it.
        /// </summary>
        public JSONBinaryTag Tag { get; set; }

        public virtual JSONNode this[string aKey] {
            get { return null; }
            set { }
        }

        public virtual JSONNode this[int aIndex] {
            get { return null; }
            set { }
        }

        public virtual int Count {
            get { return 0; }
        }

        public virtual IEnumerable<JSONNode> Children {
            get { yield break; }
        }

        public virtual string Value {
            get { return ""; }
            set { }
        }

        /// <summary>
        /// A plain node ignores Add; JSONArray appends, and JSONLazyCreator builds an object in its
        /// parent.
        /// </summary>
        public virtual void Add(string aKey, JSONNode aItem) {
        }

        public virtual JSONNode Remove(string aKey) {
            return null;
        }

        public virtual JSONNode Remove(int aIndex) {
            return null;
        }

        public virtual JSONNode Remove(JSONNode aNode) {
            // Returns aNode even though nothing was removed, as JSONArray's Remove(JSONNode) also
            // does.
            return aNode;
        }

        /// <summary>
        /// Nodes without an indented form print as their plain ToString.
        /// </summary>
        public virtual string ToString(string aPrefix) {
            return ToString();
        }

        public override string ToString() {
            return "JSONNode";
        }

        public virtual void Serialize(BinaryWriter aWriter) {
        }

        // Each setter stores the text first, because setting Value makes the node a string, and
        // then sets the tag that matches the type.
        public virtual int AsInt {
            get {
                int v;
                // Text that is not a whole number in invariant form reads as 0. This covers "3.5",
                // "", "1e3", and values past int range such as "3000000000".
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
            set {
                Value = value.ToString(CultureInfo.InvariantCulture);
                Tag = JSONBinaryTag.IntValue;
            }
        }

        public virtual long AsLong {
            get {
                long v;
                return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
            set {
                Value = value.ToString(CultureInfo.InvariantCulture);
                Tag = JSONBinaryTag.LongValue;
            }
        }

        public virtual float AsFloat {
            get {
                float v;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
            set {
                // The "R" format writes enough digits that parsing the text back gives the same
                // float: 0.1f stays "0.1", and 1f/3 becomes "0.33333334".
                Value = value.ToString("R", CultureInfo.InvariantCulture);
                Tag = JSONBinaryTag.FloatValue;
            }
        }

        public virtual double AsDouble {
            get {
                double v;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
            set {
                Value = value.ToString("R", CultureInfo.InvariantCulture);
                Tag = JSONBinaryTag.DoubleValue;
            }
        }

        public virtual bool AsBool {
            get {
                bool v;
                // bool.TryParse ignores letter case and surrounding spaces, so "True" reads true,
                // while "1" or "yes" read false.
                return bool.TryParse(Value, out v) ? v : false;
            }
            set {
                Value = value ? "true" : "false";
                Tag = JSONBinaryTag.BoolValue;
            }
        }

        public static implicit operator JSONNode(string s) {
            return new JSONData(s);
        }

        public static implicit operator string(JSONNode d) {
            // This d == null uses the overloaded operator below, so a missing key converts to null
            // too: (string)obj["missing"] is null, not "".
            return (d == null) ? null : d.Value;
        }

        // A missing key reads as a JSONLazyCreator, which compares equal to null.
        public static bool operator ==(JSONNode a, object b) {
            if (b == null && a is JSONLazyCreator) {
                return true;
            }
            // Every other comparison is by reference, so two separate nodes with the same text are
            // not equal.
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b) {
            return !(a == b);
        }

        public override bool Equals(object obj) {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Escapes quotes, backslashes and control characters for use inside a JSON string.
        /// </summary>
        public static string Escape(string aText) {
            StringBuilder builder = new StringBuilder();
            // Only these seven characters are rewritten, and every other character, other control
            // characters included, is copied unchanged. A quote becomes a backslash and a quote,
            // and a newline becomes a backslash and n.
            foreach (char c in aText) {
                switch (c) {
                    case '\\': builder.Append("\\\\"); break;
                    case '\"': builder.Append("\\\""); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    default: builder.Append(c); break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Parses objects, arrays, strings, numbers, true, false and null. Numbers, booleans and
        /// null keep their text and get the tag that prints them unquoted.
        /// </summary>
        public static JSONNode Parse(string aJSON) {
            int pos = 0;
            JSONNode node = ParseElement(aJSON, ref pos);
            SkipSpace(aJSON, ref pos);
            // Anything but whitespace after the first value throws with the leftover text's
            // position, for example 2 for "1 2".
            if (pos != aJSON.Length) {
                throw new FormatException("JSON: unexpected text at " + pos);
            }
            return node;
        }

        private static void SkipSpace(string s, ref int pos) {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) {
                pos++;
            }
        }

        private static void Expect(string s, ref int pos, char c) {
            SkipSpace(s, ref pos);
            // Leading whitespace is skipped first; on success pos ends just past c.
            if (pos >= s.Length || s[pos] != c) {
                throw new FormatException("JSON: expected '" + c + "' at " + pos);
            }
            pos++;
        }

        private static JSONNode ParseElement(string s, ref int pos) {
            SkipSpace(s, ref pos);
            if (pos >= s.Length) {
                throw new FormatException("JSON: unexpected end");
            }
            switch (s[pos]) {
                case '{':
                    JSONClass obj = new JSONClass();
                    pos++;
                    SkipSpace(s, ref pos);
                    // An empty object returns before the loop, which needs at least one key.
                    if (pos < s.Length && s[pos] == '}') {
                        pos++;
                        return obj;
                    }
                    do {
                        SkipSpace(s, ref pos);
                        string key = ParseString(s, ref pos);
                        Expect(s, ref pos, ':');
                        obj.Add(key, ParseElement(s, ref pos));
                        SkipSpace(s, ref pos);
                    } while (pos < s.Length && s[pos] == ',' && ++pos > 0);
                    Expect(s, ref pos, '}');
                    return obj;
                case '[':
                    JSONArray array = new JSONArray();
                    pos++;
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ']') {
                        pos++;
                        return array;
                    }
                    do {
                        // Each element is appended in order through JSONArray.Add, which ignores
                        // the null key.
                        array.Add(null, ParseElement(s, ref pos));
                        SkipSpace(s, ref pos);
                    } while (pos < s.Length && s[pos] == ',' && ++pos > 0);
                    Expect(s, ref pos, ']');
                    return array;
                case '"':
                    return new JSONData(ParseString(s, ref pos));
            }
            int start = pos;
            // A bare token runs up to the next comma, closing bracket or whitespace, so [12.5,
            // true] yields 12.5 and true. An unquoted word such as abc reaches the number check
            // and throws.
            while (pos < s.Length && ",]} \t\r\n".IndexOf(s[pos]) < 0) {
                pos++;
            }
            string token = s.Substring(start, pos - start);
            double number;
            if (token == "true" || token == "false") {
                // Only lower-case true and false match here; True falls through to the number
                // check and throws.
                return new JSONData(token == "true");
            }
            if (token == "null") {
                // A JSON null still produces a node, built from a null string, rather than a null
                // reference.
                return new JSONData((string)null);
            }
            // The parsed double only validates the token, and the node keeps the token's own text.
            if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
                throw new FormatException("JSON: unexpected token '" + token + "' at " + start);
            }
            JSONData data = new JSONData(token);
            int intValue;
            long longValue;
            // The narrowest type that parses decides the tag: 42 is IntValue, 3000000000 is
            // LongValue, and 1.5 or 1e3 is DoubleValue.
            if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue)) {
                data.Tag = JSONBinaryTag.IntValue;
            } else if (long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue)) {
                data.Tag = JSONBinaryTag.LongValue;
            } else {
                data.Tag = JSONBinaryTag.DoubleValue;
            }
            return data;
        }

        private static string ParseString(string s, ref int pos) {
            Expect(s, ref pos, '"');
            StringBuilder builder = new StringBuilder();
            while (pos < s.Length && s[pos] != '"') {
                char c = s[pos++];
                // After a backslash, a quote, slash, backslash or any unlisted letter falls
                // through the switch and is kept as itself, so \" gives a quote and \q gives q.
                if (c == '\\' && pos < s.Length) {
                    c = s[pos++];
                    switch (c) {
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                        case 't': c = '\t'; break;
                        case 'b': c = '\b'; break;
                        case 'f': c = '\f'; break;
                        case 'u':
                            c = (char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber);
                            pos += 4;
                            break;
                    }
                }
                builder.Append(c);
            }
            // Text that ends before the closing quote throws here, with the end position.
            Expect(s, ref pos, '"');
            return builder.ToString();
        }
    }
}
