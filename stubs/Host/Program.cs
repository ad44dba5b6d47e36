// Host example: stands in for the host program that loads the EPLicense plug-in. It does the host's part and no
// more: it hands the plug-in the user and its folder, calls Initialize, runs one command, then UnInitialize.
//   Host.exe <UserID> manage | hasright ID... | versions | info
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using com.obvolor.CALVORIX.EPLicense.InterfaceDef;
using com.obvolor.CALVORIX.PlugInterface;
using com.obvolor.CALVORIX.PluginBase;

namespace Host
{
	public class Program : IMainHandler, ICALVORIXUserInfo
	{
		private string m_strUserID;

		public string UserID
		{
			get { return m_strUserID; }
		}

		public ICALVORIXUserInfo GetCALVORIXUserInfo()
		{
			return this;
		}

		public string GetPlugInSysPath(string PlugInName)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugin", PlugInName) + Path.DirectorySeparatorChar;
		}

		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: Host.exe <UserID> manage | hasright ID... | versions | info");
				return 2;
			}
			Program objHost = new Program();
			objHost.m_strUserID = args[0];
			Assembly objAssembly = Assembly.LoadFrom(objHost.GetPlugInSysPath("EPLicense") + "EPLicense.dll");
			ServicePluginBase objPlugin = null;
			foreach (Type objType in objAssembly.GetTypes())
			{
				if (typeof(ServicePluginBase).IsAssignableFrom(objType))
					objPlugin = (ServicePluginBase)Activator.CreateInstance(objType);
			}
			objPlugin.Initialize(objHost);
			switch (args[1])
			{
				case "manage":
					objPlugin.SubLogin("", "");
					break;
				case "hasright":
					IEPLicense objLicense = (IEPLicense)objPlugin;
					for (int i = 2; i < args.Length; i++)
					{
						ArrayList objInfo = objLicense.GetRightInfoByID(args[i]);
						Console.WriteLine("{0}: HasRight={1} GetRightInfoByID={2}", args[i], objLicense.HasRight(args[i]),
							objInfo == null ? "null" : string.Join(",", (string[])objInfo[0]));
					}
					break;
				case "versions":
					ProductInfo objProduct = objPlugin.GetVersions();
					Console.WriteLine("ID={0} Name={1} Ver={2} Type={3} LUPTime={4}", objProduct.ID, objProduct.Name, objProduct.Ver, objProduct.Type, objProduct.LUPTime);
					if (objProduct.UnitList != null)
					{
						foreach (UnitInfo objUnit in objProduct.UnitList)
							Console.WriteLine("  {0} {1} {2}", objUnit.Name, objUnit.Ver, objUnit.LUPDate);
					}
					break;
				case "info":
					PluginInfo objPluginInfo = objPlugin.GetPluginInfo();
					Console.WriteLine("Name={0} TypeName={1} PlugIcon={2}", objPluginInfo.Name, objPluginInfo.TypeName,
						objPluginInfo.PlugIcon == null ? "null" : objPluginInfo.PlugIcon.Width + "x" + objPluginInfo.PlugIcon.Height);
					break;
				default:
					Console.Error.WriteLine("unknown command: " + args[1]);
					break;
			}
			objPlugin.UnInitialize();
			return 0;
		}
	}
}
