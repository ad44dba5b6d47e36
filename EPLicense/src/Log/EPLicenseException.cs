/*
 * Defines the exception type the license code throws and logs: each instance carries an ErrorCode
 * and, through Log, writes one error line to the shared EPLicense log4net logger. Both
 * constructors bind that logger, so constructing the first instance triggers LogFactory's one-time
 * setup.
 */
using System;
using log4net;

namespace com.obvolor.CALVORIX.EPLicense.Log
{
    /// <summary>
    /// EP证书鉴权异常类
    /// 
    /// 自定义异常类，封装日志记录操作
    /// 用以记录Webservice接口调用可能出现的异常
    /// 
    /// WARNING：客户端使用，请不要随意修改
    /// 
    /// </summary>
    public class EPLicenseException : ApplicationException
    {
        // ILog请使用该LogFactory中定义的实例
        private ILog _log;

        /// <summary>
        /// 常量：具体错误代码
        /// <see cref="ErrorCode"/>
        /// </summary>
        private ErrorCode _errorCode;

        /// <summary>
        /// 常量：具体错误代码 - 公开属性
        /// <see cref="ErrorCode"/>
        /// </summary>
        public ErrorCode ErrorCode
        {
            get { return _errorCode; }
        }

        /// <summary>
        /// ef异常类构造方法
        /// </summary>
        /// <param name="errorCode">错误代码</param>
        /// <param name="message">错误消息</param>
        /// <param name="inner">其它异常</param>
        public EPLicenseException(ErrorCode errorCode, string message, System.Exception inner)
            : base(message, inner)
        {
            _errorCode = errorCode;
            // Every instance logs through the same configured logger from LogFactory.
            _log = LogFactory.logEPLicense;
        }

        /// <summary>
        /// ef异常类构造方法
        /// </summary>
        /// <param name="errorCode">错误代码</param>
        /// <param name="message">错误消息</param>
        public EPLicenseException(ErrorCode errorCode, string message)
            : base(message)
        {
            _errorCode = errorCode;
            _log = LogFactory.logEPLicense;
        }

        /// <summary>
        /// 记录ef异常信息到日志中
        /// </summary>
        public void Log()
        {
            // The line reads "(EPLicense Error-<code name>)<message>" followed by the inner
            // exception's type and message, or by "[InnerException:null]"; code S001 with message
            // "timeout" and no inner exception gives "(EPLicense
            // Error-S001)timeout[InnerException:null]".
            if (InnerException == null)
            {
                _log.Error(@"(EPLicense Error-"
                    + _errorCode.ToString("G") + ")" + Message
                    + "[InnerException:null]");
            }
            else
            {
                _log.Error(@"(EPLicense Error-"
                    + _errorCode.ToString("G") + ")"
                    + Message + "[InnerException:"
                    + InnerException.GetType()
                    + "(\"" + InnerException.Message + "\")]");
            }
        }
    }
}
