/*
 * Collects RightData entries in an untyped list and looks one up by its RightID. RightData carries
 * a right's ID, name, memo, expiry and access level, all as strings.
 */
using System.Collections;

namespace com.obvolor.CALVORIX.EPLicense.InterfaceDef
{
	public class RightCollection : System.Collections.ArrayList
	{
		public  RightCollection()
		{
		}

		/// <summary>
		/// Returns the first entry whose ID is equal, or null when none matches. An element that is
		/// not RightData makes the cast in foreach throw, and that also yields null.
		/// </summary>
		public RightData GetRightDataByID(string ID)
		{ 
			try
			{
				foreach (RightData objChild in this)
				{
					if (objChild.RightID == ID)
					{
						return objChild;
					}
				}
				return null;
			}
			catch
			{
				return null;
			}
		}

	}
	public class RightData
	{
		public RightData()
		{
		}
		private string m_strRightID;
		public string RightID
		{
			set{m_strRightID=value;}
			get{return m_strRightID;}
		}

		private string m_strRightMemo;
		public string RightMemo
		{
			set{m_strRightMemo=value;}
			get{return m_strRightMemo;}
		}

		private string m_strRightExpDate;
		public string RightExpDate
		{
			set{m_strRightExpDate=value;}
			get{return m_strRightExpDate;}
		}

		private string m_strRightName;
		public string RightName
		{
			set{m_strRightName=value;}
			get{return m_strRightName;}
		}

		private string m_strAccessLevel;
		public string RightAccessLevel
		{
			set{m_strAccessLevel=value;}
			get{return m_strAccessLevel;}
		}

	}



}
