/*
 * Holds one string setting value; the public parameterless constructor lets XmlSerializer create
 * it.
 */
using System.Xml.Serialization;

namespace com.obvolor.CALVORIX.EPLicense.InterfaceDef
{
	public class ConfigItem
	{
		public ConfigItem()
		{
		}
		private string m_strValue;
		public string ConfigValue
		{ 
			get{return m_strValue;}
			set{m_strValue = value;}
		}
	}
}
