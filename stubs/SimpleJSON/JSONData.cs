// Stand-in for SimpleJSON's JSONData: a scalar held as text and written quoted.
namespace SimpleJSON
{
	public class JSONData : JSONNode
	{
		private string m_Data;

		public JSONData(string aData)
		{
			m_Data = aData;
		}

		public override string Value
		{
			get { return m_Data; }
			set { m_Data = value; }
		}

		public override string ToString()
		{
			return "\"" + Escape(m_Data) + "\"";
		}
	}
}
