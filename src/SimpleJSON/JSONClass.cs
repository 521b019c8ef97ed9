/*
 * Represents a JSON object as a dictionary from key to child node. Key lookups, index lookups,
 * removals and enumeration all work on that one dictionary. Positional access follows its
 * enumeration order. Text output comes in a compact form and an indented form that recurses with a
 * deeper prefix. Serialize writes a binary form that each child continues recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SimpleJSON {

    public class JSONClass : JSONNode, IEnumerable {

        /// <summary>
        /// Each key appears once. Setting or adding an existing key replaces its node.
        /// </summary>
        private readonly Dictionary<string, JSONNode> _nodeDict = new Dictionary<string, JSONNode>();

        public override JSONNode this[string aKey] {
            get {
                if (_nodeDict.ContainsKey(aKey)) {
                    return _nodeDict[aKey];
                }
                // A missing key yields a new JSONLazyCreator tied to this object and key rather
                // than null. The read itself adds nothing to the dictionary.
                return new JSONLazyCreator(this, aKey);
            }
            set {
                if (_nodeDict.ContainsKey(aKey)) {
                    _nodeDict[aKey] = value;
                } else {
                    _nodeDict.Add(aKey, value);
                }
            }
        }

        public override JSONNode this[int aIndex] {
            get {
                // Positions follow the dictionary's enumeration order, found by a linear ElementAt
                // walk. An out-of-range index returns null here, and the setter below does nothing
                // for one.
                if (aIndex < 0 || aIndex >= _nodeDict.Count) {
                    return null;
                }
                return _nodeDict.ElementAt(aIndex).Value;
            }
            set {
                if (aIndex < 0 || aIndex >= _nodeDict.Count) {
                    return;
                }
                string key = _nodeDict.ElementAt(aIndex).Key;
                _nodeDict[key] = value;
            }
        }

        public override int Count {
            get {
                return _nodeDict.Count;
            }
        }

        public override IEnumerable<JSONNode> Children {
            get {
                foreach (KeyValuePair<string, JSONNode> pair in _nodeDict) {
                    yield return pair.Value;
                }
            }
        }

        public IEnumerator GetEnumerator() {
            foreach (KeyValuePair<string, JSONNode> pair in _nodeDict) {
                yield return pair;
            }
        }

        public override void Add(string aKey, JSONNode aItem) {
            if (string.IsNullOrEmpty(aKey)) {
                // A null or empty key is replaced by a fresh GUID string, so each such item gets
                // its own entry instead of overwriting another.
                _nodeDict.Add(Guid.NewGuid().ToString(), aItem);
                return;
            }
            if (_nodeDict.ContainsKey(aKey)) {
                _nodeDict[aKey] = aItem;
            } else {
                _nodeDict.Add(aKey, aItem);
            }
        }

        public override JSONNode Remove(string aKey) {
            if (!_nodeDict.ContainsKey(aKey)) {
                return null;
            }
            JSONNode removed = _nodeDict[aKey];
            _nodeDict.Remove(aKey);
            return removed;
        }

        public override JSONNode Remove(int aIndex) {
            if (aIndex < 0 || aIndex >= _nodeDict.Count) {
                return null;
            }
            KeyValuePair<string, JSONNode> entry = _nodeDict.ElementAt(aIndex);
            _nodeDict.Remove(entry.Key);
            return entry.Value;
        }

        public override JSONNode Remove(JSONNode aNode) {
            try {
                // Matches by reference, not by value. First throws when no child is that exact
                // instance, and the catch turns that into a null result.
                KeyValuePair<string, JSONNode> entry = _nodeDict.First(pair => ReferenceEquals(pair.Value, aNode));
                _nodeDict.Remove(entry.Key);
                return aNode;
            } catch {
                return null;
            }
        }

        public override string ToString() {
            StringBuilder builder = new StringBuilder("{");
            foreach (KeyValuePair<string, JSONNode> pair in _nodeDict) {
                // The builder holds only "{" before the first pair and more than two characters
                // after it. So a separator goes before every pair but the first, giving output
                // such as {"a":"x", "b":"y"}.
                if (builder.Length > 2) {
                    builder.Append(", ");
                }
                builder.Append("\"");
                builder.Append(JSONNode.Escape(pair.Key));
                builder.Append("\":");
                builder.Append(pair.Value.ToString());
            }
            builder.Append("}");
            return builder.ToString();
        }

        public override string ToString(string aPrefix) {
            StringBuilder builder = new StringBuilder("{ ");
            foreach (KeyValuePair<string, JSONNode> pair in _nodeDict) {
                // Same separator test as the compact form, shifted by one for the leading "{ ".
                // Each pair sits on its own line, indented by the prefix plus three spaces, and
                // children receive that longer prefix.
                if (builder.Length > 3) {
                    builder.Append(", ");
                }
                builder.Append("\n");
                builder.Append(aPrefix);
                builder.Append("   ");
                builder.Append("\"");
                builder.Append(JSONNode.Escape(pair.Key));
                builder.Append("\" : ");
                builder.Append(pair.Value.ToString(aPrefix + "   "));
            }
            builder.Append("\n");
            builder.Append(aPrefix);
            builder.Append("}");
            return builder.ToString();
        }

        public override void Serialize(BinaryWriter aWriter) {
            // Layout: the Class tag byte, then the pair count as an int. Each pair follows as its
            // key written as a BinaryWriter string, then the child's own serialized form.
            aWriter.Write((byte)JSONBinaryTag.Class);
            aWriter.Write(_nodeDict.Count);
            foreach (string key in _nodeDict.Keys) {
                aWriter.Write(key);
                _nodeDict[key].Serialize(aWriter);
            }
        }
    }
}
