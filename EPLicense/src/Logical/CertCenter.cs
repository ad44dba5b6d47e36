/*
 * Loads the current user's license rights from certificate XML and answers permission queries
 * against them. Init stores the parameters, initializes a CertFactory and parses the rights into a
 * cached RightCollection. HasRight and GetRightInfoByID read that cache, while GetRightDataInfo
 * reloads it first. Two static CertFactory fields decide where the XML comes from:
 * manualDownloadSign selects an online fetch, and otherwise the text cached in strCertInfo is
 * used. EarlyWarningInfo and RefreshSign are public fields shared with the plugin's background
 * download thread and with the main window.
 */
using System;
using com.obvolor.CALVORIX.EPLicense.Log;
using com.obvolor.CALVORIX.EPLicense.InterfaceDef;
using System.Collections;
using System.Xml;
using System.Windows.Forms;
using com.obvolor.CALVORIX.EPLicense.Data;


namespace com.obvolor.CALVORIX.EPLicense.Logical
{
	public class CertCenter :IEPLicense
	{
		#region IEPLicense 成员
		/// <summary>
		/// Every call resets RefreshSign and re-parses the rights, so callers that run Init before
		/// each query, as EPLicense.HasRight does, re-read the certificate text every time.
		/// </summary>
		public void Init(IInitPara Para)
		{
            RefreshSign = false;
			m_objPara = Para;
			m_objCert.Init(m_objPara);			
			m_objRightCollection = GetRights();
		}
        /// <summary>
        /// Returns the text before the first underscore, e.g. "A_B.Cer" gives "A"; a name without
        /// underscores is returned whole.
        /// </summary>
        private string GetEPCFIDFromCertFileName(string FileName)
        {
            string[] arrayEPCFID = FileName.Split('_');
            return arrayEPCFID[0];
        }

        private string GetFileNameFromFullName(string FullName)
        {
            string strFileName = "";
            int nPos = FullName.LastIndexOf("\\");
            if (nPos != -1)
            {
                strFileName = FullName.Substring(nPos + 1);
            }
            return strFileName;
        }
		private RightCollection GetRights()
		{
            // Warning text is cleared on every reload.
            EarlyWarningInfo = "";
			RightCollection objCol = new RightCollection();

            string strCertString = "";
            // manualDownloadSign is set only around the update button's Init call; all other loads
            // use the text cached by EPLicense.Initialize.
            if (CertFactory.manualDownloadSign == true)
            {
                strCertString = m_objCert.GetCertByUserIDOnLine(m_objPara.UserID);
            }
            else
            {
                strCertString = CertFactory.strCertInfo;
            }
            
            // Empty text gives an empty collection, so HasRight then returns false for every ID.
            if (strCertString == "")
			{
				return objCol;
			}
			try
			{
				XmlDocument objDoc=new XmlDocument();
				// With no resolver, DTD or entity references are not fetched from outside.
				objDoc.XmlResolver = null;
				objDoc.LoadXml(strCertString);
				XmlElement objRoot=objDoc.DocumentElement;
				// Only direct Cert children of the root are read; each must carry AccessLevel,
				// EDate, RightID, RightMemo and RightName.
				XmlNodeList objList=objRoot.SelectNodes("Cert");
				foreach(XmlElement objNode in objList)
				{
					RightData objData = new RightData();
					XmlElement tempNode;
					// A missing child makes SelectSingleNode return null and InnerText throw; the
					// catch then reports an incomplete file, and the entries added before the
					// failure are still returned.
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
				}
			}
			catch(Exception objE)
			{
				MessageBox.Show("许可证文件不完整！");
			}
            if (EarlyWarningInfo != "")
            {
                System.Windows.Forms.MessageBox.Show(EarlyWarningInfo);
            }
			return objCol;
		}

