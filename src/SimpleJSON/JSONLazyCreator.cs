namespace SimpleJSON {

    /// <summary>
    /// Stands for a key or index that is not there. It compares equal to null, reads as an empty
    /// value (so 0, false, or null as a string), and an assignment through it creates the missing
    /// object or array in its parent.
    /// </summary>
    public class JSONLazyCreator : JSONNode {

        private readonly JSONNode _node;
        private readonly string _key;

        public JSONLazyCreator(JSONNode aNode) {
            _node = aNode;
            _key = null;
        }

        public JSONLazyCreator(JSONNode aNode, string aKey) {
            _node = aNode;
            _key = aKey;
        }

        private void Set(JSONNode aVal) {
            if (_key == null) {
                _node.Add(null, aVal);
            } else {
                _node[_key] = aVal;
            }
        }

        public override JSONNode this[int aIndex] {
            get { return new JSONLazyCreator(this); }
            set {
                JSONArray array = new JSONArray();
                array.Add(null, value);
                Set(array);
            }
        }

        public override JSONNode this[string aKey] {
            get { return new JSONLazyCreator(this, aKey); }
            set {
                JSONClass obj = new JSONClass();
                obj.Add(aKey, value);
                Set(obj);
            }
        }

        public override void Add(string aKey, JSONNode aItem) {
            JSONClass obj = new JSONClass();
            obj.Add(aKey, aItem);
            Set(obj);
        }

        public override bool Equals(object obj) {
            return obj == null || ReferenceEquals(this, obj);
        }

        public override int GetHashCode() {
            return 0;
        }

        public override string ToString() {
            return "";
        }

        public override string ToString(string aPrefix) {
            return "";
        }
    }
}
