/*
 * Checks that a licence whose signature is missing, wrong or unreadable yields no licence text and
 * no rights. Each case writes a Cert file for user u1 into a fresh TestPara folder, or none at
 * all, then asks CertFactory for the licence or CertCenter for right A.
 */
using System;
using System.Text;
using com.obvolor.CALVORIX.EPLicense.Data;
using com.obvolor.CALVORIX.EPLicense.Logical;
using Xunit;

namespace EPLicense.Tests
{
	public class CertTests
	{
		// A licence that names user u1 and right A; only its signature is missing or wrong.
		private static readonly string Licence = Convert.ToBase64String(Encoding.Default.GetBytes(
			"<Cert><Cert_Head><Flag>EP</Flag><EPCFID>u1</EPCFID><NextInterval>7</NextInterval></Cert_Head>"
			+ "<Cert_List><Cert><AccessLevel>1</AccessLevel><EDate>20991231</EDate><RightID>A</RightID>"
			+ "<RightMemo>memo</RightMemo><RightName>right A</RightName></Cert></Cert_List></Cert>"));

		/// <summary>
		/// "missing file" writes nothing, so not even the Cert folder exists; "wrong XML" leaves
		/// the license element unclosed and has no sign element.
		/// </summary>
		[Theory]
		[InlineData("unsigned")]
		[InlineData("bad signature")]
		[InlineData("missing file")]
		[InlineData("wrong XML")]
		public void CertFactory_RefusesLicence(string strCase)
		{
			using (TestPara objPara = new TestPara())
			{
				if (strCase == "unsigned")
					objPara.WriteCert("<license>" + Licence + "</license><sign></sign>");
				else if (strCase == "bad signature")
					objPara.WriteCert("<license>" + Licence + "</license><sign>" + Convert.ToBase64String(new byte[128]) + "</sign>");
				else if (strCase == "wrong XML")
					objPara.WriteCert("<license>" + Licence);
				CertFactory objCert = new CertFactory();
				objCert.InitCertKey(objPara);

				// A refused licence is expected to come back as an empty string, not null.
				Assert.Equal("", objCert.GetCertByUserID(objPara.UserID, objPara));
			}
		}

		[Fact]
		public void CertCenter_NoRightsWithoutVerifiedLicence()
		{
			using (TestPara objPara = new TestPara())
			{
				objPara.WriteCert("<license>" + Licence + "</license><sign></sign>");
				CertCenter objCenter = new CertCenter();
				objCenter.Init(objPara);

				// The licence names right A for u1, so a false result here can only come from the
				// unverified signature, not from the licence content.
				Assert.False(objCenter.HasRight("A"));
				Assert.Null(objCenter.GetRightInfoByID("A"));
				Assert.Empty(objCenter.GetRightDataInfo());
			}
		}
	}
}
