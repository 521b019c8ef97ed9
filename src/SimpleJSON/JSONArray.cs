/*
 * Keeps a JSON array's items in order in one list, which the indexers, Add, both Remove forms,
 * both ToString forms and Serialize all read or change. The parser in JSONNode fills it through
 * Add, so items sit in the order they appear in the text.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SimpleJSON {

    /// <summary>
    /// JSON array node backed by a List. String keys are ignored: Add appends and the string
    /// indexer reads null.
    /// </summary>
    public class JSONArray : JSONNode {

        private readonly List<JSONNode> _list = new List<JSONNode>();

        public override JSONNode this[int aIndex] {
            get {
                if (aIndex < 0 || aIndex >= _list.Count) {
                    // A missing index gives a new JSONLazyCreator rather than null, and it
                    // compares equal to null. An assignment through it appends to this array: on a
                    // two-item array, arr[5]["k"] = x adds a new object holding k as the third
                    // item.
                    return new JSONLazyCreator(this);
                }
                return _list[aIndex];
            }
            set {
                // An out-of-range index appends.
                if (aIndex < 0 || aIndex >= _list.Count) {
                    // So on a three-item array both [-1] = x and [7] = x put x at index 3, not at
                    // the index given.
                    _list.Add(value);
                } else {
                    _list[aIndex] = value;
                }
            }
        }

        public override JSONNode this[string aKey] {
            get { return new JSONLazyCreator(this); }
            set { _list.Add(value); }
        }

        public override int Count {
            get { return _list.Count; }
        }

        public override IEnumerable<JSONNode> Children {
            get { return _list; }
        }

        public override void Add(string aKey, JSONNode aItem) {
            _list.Add(aItem);
        }

        public override JSONNode Remove(int aIndex) {
            // An out-of-range index returns null and leaves the list unchanged.
            if (aIndex < 0 || aIndex >= _list.Count) {
                return null;
            }
            JSONNode removed = _list[aIndex];
            _list.RemoveAt(aIndex);
            return removed;
        }

        public override JSONNode Remove(JSONNode aNode) {
            // Only the first matching item is removed. aNode is returned whether or not it was in
            // the list.
            _list.Remove(aNode);
            return aNode;
        }

        public override string ToString() {
            StringBuilder builder = new StringBuilder("[ ");
            for (int i = 0; i < _list.Count; i++) {
                if (i > 0) {
                    builder.Append(", ");
                }
                builder.Append(_list[i].ToString());
            }
            builder.Append(" ]");
            return builder.ToString();
        }

        /// <summary>
        /// Each item goes on its own line, indented three spaces past aPrefix, and its nested items
        /// get that longer prefix. With an empty prefix, [1,2] prints "[ ", then "   1, " and "
        /// 2" on their own lines, then "]".
        /// </summary>
        public override string ToString(string aPrefix) {
            StringBuilder builder = new StringBuilder("[ ");
            for (int i = 0; i < _list.Count; i++) {
                if (i > 0) {
                    builder.Append(", ");
                }
                builder.Append("\n");
                builder.Append(aPrefix);
                builder.Append("   ");
                builder.Append(_list[i].ToString(aPrefix + "   "));
            }
            builder.Append("\n");
            builder.Append(aPrefix);
            builder.Append("]");
            return builder.ToString();
        }

        public override void Serialize(BinaryWriter aWriter) {
            // An array marker, the item count, then each item's own serialized form.
            aWriter.Write((byte)JSONBinaryTag.Array);
            // BinaryWriter writes the count as a four-byte int, so a reader knows how many items
            // follow before reading them.
            aWriter.Write(_list.Count);
            foreach (JSONNode item in _list) {
                item.Serialize(aWriter);
            }
        }
    }
}
