/*
 * Declares contracts for checking rights, listing rights and importing certificates, string-valued
 * option settings, and read-only startup parameters.
 */
using System.Xml.Serialization;
using System.Collections;

namespace com.obvolor.CALVORIX.EPLicense.InterfaceDef
{
	public interface IEPLicense
	{
		bool HasRight(string RightID);
		ArrayList GetRightInfoByID(string RightID);

	}
	public interface ICertHandler : IEPLicense
	{
		RightCollection GetRights();
		bool ImportCert(string CertPath);
	}

	public interface IOptionManager
	{ 
		/// <summary>
		/// Every option, including the interval and the date, is exposed as a string.
		/// </summary>
		string DefaultDataIP{get;set;}
		string CertDownloadInterval{get;set;}
		string CertLastDownloadDate{get;set;}
		string EarlyWarning{get;set;}
		string VerifySign{get;set;}
	}

	public interface IInitPara
	{
		string SysPath{get;}
		string UserID{get;}

	}

}
