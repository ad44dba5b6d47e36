using System;
using System.IO;
using com.obvolor.CALVORIX.EPLicense.InterfaceDef;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EPLicense.Tests
{
	/// <summary>
	/// A plug-in folder of its own for one test, handed in as the host's parameters.
	/// </summary>
	internal sealed class TestPara : IInitPara, IDisposable
	{
		public TestPara()
		{
			SysPath = Path.Combine(Path.GetTempPath(), "eplicense-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(SysPath);
		}

		public string SysPath { get; }
		public string UserID { get { return "u1"; } }

		public string WriteCert(string strContent)
		{
			Directory.CreateDirectory(SysPath + "Cert");
			string strPath = Path.Combine(SysPath, "Cert", UserID + ".Cer");
			File.WriteAllText(strPath, strContent);
			return strPath;
		}

		public void Dispose()
		{
			Directory.Delete(SysPath, true);
		}
	}
}
