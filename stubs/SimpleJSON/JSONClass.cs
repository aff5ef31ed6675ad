// Stand-in for SimpleJSON's JSONClass: a JSON object keyed by string, in insertion order.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SimpleJSON
{
	public class JSONClass : JSONNode, IEnumerable
	{
		private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode node;
				if (m_Dict.TryGetValue(aKey, out node))
					return node;
				return new JSONLazyCreator(this, aKey);
			}
			set { m_Dict[aKey] = value; }
		}

		public override JSONNode this[int aIndex]
		{
			get
			{
				if (aIndex < 0 || aIndex >= m_Dict.Count)
					return null;
				return m_Dict.ElementAt(aIndex).Value;
			}
		}

		public override int Count
		{
			get { return m_Dict.Count; }
		}

		/// <summary>
		/// An item added without a key is stored under a fresh unique key.
		/// </summary>
		public override void Add(string aKey, JSONNode aItem)
		{
			if (string.IsNullOrEmpty(aKey))
				aKey = System.Guid.NewGuid().ToString();
			m_Dict[aKey] = aItem;
		}

		public IEnumerator GetEnumerator()
		{
			foreach (KeyValuePair<string, JSONNode> N in m_Dict)
				yield return N;
		}

		public override string ToString()
		{
			return "{" + string.Join(", ", m_Dict.Select(N => "\"" + Escape(N.Key) + "\":" + N.Value.ToString()).ToArray()) + "}";
		}
	}
}
