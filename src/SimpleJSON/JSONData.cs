/*
 * Holds a single JSON scalar as text plus a tag saying what kind of value it is. The tag decides
 * whether ToString writes the text bare or quoted, and which typed payload Serialize writes.
 * String data goes through the constructor or Value. Numeric and bool constructors go through the
 * base class's As... setters.
 */
using System.IO;
using System.Text;

namespace SimpleJSON {

    public class JSONData : JSONNode {

        private string _data;

        public JSONData(string aData) {
            // A null string becomes the text null with the Null tag, which prints unquoted. Any
            // other string is tagged as a plain string, even one that looks like a number.
            if (aData == null) {
                _data = "null";
                Tag = JSONBinaryTag.Null;
            } else {
                _data = aData;
                Tag = JSONBinaryTag.Value;
            }
        }

        public JSONData(float aData) {
            AsFloat = aData;
        }

        public JSONData(double aData) {
            AsDouble = aData;
        }

        public JSONData(bool aData) {
            AsBool = aData;
        }

        public JSONData(int aData) {
            AsInt = aData;
        }

        public JSONData(long aData) {
            AsLong = aData;
        }

        public override string Value {
            get {
                return _data;
            }
            set {
                _data = value;
                // Assigning through Value always resets the tag to a plain string, so a number set
                // this way prints in quotes afterwards.
                Tag = JSONBinaryTag.Value;
            }
        }

        private bool IsUnquoted() {
            return Tag == JSONBinaryTag.BoolValue
                || Tag == JSONBinaryTag.IntValue
                || Tag == JSONBinaryTag.LongValue
                || Tag == JSONBinaryTag.FloatValue
                || Tag == JSONBinaryTag.DoubleValue
                || Tag == JSONBinaryTag.Null;
        }

        public override string ToString() {
            if (IsUnquoted()) {
                return JSONNode.Escape(_data);
            }
            StringBuilder builder = new StringBuilder("\"");
            builder.Append(JSONNode.Escape(_data));
            builder.Append("\"");
            return builder.ToString();
        }

        /// <summary>
        /// Scalars ignore the indentation prefix and print the same as the compact form.
        /// </summary>
        public override string ToString(string aPrefix) {
            return ToString();
        }

        public override void Serialize(BinaryWriter aWriter) {
            // Writes the tag byte, then a typed payload read back through the matching As...
            // getter. Null writes only the tag. Every other tag falls to the default, which writes
            // the text as a string.
            switch (Tag) {
                case JSONBinaryTag.Null:
                    aWriter.Write((byte)JSONBinaryTag.Null);
                    break;
                case JSONBinaryTag.LongValue:
                    aWriter.Write((byte)JSONBinaryTag.LongValue);
                    aWriter.Write(AsLong);
                    break;
                case JSONBinaryTag.IntValue:
                    aWriter.Write((byte)JSONBinaryTag.IntValue);
                    aWriter.Write(AsInt);
                    break;
                case JSONBinaryTag.FloatValue:
                    aWriter.Write((byte)JSONBinaryTag.FloatValue);
                    aWriter.Write(AsFloat);
                    break;
                case JSONBinaryTag.DoubleValue:
                    aWriter.Write((byte)JSONBinaryTag.DoubleValue);
                    aWriter.Write(AsDouble);
                    break;
                case JSONBinaryTag.BoolValue:
                    aWriter.Write((byte)JSONBinaryTag.BoolValue);
                    aWriter.Write(AsBool);
                    break;
                default:
                    aWriter.Write((byte)JSONBinaryTag.Value);
                    aWriter.Write(_data);
                    break;
            }
        }
    }
}
