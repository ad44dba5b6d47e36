/*
 * Exercises the plug-in form and its parts against the Plugin/EPLicense folder beside the test
 * runner. It covers version reporting, plug-in info, the management window reacting to a finished
 * download, error logging, and a call to the licence web service. The service test starts a local
 * Python server on a free port and expects a SOAP fault back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Web.Services.Protocols;
using com.obvolor.CALVORIX.EPLicense.Data;
using com.obvolor.CALVORIX.EPLicense.Log;
using com.obvolor.CALVORIX.EPLicense.Logical;
using com.obvolor.CALVORIX.EPLicense.WebReference;
using com.obvolor.CALVORIX.PlugInterface;
using Xunit;
using Plugin = com.obvolor.CALVORIX.EPLicense.View.EPLicense;
using MainFrm = com.obvolor.CALVORIX.EPLicense.View.EPLicenseMainFrm;

namespace EPLicense.Tests
{
	/// <summary>
	/// The runner is started from the build folder, which holds Plugin/EPLicense/ as the host's does.
	/// </summary>
	public class PluginTests
	{
		/// <summary>
		/// This is the same layout Host's GetPlugInSysPath builds for a plug-in.
		/// </summary>
		private static readonly string PluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugin", "EPLicense");

		[Fact]
		public void GetVersions_ReadsTheDllsInThePluginFolder()
		{
			// The host may be started from any folder.
			string strCurrent = Environment.CurrentDirectory;
			// With the current directory moved to the temp folder, GetVersions can only find its
			// DLLs by locating them relative to the plug-in, not the working folder.
			Environment.CurrentDirectory = Path.GetTempPath();
			ProductInfo objInfo;
			try
			{
				objInfo = new Plugin().GetVersions();
			}
			finally
			{
				Environment.CurrentDirectory = strCurrent;
			}

			string strVer = typeof(Plugin).Assembly.GetName().Version.ToString();
			Assert.Equal("EPLicense", objInfo.ID);
			Assert.Equal("许可证管理", objInfo.Name);
			Assert.Equal(strVer, objInfo.Ver);
			// The second unit is InterfaceDef, reported with its assembly version and the last
			// write date of its DLL in short-date form, which follows the current culture.
			Assert.Equal(2, objInfo.UnitList.Count);
			UnitInfo objUnit = (UnitInfo)objInfo.UnitList[1];
			Assert.Equal("InterfaceDef", objUnit.Name);
			Assert.Equal(typeof(com.obvolor.CALVORIX.EPLicense.InterfaceDef.CConfig).Assembly.GetName().Version.ToString(), objUnit.Ver);
			Assert.Equal(File.GetLastWriteTime(Path.Combine(PluginFolder, "com.obvolor.CALVORIX.EPLicense.InterfaceDef.dll")).ToShortDateString(), objUnit.LUPDate);
		}

		[Fact]
		public void GetPluginInfo_NamesThePluginWithTheFormsIcon()
		{
			Plugin objPlugin = new Plugin();
			PluginInfo objInfo = objPlugin.GetPluginInfo();

			Assert.Equal("EPLicense", objInfo.Name);
			Assert.Equal("许可证管理", objInfo.TypeName);
			Assert.NotNull(objInfo.PlugIcon);
			// Same asserts it is the form's own Icon object, not a copy.
			Assert.Same(objPlugin.Icon, objInfo.PlugIcon);
		}

		[Fact]
		public void ManagementWindow_EnablesItsButtonsOnItsOwnThreadWhenTheDownloadEnds()
		{
			using (TestPara objPara = new TestPara())
			{
				// isDownloadEnd is static and shared by every CertFactory user, so it is reset
				// before the window reads it.
				CertFactory.isDownloadEnd = false;
				MainFrm objFrm = new MainFrm(null, new CertCenter());
				objFrm.Init(objPara);
				objFrm.Show();
				Button objImport = (Button)objFrm.Controls["button1"];
				Thread objEnabledOn = null;
				// Records the thread that raises EnabledChanged; the final assert requires it to
				// be the test's own UI thread.
				objImport.EnabledChanged += delegate { objEnabledOn = Thread.CurrentThread; };
				Assert.False(objImport.Enabled);

				CertFactory.isDownloadEnd = true;
				// Polls at most 100 times with 50 ms sleeps, about 5 seconds, pumping messages
				// with DoEvents so work queued to the form can run.
				for (int i = 0; i < 100 && objEnabledOn == null; i++)
				{
					Application.DoEvents();
					Thread.Sleep(50);
				}
				// The form is closed before asserting, so it does not stay open when an assert
				// fails.
				objFrm.Close();
				Assert.True(objImport.Enabled);
				Assert.Same(Thread.CurrentThread, objEnabledOn);
			}
		}

		[Fact]
		public void Log_WritesTheErrorIntoThePluginsLog()
		{
			string strMessage = "test " + Guid.NewGuid();
			new EPLicenseException(ErrorCode.S001, strMessage).Log();

			// FileShare.ReadWrite allows reading while the logger may still hold the file open.
			using (FileStream fs = new FileStream(Path.Combine(PluginFolder, "log", "error", "log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				// The Guid makes the message unique, so a line left by an earlier run cannot
				// satisfy the check; with no inner exception the entry ends in
				// "[InnerException:null]".
				Assert.Contains("(EPLicense Error-S001)" + strMessage + "[InnerException:null]", new StreamReader(fs).ReadToEnd());
			}
		}

		[Fact]
		public void LicenceService_CallIsRefusedByTheServer()
		{
			// Port 0 lets the OS pick a free port; the listener is stopped so the server can bind
			// that number.
			TcpListener objFree = new TcpListener(IPAddress.Loopback, 0);
			objFree.Start();
			int nPort = ((IPEndPoint)objFree.LocalEndpoint).Port;
			objFree.Stop();
			// This climbs four folders from the build output to reach the stubs folder.
			string strServer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "LicenceServer", "server.py");
			using (Process objServer = Process.Start(new ProcessStartInfo("python3", "\"" + strServer + "\" 127.0.0.1 " + nPort) { UseShellExecute = false }))
			{
				try
				{
					// The call is made only once the server accepts connections, so a slow start
					// is not mistaken for a refusal.
					WaitForPort(nPort);
					LicenceManageServiceService objService = new LicenceManageServiceService();
					objService.Service_SetAdd("127.0.0.1:" + nPort);

					// The SoapException message carries the fault string sent by the server.
					SoapException objEx = Assert.Throws<SoapException>(() => objService.getLicenceInfo("u1"));
					Assert.Equal("licence refused", objEx.Message);
				}
				finally
				{
					// The server is killed in finally so it never outlives the test.
					objServer.Kill();
				}
			}
		}

		/// <summary>
		/// This makes 101 connection attempts with 100 ms sleeps between them, about 10 seconds,
		/// then rethrows the last SocketException.
		/// </summary>
		private static void WaitForPort(int nPort)
		{
			for (int i = 0; ; i++)
			{
				try
				{
					new TcpClient("127.0.0.1", nPort).Close();
					return;
				}
				catch (SocketException)
				{
					if (i == 100)
						throw;
					System.Threading.Thread.Sleep(100);
				}
			}
		}
	}
}
