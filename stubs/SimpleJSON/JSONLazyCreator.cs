// Stand-in for SimpleJSON's JSONLazyCreator: the node read for a missing key or index, added to its parent once written.
namespace SimpleJSON
{
	internal class JSONLazyCreator : JSONNode
	{
		private JSONNode m_Node;
		private string m_Key;

		public JSONLazyCreator(JSONNode aNode)
		{
			m_Node = aNode;
		}

		public JSONLazyCreator(JSONNode aNode, string aKey)
		{
			m_Node = aNode;
			m_Key = aKey;
		}

		private void Set(JSONNode aVal)
		{
			if (m_Key == null)
				m_Node.Add(aVal);
			else
				m_Node.Add(m_Key, aVal);
		}

		public override JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this); }
			set { JSONArray tmp = new JSONArray(); tmp.Add(value); Set(tmp); }
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { JSONClass tmp = new JSONClass(); tmp.Add(aKey, value); Set(tmp); }
		}

		public override string Value
		{
			get { return ""; }
			set { Set(new JSONData(value)); }
		}

		public override void Add(JSONNode aItem)
		{
			JSONArray tmp = new JSONArray();
			tmp.Add(aItem);
			Set(tmp);
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			JSONClass tmp = new JSONClass();
			tmp.Add(aKey, aItem);
			Set(tmp);
		}

		/// <summary>
		/// Reading a missing array or object gives an empty one and leaves the parent as it is.
		/// </summary>
		public override JSONArray AsArray { get { return new JSONArray(); } }
		public override JSONClass AsObject { get { return new JSONClass(); } }

		public override bool Equals(object obj)
		{
			return obj == null || ReferenceEquals(this, obj);
		}

		public override int GetHashCode() { return 0; }

		public override string ToString() { return ""; }
	}
}
