/*
 * Keeps ConfigItem objects in an untyped list that XmlSerializer can handle.
 */
using System.Collections;
using System.Xml.Serialization;

namespace com.obvolor.CALVORIX.EPLicense.InterfaceDef
{
	[XmlInclude(typeof(ConfigItem))]
	public class ConfigCollection : ArrayList
	{
		public void RemoveItem(ConfigItem obj)
		{
			foreach(ConfigItem objChild in this)
			{
				if (objChild.ConfigValue == obj.ConfigValue)
				{
					// Only the first match is removed, and returning at once stops the enumeration
					// from going on over the changed list.
					this.Remove(objChild);
					return;
				}
			}
		}
	}
}
