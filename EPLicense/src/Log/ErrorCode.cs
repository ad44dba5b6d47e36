namespace com.obvolor.CALVORIX.EPLicense.Log
{
    /// <summary>
    /// 错误代码
    /// 由EPLicenseException记录到日志中
    /// </summary>
    public enum ErrorCode
    {
        /// <summary>
        /// 许可证文件读取或导入出错
        /// </summary>
        I001,
        /// <summary>
        /// 许可证服务调用出错
        /// </summary>
        S001,
        /// <summary>
        /// 许可证解析出错
        /// </summary>
        S003
    }
}