		/// <summary>
		/// Stores the certificate as &lt;UserID&gt;.Cer under SysPath\Cert: the folder is created
		/// when absent, the file is imported when it does not exist and updated otherwise. The
		/// cached rights are not reloaded here; the caller's RefreshList does that.
		/// </summary>
		public bool ImportCert(string CertPath)
		{
            if (System.IO.Directory.Exists(m_objPara.SysPath + @"Cert\"))
            {
                if (!System.IO.File.Exists(m_objPara.SysPath + @"Cert\" + m_objPara.UserID + ".Cer"))
                {
                    return m_objCert.ImportCert(CertPath);
                }
                else
                {
                    return m_objCert.UpdateCert(CertPath);
                }
            }
            else
            {
                System.IO.Directory.CreateDirectory(m_objPara.SysPath + @"Cert\");
                return m_objCert.ImportCert(CertPath);
            }
		}


		public bool HasRight(string RightID)
		{
            try
            {
                // One captured instant serves every comparison in this call.
                CALVORIXRealTime objCALVORIXRealTime = new CALVORIXRealTime();
                objCALVORIXRealTime.Init();

                foreach (RightData obj in m_objRightCollection)
                {
                    // EDate is expected as eight digits in yyyyMMdd order, so "12345678" becomes
                    // "1234-5678" and then "1234-56-78". Each entry is reformatted before its ID
                    // is checked, so an entry too short for Insert ends the search in the catch
                    // with false.
                    string strRightExpDate = obj.RightExpDate;
                    strRightExpDate = strRightExpDate.Insert(4, "-");
                    strRightExpDate = strRightExpDate.Insert(7, "-");
                    // The first entry with a matching ID decides; later duplicates are ignored.
                    if (obj.RightID == RightID)
                    {
                        // The date parses to midnight and the comparison is strict, so a right
                        // stops being granted from the start of its expiry day.
                        if (Convert.ToDateTime(strRightExpDate) > objCALVORIXRealTime.RealTime)
                        {
                            return true;
                        }
                        else
                        {
                            return false;   //超过有效期
                        }
                    }
                }
                return false;   //找不到的权限
            }
            catch (Exception ex)
            {
                // Any exception, including a bad date, counts as no right.
                return false;
            }
		}


		//与View交互时，两个属性必须是string类型
		public ArrayList GetRightDataInfo()
		{

            // Replaces the cache that HasRight uses, so a view refresh also changes permission
            // answers.
            m_objRightCollection = GetRights();     //刷新许可证列表
			ArrayList objArray = new ArrayList();
			for(int i = 0; i < m_objRightCollection.Count; i++)
			{
				RightData obj = m_objRightCollection[i] as RightData;
                string strRightExpDate = obj.RightExpDate;
                strRightExpDate = strRightExpDate.Insert(4, "-");
                strRightExpDate = strRightExpDate.Insert(7, "-");
				// Column order matches the list view: name, memo, formatted expiry. A malformed
				// date here propagates to the caller.
				string[] strInfo = new string[]{obj.RightName, obj.RightMemo, strRightExpDate };
				objArray.Add(strInfo);
			}			
            
            return objArray;
		}
		/// <summary>
		/// Searches the cached collection without reloading. On a match it returns a one-item list
		/// holding ID, name, memo, access level and formatted date, and it returns null, not an
		/// empty list, when no entry matches.
		/// </summary>
		public ArrayList GetRightInfoByID(string RightID)
		{
			ArrayList objArray = new ArrayList();
			foreach(RightData objRight in m_objRightCollection)
			{
				if(objRight.RightID==RightID)
				{
					RightData objData=m_objRightCollection.GetRightDataByID(RightID);
                    string strRightExpDate = objData.RightExpDate;
                    strRightExpDate = strRightExpDate.Insert(4, "-");
                    strRightExpDate = strRightExpDate.Insert(7, "-");
					string[] strInfo = new string[]{ objData.RightID, objData.RightName, objData.RightMemo, objData.RightAccessLevel, strRightExpDate};
					objArray.Add(strInfo);
					return objArray;
				}
			}
			return null;
		}

		public bool IsEarlyWarning()
		{
			// A new OptionManager is built on each call, so the setting is re-read from the config
			// file; only the exact string "true" enables warnings.
			OptionManager om =new OptionManager();
			om.Init(m_objPara);
			if(om.EarlyWarning=="true")
			{
				return true;
			}
			else
			{
				return false;
			}
		}


		/// <summary>
		/// Same check using the given parameters, for callers such as the download thread that hold
		/// their own.
		/// </summary>
		public bool IsEarlyWarning(IInitPara Para)
		{
			OptionManager om =new OptionManager();
			om.Init(Para);
			if(om.EarlyWarning=="true")
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion


		/// <summary>
		/// Fetches certificate text and is initialized by every Init.
		/// </summary>
		private CertFactory m_objCert=new CertFactory();
		private RightCollection m_objRightCollection =new RightCollection();
		private IInitPara m_objPara=null;
        /// <summary>
        /// Holds the instant captured at construction or by the last Init; RealTime returns that
        /// stored value rather than the current time.
        /// </summary>
        private class CALVORIXRealTime
        {
            public DateTime RealTime
            {
                get
                {
                    return m_dateRealTime;
                }
            }
            public void Init()
            {
                m_dateRealTime = DateTime.Now;
            }

            private DateTime m_dateRealTime = DateTime.Now;
        }
        /// <summary>
        /// The download thread in EPLicense appends to this for rights close to expiry; GetRights
        /// clears it.
        /// </summary>
        public string EarlyWarningInfo = "";
        /// <summary>
        /// True while the main window refreshes its list, and the download thread adds no warnings
        /// while it is set. Init resets it to false.
        /// </summary>
        public bool RefreshSign = false;
	}
}
