// Stand-in for the host program's plug-in interface assembly (namespaces com.obvolor.CALVORIX.PlugInterface
// and com.obvolor.CALVORIX.PluginBase): only the types and members that EPLicense uses, as plain data and
// empty bodies. The host's own behaviour is not rebuilt here; stubs/Host does the host's part.
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace com.obvolor.CALVORIX.PlugInterface
{
	/// <summary>
	/// What the host hands to a plug-in in Initialize.
	/// </summary>
	public interface IMainHandler
	{
		ICALVORIXUserInfo GetCALVORIXUserInfo();
	}

	/// <summary>
	/// The logged-in user, and the folder the host gives each plug-in.
	/// </summary>
	public interface ICALVORIXUserInfo
	{
		string UserID { get; }
		string GetPlugInSysPath(string PlugInName);
	}

	public class ProductInfo
	{
		public string ID;
		public string Name;
		public string Ver;
		public string Type;
		public string LUPTime;
		public ArrayList UnitList;
	}

	public class UnitInfo
	{
		public string Name;
		public string Ver;
		public string LUPDate;
	}

	public class PluginInfo
	{
		public string Name;
		public Icon PlugIcon;
		public string TypeName;
	}
}

namespace com.obvolor.CALVORIX.PluginBase
{
	using com.obvolor.CALVORIX.PlugInterface;

	/// <summary>
	/// Base form of a service plug-in; the host calls these members.
	/// </summary>
	public class ServicePluginBase : Form
	{
		private bool m_bIsAutoStartup;

		public virtual int SubLogin(string logName, string password) { return 0; }
		public virtual ProductInfo GetVersions() { return null; }
		public virtual void PUpdate() { }
		public virtual PluginInfo GetPluginInfo() { return null; }
		public virtual void Initialize(IMainHandler imhandler) { }
		public virtual Control GetToolControl() { return null; }
		public virtual void UnInitialize() { }

		public virtual bool IsAutoStartup
		{
			get { return m_bIsAutoStartup; }
			set { m_bIsAutoStartup = value; }
		}
	}
}
