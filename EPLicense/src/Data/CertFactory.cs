/*
 * Manages a per-user license file at SysPath + Cert\<EPCFID>.Cer: it reads the file, checks its
 * signature and content, downloads a fresh copy from a web service, and imports or overwrites it
 * from a chosen file. Init or InitCertKey must run first. They open the signing-engine session,
 * set the key used for verification and set m_bCertIsOK, which the read, check, import and update
 * paths test before doing anything. A read wraps the file text in a root element, and CheckValid
 * verifies the license element against the sign element. It then decodes the license and stores
 * NextInterval and the Cert_List XML in fields that the GetCertByUserID methods return. Download
 * decisions compare the last download date plus NextInterval days with today, and the static
 * strCertInfo caches the last downloaded list across instances.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using SAFEENGINECOMLib;
using com.obvolor.CALVORIX.EPLicense.InterfaceDef;
using com.obvolor.CALVORIX.EPLicense.Log;
using com.obvolor.CALVORIX.EPLicense.Logical;
using com.obvolor.CALVORIX.EPLicense.WebReference;

namespace com.obvolor.CALVORIX.EPLicense.Data
{
    /// <summary>
    /// 许可证工厂类
    /// 负责许可证的读取、验签、下载、导入与更新
    /// </summary>
    public class CertFactory
    {
        /// <summary>
        /// Copied from the parameters' UserID in Init; InitCertKey leaves it unset.
        /// </summary>
        public string CurrentUserID;
        public string CALVORIXDate;
        public bool HasCert;

        /// <summary>
        /// Value that the Flag element of Cert_Head must equal for CheckValid to accept a license.
        /// </summary>
        private static readonly string CALVORIXTag = "EP";
        /// <summary>
        /// When true, the single-argument IsDownloadCert asks for a download regardless of dates or
        /// cache; the three-argument overload never reads it.
        /// </summary>
        public static bool manualDownloadSign = false;
        /// <summary>
        /// Set back to true by the three-argument online download after a failed service call and
        /// after a completed download; volatile so reads on other threads see the latest write.
        /// </summary>
        public static volatile bool isDownloadEnd = true;
        /// <summary>
        /// Static cache of the Cert_List XML from the last online download; the download checks
        /// hand it back instead of downloading while it is non-empty and the interval has not
        /// passed.
        /// </summary>
        public static string strCertInfo = "";
        /// <summary>
        /// Key text passed to SEH_VerifySignData; empty until Init or InitCertKey sets it.
        /// </summary>
        private string PubKey = "";
        /// <summary>
        /// Set true by Init or InitCertKey; while false, GetCertString returns an empty string,
        /// both CheckValid overloads return false, and ImportCert and UpdateCert return false.
        /// </summary>
        private bool m_bCertIsOK = false;
        /// <summary>
        /// Result of the last CheckValid that got past its empty-input test, read by
        /// GetCertByUserID right after a passing check.
        /// </summary>
        private bool m_bCheckOK = false;
        /// <summary>
        /// Created with the instance; the session is opened in Init or InitCertKey and cleared in
        /// the finalizer.
        /// </summary>
        private SafeEngineCtl m_objSafeEngineCtl = new SafeEngineCtlClass();
        /// <summary>
        /// Null until Init, so the methods that read SysPath or UserID from it need Init and not
        /// only InitCertKey.
        /// </summary>
        private IInitPara m_objPara = null;
        /// <summary>
        /// Day count, as text from the license's Cert_Head, that a download stays current; parsed
        /// with double.Parse in the download checks, and an empty value forces a download.
        /// </summary>
        private string NextInterval = "";
        /// <summary>
        /// Cert_List XML from the last license that passed CheckValid; a later failing check does
        /// not clear it.
        /// </summary>
        private string m_strCertList = "";

        /// <summary>
        /// Clears the engine session when the object is collected; errors are swallowed because an
        /// exception escaping a finalizer would terminate the process.
        /// </summary>
        ~CertFactory()
        {
            try
            {
                m_objSafeEngineCtl.SEH_ClearSession();
            }
            catch
            { }
        }

        /// <summary>
        /// 初始化证书引擎会话
        /// </summary>
        /// <param name="Para">初始化参数</param>
        public void Init(IInitPara Para)
        {
            m_objPara = Para;
            CurrentUserID = m_objPara.UserID;
            // Opens the engine session with the chain file CertChain.spc from SysPath; SysPath is
            // joined with no separator, so it must end with one, as it must for every Cert\ path
            // in this class.
            m_objSafeEngineCtl.SEH_InitialSession(2, "", "", 0, 2, m_objPara.SysPath + "CertChain.spc", "");
            // Fixed base64 key text handed to every later signature check in CheckValid.
            PubKey = "MIIEwzCCBCygAwIBAgIEAQO7GTANBgkqhkiG9w0BAQQFADAgMQ4wDAYDVQQKEwVTSEVDQTEOMAwGA1UEAxMFU0hFQ0EwHhcNMDMwOTI0MDAwMDAwWhcNMDQwOTI0MDAwMDAwWjCBuzELMAkGA1UEBhMCQ04xETAPBgNVBAoTCHNoYW5naGFpMQ8wDQYDVQQLEwZ5aXRvbmcxDzANBgNVBAMTBkdDQ0FQUDESMBAGA1UEBxMJREFBTkpJQU1JMSYwJAYJKoZIhvcNAQkBFhdrZXZpbmNoZW5nQGVhc2lwYXNzLmNvbTEXMBUGA1UEEBMOc2hpamlkYWRhbyAyMTExDzANBgNVBBETBjIwMDAwMDERMA8GA1UEFBMINTg3NzU4OTAwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBALPU1mP19BGUGHQuWakG10SJwxNQCey42zxAgZhstRMmLi4Rpe8diu//iwZgPCPMbs8nNV2lwjNThlFRe2oV2wlhXEgdqPwBLXjOpBXmMiBTrAzCPhlQ44Gtf11D2JuVRFuu20OHQwyFHzuQuhBR3Bmc+aeTw1xM8yyHBJ81ud6LAgMBAAGjggJsMIICaDBLBgNVHSAERDBCMEAGCCqBHAHFOIEVMDQwMgYIKwYBBQUHAgEWJmh0dHA6Ly93d3cuc2hlY2EuY29tL3VjYS91Y2Fwb2xpY3kuZG9jMAsGA1UdDwQEAwIE0DAJBgNVHRMEAjAAMBEGCWCGSAGG+EIBAQQEAwIFYDCB3QYDVR0fBIHVMIHSMDKgMKAuhixMREFQOi8vbGRhcDIuc2hlY2EuY29tOjM4OS9SQTEwMDEvQ1JMMzExLmNybDBYoFagVIZSTERBUDovL2xkYXAyLnNoZWNhLmNvbTozODkvb3U9UkExMDAxLG91PVNoZWNhIENSTCxvPXNoZWNhLmNvbT8/U1VCPyhjbj1DUkwzMTEuY3JsKTBCoECgPoY8aHR0cDovL2xkYXAyLnNoZWNhLmNvbS9zaGVjYS5jb20vU2hlY2FfQ1JML1JBMTAwMS9DUkwzMTEuY3JsMIIBDAYGKoEcAcU4BIIBADCB/TAPBggqgRwBxTiBEwQDNzcyMB0GCCqBHAHFOIEUBBEyMDIuOTYuMjIwLjIxMzo4MDAmBggqgRwBxTiBEAQabGRhcDovL2xkYXAyLnNoZWNhLmNvbTozODkwKwYIKoEcAcU4gREEH2h0dHA6Ly93d3cuc2hlY2EuY29tL1NlcnZpY2VVcmwwJwYIKoEcAcU4gRIEG29jc3A6Ly9vY3NwMi5zaGVjYS5jb206OTAxMjBNBggqgRwBxTiBFwRBbGRhcDovL2xkYXAyLnNoZWNhLmNvbTozODkvb3U9U2hlY2EgQ2VydGlmaWNhdGUgQ2hhaW4sbz1zaGVjYS5jb20wDQYJKoZIhvcNAQEEBQADgYEAmPwph1HJllb5ueR6BwTRR0edGFm14uBZpSN/v2pkf2IPIM+L3tSqcvVH8lWxkqKQvoklmQqk2gpcLE9xfidqTgGjbfMGcuWwUaB/0Vyy+ZXWEesidfyi8C1gGNkZcdHRBiS6iAmeP3/4fCMT45dQfaLzoAOqfS4Gl0IPrPYU26U=";
            // Only after this do reads, checks, imports and updates proceed.
            m_bCertIsOK = true;
        }

        /// <summary>
        /// 仅初始化证书引擎会话与公钥
        /// </summary>
        /// <param name="Para">初始化参数</param>
        public void InitCertKey(IInitPara Para)
        {
            // Same session and key setup as Init, but Para is not stored, so only the overloads
            // that take Para work after this call alone.
            m_objSafeEngineCtl.SEH_InitialSession(2, "", "", 0, 2, Para.SysPath + "CertChain.spc", "");
            PubKey = "MIIEwzCCBCygAwIBAgIEAQO7GTANBgkqhkiG9w0BAQQFADAgMQ4wDAYDVQQKEwVTSEVDQTEOMAwGA1UEAxMFU0hFQ0EwHhcNMDMwOTI0MDAwMDAwWhcNMDQwOTI0MDAwMDAwWjCBuzELMAkGA1UEBhMCQ04xETAPBgNVBAoTCHNoYW5naGFpMQ8wDQYDVQQLEwZ5aXRvbmcxDzANBgNVBAMTBkdDQ0FQUDESMBAGA1UEBxMJREFBTkpJQU1JMSYwJAYJKoZIhvcNAQkBFhdrZXZpbmNoZW5nQGVhc2lwYXNzLmNvbTEXMBUGA1UEEBMOc2hpamlkYWRhbyAyMTExDzANBgNVBBETBjIwMDAwMDERMA8GA1UEFBMINTg3NzU4OTAwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBALPU1mP19BGUGHQuWakG10SJwxNQCey42zxAgZhstRMmLi4Rpe8diu//iwZgPCPMbs8nNV2lwjNThlFRe2oV2wlhXEgdqPwBLXjOpBXmMiBTrAzCPhlQ44Gtf11D2JuVRFuu20OHQwyFHzuQuhBR3Bmc+aeTw1xM8yyHBJ81ud6LAgMBAAGjggJsMIICaDBLBgNVHSAERDBCMEAGCCqBHAHFOIEVMDQwMgYIKwYBBQUHAgEWJmh0dHA6Ly93d3cuc2hlY2EuY29tL3VjYS91Y2Fwb2xpY3kuZG9jMAsGA1UdDwQEAwIE0DAJBgNVHRMEAjAAMBEGCWCGSAGG+EIBAQQEAwIFYDCB3QYDVR0fBIHVMIHSMDKgMKAuhixMREFQOi8vbGRhcDIuc2hlY2EuY29tOjM4OS9SQTEwMDEvQ1JMMzExLmNybDBYoFagVIZSTERBUDovL2xkYXAyLnNoZWNhLmNvbTozODkvb3U9UkExMDAxLG91PVNoZWNhIENSTCxvPXNoZWNhLmNvbT8/U1VCPyhjbj1DUkwzMTEuY3JsKTBCoECgPoY8aHR0cDovL2xkYXAyLnNoZWNhLmNvbS9zaGVjYS5jb20vU2hlY2FfQ1JML1JBMTAwMS9DUkwzMTEuY3JsMIIBDAYGKoEcAcU4BIIBADCB/TAPBggqgRwBxTiBEwQDNzcyMB0GCCqBHAHFOIEUBBEyMDIuOTYuMjIwLjIxMzo4MDAmBggqgRwBxTiBEAQabGRhcDovL2xkYXAyLnNoZWNhLmNvbTozODkwKwYIKoEcAcU4gREEH2h0dHA6Ly93d3cuc2hlY2EuY29tL1NlcnZpY2VVcmwwJwYIKoEcAcU4gRIEG29jc3A6Ly9vY3NwMi5zaGVjYS5jb206OTAxMjBNBggqgRwBxTiBFwRBbGRhcDovL2xkYXAyLnNoZWNhLmNvbTozODkvb3U9U2hlY2EgQ2VydGlmaWNhdGUgQ2hhaW4sbz1zaGVjYS5jb20wDQYJKoZIhvcNAQEEBQADgYEAmPwph1HJllb5ueR6BwTRR0edGFm14uBZpSN/v2pkf2IPIM+L3tSqcvVH8lWxkqKQvoklmQqk2gpcLE9xfidqTgGjbfMGcuWwUaB/0Vyy+ZXWEesidfyi8C1gGNkZcdHRBiS6iAmeP3/4fCMT45dQfaLzoAOqfS4Gl0IPrPYU26U=";
            m_bCertIsOK = true;
        }

        /// <summary>
        /// 读取本地许可证并返回许可列表
        /// </summary>
        /// <param name="EPCFID">用户ID</param>
        /// <returns>许可列表XML，无效时为空串</returns>
        public string GetCertByUserID(string EPCFID)
        {
            string strCert = "";
            // For example SysPath "C:\App\" and EPCFID "U1" give C:\App\Cert\U1.Cer.
            string strPath = m_objPara.SysPath + "Cert\\" + EPCFID + ".Cer";
            try
            {
                strCert = GetCertString(strPath);
                // CheckValid compares the license's EPCFID with m_objPara.UserID, not with the
                // EPCFID argument, so a file for a different user is read but rejected.
                if (CheckValid(strCert))
                {
                    // An empty list after a passing check still yields an empty string, the same
                    // as an invalid file.
                    if (m_bCheckOK && m_strCertList != "")
                    {
                        return m_strCertList;
                    }
                    return "";
                }
                return "";
            }
            catch (EPLicenseException ex)
            {
                // Read errors from GetCertString come back as I001 and any other exception as
                // S003, each carrying the original message.
                throw new EPLicenseException(ErrorCode.I001, ex.Message);
            }
            catch (Exception ex)
            {
                throw new EPLicenseException(ErrorCode.S003, ex.Message);
            }
        }

        /// <summary>
        /// 在线下载许可证并返回许可列表
        /// </summary>
        /// <param name="EPCFID">用户ID</param>
        /// <returns>许可列表XML</returns>
        public string GetCertByUserIDOnLine(string EPCFID)
        {
            string strData = "";
            // When no download is due, the cached list that IsDownloadCert put in strData is
            // returned as is.
            if (!IsDownloadCert(out strData))
            {
                return strData;
            }
            OptionManager option = new OptionManager();
            // OptionManager supplies the server address and stores the last download date.
            option.Init(m_objPara);
            string strLicence = "";
            LicenceManageServiceService service = new LicenceManageServiceService();
            // Points the service proxy at the configured DefaultDataIP before the call.
            service.Service_SetAdd(option.DefaultDataIP);
            EPLicenseException epEx;
            try
            {
                strLicence = service.getLicenceInfo(EPCFID);
            }
            catch (Exception ex)
            {
                // A failed call is logged as S001 and shown to the user, and the method returns an
                // empty string, leaving the existing file and date unchanged.
                epEx = new EPLicenseException(ErrorCode.S001, ex.Message);
                epEx.Log();
                MessageBox.Show(ex.Message + "\r\n许可证下载出错，请检查许可证系统设置—服务器地址。");
                return "";
            }
            string strPath = m_objPara.SysPath + "Cert\\" + EPCFID + ".Cer";
            // FileMode.Create replaces any existing license file; the text is written in the
            // system default encoding, which GetCertString also uses to read it back.
            FileStream fs = new FileStream(strPath, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs, Encoding.Default);
            sw.WriteLine(strLicence);
            sw.Close();
            fs.Close();
            // Stored as yyyy-MM-dd and parsed back with Convert.ToDateTime in IsDownloadCert.
            option.CertLastDownloadDate = DateTime.Now.ToString("yyyy-MM-dd");
            // Rereads and checks the new file; the date is recorded even when the downloaded
            // license then fails, and the cache becomes empty, so the next check downloads again.
            strCertInfo = GetCertByUserID(EPCFID);
            return strCertInfo;
        }

        /// <summary>
        /// 导入许可证
        /// </summary>
        /// <param name="CertPath">许可证文件路径</param>
        /// <returns>是否成功</returns>
        public bool ImportCert(string CertPath)
        {
            // Returns false before Init or InitCertKey has run.
            if (!m_bCertIsOK)
            {
                return false;
            }
            string strCert = "";
            EPLicenseException epEx;
            try
            {
                strCert = GetCertString(CertPath);
                // The source file is copied unchanged over the current user's .Cer only after its
                // signature, flag and user ID pass CheckValid.
                if (CheckValid(strCert))
                {
                    File.Copy(CertPath, m_objPara.SysPath + "Cert\\" + m_objPara.UserID + ".Cer", true);
                    MessageBox.Show("导入成功！");
                    return true;
                }
                MessageBox.Show("许可证文件不合法！导入失败！");
                return false;
            }
            catch (EPLicenseException ex)
            {
                // A read error from GetCertString is shown as a read failure and logged under its
                // own code.
                MessageBox.Show("读取许可证信息失败！导入失败！");
                ex.Log();
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " 导入失败！");
                // Any other error, such as a failed copy, is logged as I001.
                epEx = new EPLicenseException(ErrorCode.I001, ex.Message);
                epEx.Log();
                return false;
            }
        }

        /// <summary>
        /// 更新（覆盖）许可证
        /// </summary>
        /// <param name="CertPath">许可证文件路径</param>
        /// <returns>是否成功</returns>
        public bool UpdateCert(string CertPath)
        {
            if (!m_bCertIsOK)
            {
                return false;
            }
            // Cancelling the confirmation returns true without touching any file.
            if (DialogResult.OK != MessageBox.Show("是否覆盖现有许可证？", "确认", MessageBoxButtons.OKCancel))
            {
                return true;
            }
            EPLicenseException epEx;
            try
            {
                if (CheckValid(GetCertString(CertPath)))
                {
                    // The new file is staged as Temp.Cer, and the current .Cer is renamed to .Bak
                    // before Temp.Cer takes its name; File.Move throws if the .Cer is missing or
                    // the .Bak already exists, and the catch below logs that as I001.
                    File.Copy(CertPath, m_objPara.SysPath + "Cert\\Temp.Cer", true);
                    File.Move(m_objPara.SysPath + "Cert\\" + m_objPara.UserID + ".Cer", m_objPara.SysPath + "Cert\\" + m_objPara.UserID + ".Bak");
                    File.Move(m_objPara.SysPath + "Cert\\Temp.Cer", m_objPara.SysPath + "Cert\\" + m_objPara.UserID + ".Cer");
                    // The backup is removed only once the new file is in place.
                    File.Delete(m_objPara.SysPath + "Cert\\" + m_objPara.UserID + ".Bak");
                    MessageBox.Show("导入成功！");
                    return true;
                }
                MessageBox.Show("许可证文件不合法！导入失败！");
                return false;
            }
            catch (EPLicenseException ex)
            {
                MessageBox.Show("读取许可证信息失败！导入失败！");
                ex.Log();
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " 导入失败！");
                epEx = new EPLicenseException(ErrorCode.I001, ex.Message);
                epEx.Log();
                return false;
            }
        }

        /// <summary>
        /// 校验许可证签名及内容
        /// </summary>
        /// <param name="CertString">许可证内容</param>
        /// <returns>是否有效</returns>
        private bool CheckValid(string CertString)
        {
            // Empty input or an uninitialized engine returns false without changing m_bCheckOK.
            if (CertString == "" || !m_bCertIsOK)
            {
                return false;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null XmlResolver makes the parser resolve no external resources named in the
                // file.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(CertString);
                XmlElement root = xmlDoc.DocumentElement;
                // Expects the <root> wrapper from GetCertString holding a license element of
                // base64 text and a sign element; a missing element throws, and the catch turns
                // that into false.
                XmlElement license = (XmlElement)root.SelectSingleNode("license");
                string strLicense = license.InnerText;
                string strSign = root.SelectSingleNode("sign").InnerText;
                // The verification result is not returned; it is read from the engine's ErrorCode
                // below.
                m_objSafeEngineCtl.SEH_VerifySignData(strLicense, (short)2, strSign, PubKey);
                OptionManager option = new OptionManager();
                option.Init(m_objPara);
                // A nonzero ErrorCode rejects the license only when the VerifySign option is
                // empty; with any other VerifySign value the content checks below decide alone.
                if (option.VerifySign == "" && m_objSafeEngineCtl.ErrorCode != 0)
                {
                    m_bCheckOK = false;
                    return false;
                }
                // The license text is base64 of an XML document in the system default encoding.
                strLicense = Encoding.Default.GetString(Convert.FromBase64String(strLicense));
                XmlDocument licenseDoc = new XmlDocument();
                licenseDoc.XmlResolver = null;
                licenseDoc.LoadXml(strLicense);
                root = licenseDoc.DocumentElement;
                XmlElement head = (XmlElement)root.SelectSingleNode("Cert_Head");
                // Flag must be EP and EPCFID must match the configured user.
                if (head.SelectSingleNode("Flag").InnerText != CALVORIXTag || head.SelectSingleNode("EPCFID").InnerText != m_objPara.UserID)
                {
                    m_bCheckOK = false;
                    return false;
                }
                // Only a fully passing check updates NextInterval and the list; a Cert_List
                // holding two Cert children yields "<Cert_List>" plus those two elements plus
                // "</Cert_List>".
                NextInterval = head.SelectSingleNode("NextInterval").InnerText;
                m_strCertList = "<Cert_List>" + root.SelectSingleNode("Cert_List").InnerXml + "</Cert_List>";
                m_bCheckOK = true;
                return true;
            }
            catch
            {
                // Any parse, decode or missing-node error counts as invalid.
                m_bCheckOK = false;
                return false;
            }
        }

        /// <summary>
        /// 读取许可证文件内容
        /// </summary>
        /// <param name="Path">许可证文件路径</param>
        /// <returns>以root包裹的许可证内容</returns>
        private string GetCertString(string Path)
        {
            // Returns an empty string before initialization, which CheckValid rejects.
            if (!m_bCertIsOK)
            {
                return "";
            }
            string strContent = "";
            try
            {
                FileInfo file = new FileInfo(Path);
                // A missing file raises no error: it yields "<root></root>", which then fails
                // CheckValid because no license element exists.
                if (file.Exists)
                {
                    using (StreamReader sr = new StreamReader(Path, Encoding.Default))
                    {
                        strContent = sr.ReadToEnd();
                        sr.Close();
                    }
                }
                // The wrapper gives the file's top-level license and sign elements a single
                // document element.
                return "<root>" + strContent + "</root>";
            }
            catch (Exception ex)
            {
                // I/O errors become I001, which callers catch apart from other exceptions.
                throw new EPLicenseException(ErrorCode.I001, ex.Message);
            }
        }

        /// <summary>
        /// 判断是否需要下载许可证
        /// </summary>
        /// <param name="strData">无需下载时返回的缓存许可信息</param>
        /// <returns>是否需要下载</returns>
        private bool IsDownloadCert(out string strData)
        {
            strData = "";
            // A manual request downloads every time.
            if (manualDownloadSign)
            {
                return true;
            }
            OptionManager option = new OptionManager();
            option.Init(m_objPara);
            // An empty last-download date forces a download.
            if (option.CertLastDownloadDate == string.Empty)
            {
                return true;
            }
            // The cached list goes out through strData and is used when this returns false.
            strData = strCertInfo;
            if (strData == "")
            {
                return true;
            }
            // NextInterval is set only by a passing CheckValid on this instance, so a new instance
            // downloads.
            if (NextInterval == "")
            {
                return true;
            }
            DateTime today = DateTime.Now;
            // Today is cut to midnight so whole days compare: with a last download on day D and
            // NextInterval "7", no download is needed through day D+7, and from D+8 one is.
            today = Convert.ToDateTime(today.ToString("yyyy-MM-dd"));
            if (today.CompareTo(Convert.ToDateTime(option.CertLastDownloadDate).AddDays(double.Parse(NextInterval))) <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 校验许可证签名及内容（指定初始化参数）
        /// </summary>
        /// <param name="CertString">许可证内容</param>
        /// <param name="Para">初始化参数</param>
        /// <returns>是否有效</returns>
        private bool CheckValid(string CertString, IInitPara Para)
        {
            // Same checks as the single-argument CheckValid, but the options and the expected user
            // come from Para instead of m_objPara, so it works after InitCertKey alone.
            if (CertString == "" || !m_bCertIsOK)
            {
                return false;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(CertString);
                XmlElement root = xmlDoc.DocumentElement;
                XmlElement license = (XmlElement)root.SelectSingleNode("license");
                string strLicense = license.InnerText;
                string strSign = root.SelectSingleNode("sign").InnerText;
                m_objSafeEngineCtl.SEH_VerifySignData(strLicense, (short)2, strSign, PubKey);
                OptionManager option = new OptionManager();
                option.Init(Para);
                if (option.VerifySign == "" && m_objSafeEngineCtl.ErrorCode != 0)
                {
                    m_bCheckOK = false;
                    return false;
                }
                strLicense = Encoding.Default.GetString(Convert.FromBase64String(strLicense));
                XmlDocument licenseDoc = new XmlDocument();
                licenseDoc.XmlResolver = null;
                licenseDoc.LoadXml(strLicense);
                root = licenseDoc.DocumentElement;
                XmlElement head = (XmlElement)root.SelectSingleNode("Cert_Head");
                // EPCFID must equal Para.UserID here.
                if (head.SelectSingleNode("Flag").InnerText != CALVORIXTag || head.SelectSingleNode("EPCFID").InnerText != Para.UserID)
                {
                    m_bCheckOK = false;
                    return false;
                }
                NextInterval = head.SelectSingleNode("NextInterval").InnerText;
                m_strCertList = "<Cert_List>" + root.SelectSingleNode("Cert_List").InnerXml + "</Cert_List>";
                m_bCheckOK = true;
                return true;
            }
            catch
            {
                m_bCheckOK = false;
                return false;
            }
        }

        /// <summary>
        /// 读取本地许可证并返回许可列表（指定初始化参数）
        /// </summary>
        /// <param name="EPCFID">用户ID</param>
        /// <param name="Para">初始化参数</param>
        /// <returns>许可列表XML，无效时为空串</returns>
        public string GetCertByUserID(string EPCFID, IInitPara Para)
        {
            string strCert = "";
            // Builds the path from Para.SysPath, so no stored parameters are needed.
            string strPath = Para.SysPath + "Cert\\" + EPCFID + ".Cer";
            try
            {
                strCert = GetCertString(strPath);
                if (CheckValid(strCert, Para))
                {
                    if (m_bCheckOK && m_strCertList != "")
                    {
                        return m_strCertList;
                    }
                    return "";
                }
                return "";
            }
            catch (EPLicenseException ex)
            {
                throw new EPLicenseException(ErrorCode.I001, ex.Message);
            }
            catch (Exception ex)
            {
                throw new EPLicenseException(ErrorCode.S003, ex.Message);
            }
        }

        /// <summary>
        /// 在线下载许可证并返回许可列表（指定初始化参数）
        /// </summary>
        /// <param name="EPCFID">用户ID</param>
        /// <param name="isCALVORIXInit">是否为初始化时调用</param>
        /// <param name="Para">初始化参数</param>
        /// <returns>许可列表XML</returns>
        public string GetCertByUserIDOnLine(string EPCFID, bool isCALVORIXInit, IInitPara Para)
        {
            string strData = "";
            // When isCALVORIXInit is false, this returns an empty string without contacting the
            // service.
            if (!IsDownloadCert(out strData, isCALVORIXInit, Para))
            {
                return strData;
            }
            OptionManager option = new OptionManager();
            option.Init(Para);
            string strLicence = "";
            LicenceManageServiceService service = new LicenceManageServiceService();
            service.Service_SetAdd(option.DefaultDataIP);
            EPLicenseException epEx;
            try
            {
                strLicence = service.getLicenceInfo(EPCFID);
            }
            catch (Exception ex)
            {
                // The flag is reset here on failure and again after a completed download.
                isDownloadEnd = true;
                epEx = new EPLicenseException(ErrorCode.S001, ex.Message);
                epEx.Log();
                MessageBox.Show(ex.Message + "\r\n许可证下载出错，请检查许可证系统设置—服务器地址。");
                return "";
            }
            string strPath = Para.SysPath + "Cert\\" + EPCFID + ".Cer";
            FileStream fs = new FileStream(strPath, FileMode.Create);
            StreamWriter sw = new StreamWriter(fs, Encoding.Default);
            sw.WriteLine(strLicence);
            sw.Close();
            fs.Close();
            option.CertLastDownloadDate = DateTime.Now.ToString("yyyy-MM-dd");
            // Checks the new file against Para rather than m_objPara.
            strCertInfo = GetCertByUserID(EPCFID, Para);
            isDownloadEnd = true;
            return strCertInfo;
        }

        /// <summary>
        /// 判断是否需要下载许可证（指定初始化参数）
        /// </summary>
        /// <param name="strData">无需下载时返回的缓存许可信息</param>
        /// <param name="isCALVORIXInit">是否为初始化时调用</param>
        /// <param name="Para">初始化参数</param>
        /// <returns>是否需要下载</returns>
        private bool IsDownloadCert(out string strData, bool isCALVORIXInit, IInitPara Para)
        {
            strData = "";
            // Only initialization-time calls can trigger a download; manualDownloadSign is not
            // consulted here.
            if (isCALVORIXInit)
            {
                OptionManager option = new OptionManager();
                option.Init(Para);
                if (option.CertLastDownloadDate == string.Empty)
                {
                    return true;
                }
                strData = strCertInfo;
                if (strData == "")
                {
                    return true;
                }
                if (NextInterval == "")
                {
                    return true;
                }
                DateTime today = DateTime.Now;
                today = Convert.ToDateTime(today.ToString("yyyy-MM-dd"));
                // Same whole-day comparison as the other overload: false, meaning use the cache,
                // while today is on or before the last date plus NextInterval days.
                if (today.CompareTo(Convert.ToDateTime(option.CertLastDownloadDate).AddDays(double.Parse(NextInterval))) <= 0)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
