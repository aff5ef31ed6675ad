/*
 * Holds an ordered list of JSON nodes as an array. It reads by index, appends on out-of-range or
 * keyed writes, and renders text in compact or indented form. Its binary form is an array tag, the
 * element count, then each element in order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace SimpleJSON
{	
	public class JSONArray : JSONNode, IEnumerable
	{	
		private List<JSONNode> m_List = new List<JSONNode>();

		public override JSONNode this[int aIndex]
		{ 
			get
			{ 
				// An out-of-range read returns a new JSONLazyCreator tied to this array instead of
				// throwing.
				if (aIndex < 0 || aIndex >= m_List.Count)
					return new JSONLazyCreator(this);
				return m_List[aIndex];
			}
			set
			{ 
				// Any out-of-range index appends: setting index 5 on a two-item list stores the
				// value at index 2.
				if (aIndex < 0 || aIndex >= m_List.Count)
					m_List.Add(value);
				else
					m_List[aIndex] = value;
			}
		}

		/// <summary>
		/// Keys are ignored, and a keyed write appends.
		/// </summary>
		public override JSONNode this[string aKey]
		{ 
			get{ return new JSONLazyCreator(this);}
			set{ m_List.Add(value); }
		}

		public override int Count
		{
			get{ return m_List.Count; }
		}
			
		public override void Add(string aKey, JSONNode aItem)
		{
			m_List.Add(aItem);
		}	
		
		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_List.Count)
				return null;
			JSONNode tmp = m_List[aIndex];
			m_List.RemoveAt(aIndex);
			return tmp;
		}

		public override JSONNode Remove(JSONNode aNode)
		{
			m_List.Remove(aNode);
			return aNode;
		}
				
		public override IEnumerable<JSONNode> Childs { get {
			foreach(JSONNode N in m_List)
				yield return N;
		}}
			
		public IEnumerator GetEnumerator()
		{ 
			foreach (JSONNode N in m_List)
				yield return N; 
		}

		
		public override string ToString()
		{
			string tmp = "[ ";
			foreach (JSONNode N in m_List)
			{
				// The text starts as "[ ", which is 2 characters long, so only items after the
				// first get a comma.
				if (tmp.Length > 2)
					tmp += ", ";
				tmp += N.ToString();
			}
			tmp += " ]";
			return tmp;
		}
		
		public override string ToString(string aPrefix)
		{
			string tmp = "[ ";
			foreach (JSONNode N in m_List)
			{
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + aPrefix + "   ";
				tmp += N.ToString(aPrefix+"   ");
			}
			tmp += "\n" + aPrefix + "]";
			return tmp;
		}
		
		public override void Serialize (System.IO.BinaryWriter aWriter)
		{
			aWriter.Write((byte)JSONBinaryTag.Array);
			aWriter.Write(m_List.Count);
			for(int i = 0; i < m_List.Count; i++)
			{
				m_List[i].Serialize(aWriter);
			}
		}
	}
}
