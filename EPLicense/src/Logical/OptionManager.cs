/*
 * Reads and writes named string settings for the license plugin in a single config file under
 * SysPath\Config. Each getter or setter opens a CConfig on that file, performs one operation and
 * closes it, so nothing is cached and every read sees the file's current contents. Init must run
 * before any property is used, because it builds the file path.
 */
using com.obvolor.CALVORIX.EPLicense.InterfaceDef;

namespace com.obvolor.CALVORIX.EPLicense.Logical
{
	/// <summary>
	/// OptionManager 的摘要说明。
	/// </summary>
	public class OptionManager:IOptionManager
	{
		private IInitPara m_objPara=null;
		/// <summary>
		/// Holds just the file name until Init prefixes it with the config folder.
		/// </summary>
		private string m_strConfig = "EPLicenseSystemParameter";
		public void Init(IInitPara Para)
		{
			// Only the first Init takes effect; later calls with other parameters keep the
			// original path.
			if (m_objPara == null)
			{
				m_objPara = Para;
				m_strConfig = m_objPara.SysPath+"Config\\"+m_strConfig;
			}
		}



		private void RemoveString(string Key)
		{
			CConfig objConfig=new CConfig(m_strConfig);
			objConfig.Open();
			objConfig.RemoveProperty(Key);
			objConfig.Close();
		}


		/// <summary>
		/// A missing key and any failure both read as an empty string, so callers cannot tell them
		/// apart.
		/// </summary>
		private string GetString(string Key)
		{
			try
			{
				string strValue="";
				CConfig objConfig=new CConfig(m_strConfig);
				objConfig.Open();
				if(objConfig.HaveProPerty(Key))
				{
					strValue=objConfig.GetProperty(Key);
				}
				objConfig.Close();
				return strValue;
			}
			catch
			{
				return "";
			}
		}
		
		/// <summary>
		/// Unlike GetString, failures here propagate to the caller.
		/// </summary>
		private void SetString(string Key,string Value)
		{
			CConfig objConfig=new CConfig(m_strConfig);
			objConfig.Open();
			objConfig.SetProperty(Key,Value);
			objConfig.Close();
		}
		#region IOptionManager 成员


		public string DefaultDataIP
		{
			get
			{
				try
				{
					// An empty value causes a built-in default to be written and then returned as
					// read back; if writing fails, the same default is returned without being
					// stored.
					if(GetString("DefaultDataIP")!="")
                    {
						return GetString("DefaultDataIP");
					}
                    SetString("DefaultDataIP", "192.168.129.13");
                    return GetString("DefaultDataIP");
				}
				catch
				{
					return "192.168.129.13";
				}
			}
			set
			{
				SetString("DefaultDataIP",value);
			}
		}
		/// <summary>
		/// Each remaining property maps to a key of the same name, and an unset key reads as empty.
		/// </summary>
		public string CertDownloadInterval
		{
			get
			{
				return GetString("CertDownloadInterval");
			}
			set
			{
				SetString("CertDownloadInterval",value.ToString());
			}
		}

		public string CertLastDownloadDate
		{
			get
			{
				return GetString("CertLastDownloadDate");
			}
			set
			{
				SetString("CertLastDownloadDate",value.ToString());
			}
		}

		public string EarlyWarning
		{
			get
			{
				return GetString("EarlyWarning");
			}
			set
			{
				SetString("EarlyWarning",value.ToString());
			}
		}

		public string VerifySign
		{
			get
			{
				return GetString("VerifySign");
			}
			set
			{
				SetString("VerifySign",value.ToString());
			}
		}
		#endregion
	}
}
