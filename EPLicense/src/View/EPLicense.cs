/*
 * Hosts the license module as a plugin and exposes permission checks to other modules. Initialize
 * builds the parameters from the host and loads the cached certificate text synchronously into the
 * static CertFactory.strCertInfo. It then clears isDownloadEnd and starts GetCertInfo on a
 * background thread, which fetches the certificate online and then raises isDownloadEnd. SubLogin
 * opens the main window with the same CertCenter, and that window keeps its buttons disabled until
 * the flag is set. HasRight and GetRightInfoByID re-initialize the shared CertCenter on every call
 * before answering.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Resources;
using System.Threading;
using System.Xml;
using com.obvolor.CALVORIX.PlugInterface;
using com.obvolor.CALVORIX.PluginBase;
using com.obvolor.CALVORIX.EPLicense.Data;
using com.obvolor.CALVORIX.EPLicense.Log;
using com.obvolor.CALVORIX.EPLicense.InterfaceDef;
using com.obvolor.CALVORIX.EPLicense.Logical;

namespace com.obvolor.CALVORIX.EPLicense.View
{
	/// <summary>
	/// EPLicense 的摘要说明。
	/// </summary>
	public sealed class EPLicense:ServicePluginBase,IEPLicense
	{
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Host handle stored by Initialize and passed to the main window.
		/// </summary>
		private IMainHandler CALVORIXService;
        private System.Threading.ManualResetEvent m_RetEvent;
        
		private IInitPara m_objPara = null;
		/// <summary>
		/// Shared with EPLicenseMainFrm, so EarlyWarningInfo and RefreshSign set on one side are
		/// seen on the other.
		/// </summary>
		private CertCenter m_objCertCenter = new CertCenter();
        /// <summary>
        /// Used for the startup load and the background download; CertCenter holds a factory of its
        /// own.
        /// </summary>
        private CertFactory m_objCertFactory = new CertFactory();
		public EPLicense()
		{
			///
			/// Windows 窗体设计器支持所必需的
			///
			InitializeComponent();
			///
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

        #region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			ResourceManager resources 
				= new ResourceManager(typeof(EPLicense));
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "EPLicense";
			this.Text = "Form1";
		}
		#endregion


        [STAThread]
		static void Main() 
		{
            // Starts the form as a standalone application; Initialize is not called on this path,
            // so m_objPara stays null.
            System.Windows.Forms.Application.Run(new EPLicense());
		}

 
		public override int SubLogin(string logName, string password)
		{
			// The window shares m_objCertCenter and needs m_objPara, so Initialize must have run
			// first.
			EPLicenseMainFrm objFrm=new EPLicenseMainFrm(this.CALVORIXService,m_objCertCenter);
			objFrm.Init(m_objPara);
			objFrm.ShowDialog();
			return 0;
		}

        

		public override ProductInfo GetVersions()
		{
			//证书管理特殊处理 采用插件的方式集成
			ProductInfo objPi=new ProductInfo();
			ArrayList            arraylistInfo=new ArrayList();
			objPi.ID="EPLicense";
			objPi.Name="许可证管理";
			objPi.Ver="1.0";
			objPi.Type="false";
			objPi.LUPTime = "2005-02-21";
			

			try
			{
				string pluginFolder="";
				string exeAssembly=Assembly.GetEntryAssembly().Location;
				int pos=exeAssembly.LastIndexOf(Path.DirectorySeparatorChar);
				// The DLLs are read from Plugin\EPLicense\ beside the entry executable. With no
				// separator in the path, the folder stays empty and a relative path is used.
				if(pos!=-1)	pluginFolder= exeAssembly.Substring(0,pos)+"\\Plugin\\EPLicense\\";
				//取类库版本信息
				string[] ArrayUnitName=new string[2]{"EPLicense","com.obvolor.CALVORIX.EPLicense.InterfaceDef"};
				string[] ArrayDisplayName=new string[2]{"EPLicense","InterfaceDef"};
				for(int i=0;i<ArrayUnitName.Length;i++)
				{
				
					string UnitName=ArrayUnitName[i];
					string DisplayName = ArrayDisplayName[i];
					UnitInfo objUi=new UnitInfo();
					objUi.Name		=DisplayName;
					// Reads version metadata without loading the assembly. A missing file throws,
					// and the catch then returns the info gathered so far, possibly without
					// UnitList.
					AssemblyName an=AssemblyName.GetAssemblyName(pluginFolder+UnitName+".dll");
					FileInfo finfo=new FileInfo(pluginFolder+UnitName+".dll");
					objUi.Ver =an.Version.ToString();
					objUi.LUPDate =finfo.LastWriteTime.ToShortDateString();
					// The product version comes from the EPLicense library and replaces the fixed
					// value set above.
					if(UnitName=="EPLicense")
					{
						objPi.Ver=objUi.Ver;
					}
					arraylistInfo.Add(objUi);

				}
				objPi.UnitList=arraylistInfo;
				return objPi;
			}
			catch
			{
				return objPi;
			}
		}

		public override void PUpdate()
		{

		}

		public override PluginInfo GetPluginInfo()
		{
			//添加系统管理插件名
			PluginInfo PInfo=new PluginInfo();
			PInfo.Name="EPLicense";
			try
			{
				string pluginFolder="";
				string exeAssembly=Assembly.GetEntryAssembly().Location;
				int pos=exeAssembly.LastIndexOf(Path.DirectorySeparatorChar);
				if(pos!=-1)	pluginFolder= exeAssembly.Substring(0,pos)+"\\Plugin\\EPLicense\\";
					
				// Both branches set the form's own icon.
				PInfo.PlugIcon=this.Icon;
			}
			catch
			{
				PInfo.PlugIcon=this.Icon;			
			}
			PInfo.TypeName="许可证管理";
			return PInfo;
		}


        public override void Initialize(IMainHandler imhandler)
		{
			CALVORIXService=imhandler;

			    Para param = new Para();
			  // SysPath is the plugin folder reported by the host, and CertCenter and
			  // OptionManager append "Cert\" and "Config\" to it directly.
			  param.Init(CALVORIXService.GetCALVORIXUserInfo().GetPlugInSysPath("EPLicense"),CALVORIXService.GetCALVORIXUserInfo().UserID);
                m_objPara = param;
                m_objCertCenter.EarlyWarningInfo = "";
                m_objCertFactory.InitCertKey(m_objPara);
                // Synchronous load of the certificate text; CertCenter.GetRights reads this static
                // copy on every reload that is not a manual update.
                CertFactory.strCertInfo = m_objCertFactory.GetCertByUserID(m_objPara.UserID, m_objPara);
                // Cleared before the thread starts, so the main window's ControlEnable waits for
                // this download.
                CertFactory.isDownloadEnd = false;
                Thread thrGetCertInfo = new Thread(new ThreadStart(GetCertInfo));
                thrGetCertInfo.Start();
		}


		public override Control GetToolControl()
		{
			return null;
		}

		public override void UnInitialize()
		{

		}


		public override bool IsAutoStartup
		{
			get
			{
				// Always reports auto-start; a value given to the setter reaches the base but does
				// not change this getter.
				return true;
			}
			set
			{
				base.IsAutoStartup = value;
			}
		}
		#region IEPLicense 成员
		//检验操作权限-在其他模块访问-供外部调用
		public bool HasRight(string RightID)
		{
			// Reloads the rights before each check.
			m_objCertCenter.Init(m_objPara);
			return m_objCertCenter.HasRight(RightID);
		}
		public ArrayList GetRightInfoByID(string RightID)
		{
			m_objCertCenter.Init(m_objPara);
			// HasRight initializes again, so only unexpired rights are described; the others give
			// null.
			if(HasRight(RightID))
			{
				return m_objCertCenter.GetRightInfoByID(RightID);
			}
			else
			{
				return null;
			}
		}
		#endregion

        //本类方法
        //调用联网方法
        private void GetCertInfo()
        {
            RightCollection objCol = new RightCollection();
            // Online fetch, running on the background thread started by Initialize.
            string strCertString = m_objCertFactory.GetCertByUserIDOnLine(m_objPara.UserID, true, m_objPara);
            // Raised as soon as the download call returns and before parsing, so the main window's
            // buttons are enabled even when the result is empty or malformed.
            if (CertFactory.isDownloadEnd == false)
            {
                CertFactory.isDownloadEnd = true;
            }
            
            if (strCertString == "")
            {
                return ;
            }
            try
            {
                XmlDocument objDoc = new XmlDocument();
                objDoc.XmlResolver = null;
                objDoc.LoadXml(strCertString);
                XmlElement objRoot = objDoc.DocumentElement;
                XmlNodeList objList = objRoot.SelectNodes("Cert");
                foreach (XmlElement objNode in objList)
                {
                    RightData objData = new RightData();
                    XmlElement tempNode;
                    tempNode = (XmlElement)objNode.SelectSingleNode("AccessLevel");
                    objData.RightAccessLevel = tempNode.InnerText;
                    tempNode = (XmlElement)objNode.SelectSingleNode("EDate");
                    objData.RightExpDate = tempNode.InnerText;
                    tempNode = (XmlElement)objNode.SelectSingleNode("RightID");
                    objData.RightID = tempNode.InnerText;
                    tempNode = (XmlElement)objNode.SelectSingleNode("RightMemo");
                    objData.RightMemo = tempNode.InnerText;
                    tempNode = (XmlElement)objNode.SelectSingleNode("RightName");
                    objData.RightName = tempNode.InnerText;
                    objCol.Add(objData);
                    try
                    {
                        // Warnings are added only when the option reads "true" and the main window
                        // is not in the middle of a list refresh.
                        if (m_objCertCenter.IsEarlyWarning(m_objPara) && m_objCertCenter.RefreshSign != true)
                        {
                            string strRightExpDate = objData.RightExpDate;
                            strRightExpDate = strRightExpDate.Insert(4, "-");
                            strRightExpDate = strRightExpDate.Insert(7, "-");
                            DateTime expDate = Convert.ToDateTime(strRightExpDate);
                            DateTime infoDate = System.DateTime.Now;
                            // Strips the time, so a moment this afternoon becomes today at 00:00
                            // and the 30-day window counts from midnight: with today as D, an
                            // expiry on D+30 warns and one on D+31 does not.
                            infoDate = Convert.ToDateTime(infoDate.ToString("yyyy-MM-dd"));
                            if (expDate.CompareTo(infoDate.AddDays(30)) <= 0)
                            {
                                m_objCertCenter.EarlyWarningInfo += "许可证：" + objData.RightName + "有效期不足30天！\r\n";
                            }
                        }
                    }
                    catch
                    {
                    }

                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("许可证文件不完整！");
            }
            // The collected warnings are shown once, from this background thread.
            if (m_objCertCenter.EarlyWarningInfo != "")
            {
                System.Windows.Forms.MessageBox.Show(m_objCertCenter.EarlyWarningInfo);
            }
        }
        


		/// <summary>
		/// 参数类
		/// </summary>
		private class Para:IInitPara
		{ 
			#region IInitPara 成员

			public string SysPath
			{
				get
				{
					return m_strPath;
				}
			}
			public string UserID
			{
				get
				{
					return m_strID;
				}
			}

			#endregion

			/// <summary>
			/// Sets both values once; Para has no setters, so the parameters stay fixed after
			/// Initialize.
			/// </summary>
			public void Init(string Path,string ID)
			{
				m_strPath=Path;
				m_strID=ID;
			}

			private string m_strPath="";
			private string m_strID="";
		}
	}
}
