// Stand-in for the SAFEENGINECOMLib signature engine (a COM library that is not on these machines): only the
// members CertFactory calls. It does the real check: the signature (base64) over the data must verify with the
// RSA public key of the base64 X.509 certificate handed in, using MD5 as that certificate's md5RSA names.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SAFEENGINECOMLib
{
	public interface SafeEngineCtl
	{
		/// <summary>0 after a signature that holds; non-zero after any other result.</summary>
		int ErrorCode { get; }
		void SEH_InitialSession(int DeviceType, string DeviceParam, string Password, int SessionTimeout, int StoreType, string CertChainPath, string Reserved);
		void SEH_ClearSession();
		void SEH_VerifySignData(string Data, short Algorithm, string Signature, string Certificate);
	}

	public class SafeEngineCtlClass : SafeEngineCtl
	{
		private int m_nErrorCode = -1;

		public int ErrorCode
		{
			get { return m_nErrorCode; }
		}

		public void SEH_InitialSession(int DeviceType, string DeviceParam, string Password, int SessionTimeout, int StoreType, string CertChainPath, string Reserved)
		{
			m_nErrorCode = 0;
		}

		public void SEH_ClearSession()
		{
			m_nErrorCode = 0;
		}

		public void SEH_VerifySignData(string Data, short Algorithm, string Signature, string Certificate)
		{
			m_nErrorCode = -1;
			try
			{
				X509Certificate2 objCert = new X509Certificate2(Convert.FromBase64String(Certificate));
				RSACryptoServiceProvider objRsa = (RSACryptoServiceProvider)objCert.PublicKey.Key;
				if (objRsa.VerifyData(Encoding.Default.GetBytes(Data), new MD5CryptoServiceProvider(), Convert.FromBase64String(Signature)))
					m_nErrorCode = 0;
			}
			catch
			{
			}
		}
	}
}
