/*
 * Creates the shared LogEPLicense logger and, once per process, rewrites the log4net config under
 * the entry assembly's Plugin\EPLicense\Config folder. The rewrite points the first param value at
 * that folder's log\error\log, and the file is then loaded as the log4net configuration.
 */
using System;
using log4net;
using log4net.Config;
using System.Xml;
using System.Reflection;
using System.IO;

namespace com.obvolor.CALVORIX.EPLicense.Log
{
    /// <summary>
    /// 日志工厂类
    /// 用于日志模块初始化
    /// 
    /// WARNING：客户端使用，请不要随意修改
    /// 
    /// </summary>
    public class LogFactory
    {
        /// <summary>
        /// LOG4NET实例
        /// </summary>
        public static readonly ILog logEPLicense;

        /// <summary>
        /// 静态构造方法(该类公用)
        /// </summary>
        static LogFactory()
        {
            
            // The logger is obtained before configuration, so it exists even if the setup below
            // fails.
            logEPLicense = LogManager.GetLogger("LogEPLicense");
                        
            try
            {
                // Drops the executable's file name to get its folder; an entry assembly at
                // C:\App\Main.exe gives C:\App\Plugin\EPLicense\.
                string strCfgFileDir = System.Reflection.Assembly.GetEntryAssembly().Location;
                int i = strCfgFileDir.LastIndexOf(Path.DirectorySeparatorChar);
                if (i != -1)
                {
                    strCfgFileDir = strCfgFileDir.Substring(0, i) + "\\Plugin\\EPLicense\\";
                }

                //动态配置config文件log4net日志记录路径
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(strCfgFileDir + "Config\\log4net.config");
                // Only the first param element in the file is changed; if there is none, the throw
                // is swallowed by the catch.
                XmlElement root = (XmlElement)xmlDoc.SelectNodes("//param")[0];
                string strErrorLogDir = strCfgFileDir + "log\\error\\log";
                // Backslashes are doubled before being stored as the attribute value.
                strErrorLogDir = strErrorLogDir.Replace(@"\", @"\\");
                root.SetAttribute("value", strErrorLogDir);
                xmlDoc.Save(strCfgFileDir + "Config\\log4net.config");
                // Any exception in these steps is swallowed, leaving log4net without this
                // configuration.
                log4net.Config.DOMConfigurator.Configure(new FileInfo(strCfgFileDir + "Config\\log4net.config"));
            }
            catch
            { }
        }
    }
}
