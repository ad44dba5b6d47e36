/*
 * Checks that OptionManager keeps the server address and warning flag in the CConfig store
 * Config\EPLicenseSystemParameter under the plug-in folder. It also checks that frmSystemOption
 * saves through that store on OK and not on Cancel. Every read goes through a new OptionManager
 * from Options, so a value that comes back must have come from the store and not from a live
 * instance.
 */
using System.Windows.Forms;
using com.obvolor.CALVORIX.EPLicense.InterfaceDef;
using com.obvolor.CALVORIX.EPLicense.Logical;
using com.obvolor.CALVORIX.EPLicense.View;
using Xunit;

namespace EPLicense.Tests
{
	public class OptionTests
	{
		/// <summary>
		/// Init must precede any property access, since it hands the manager the folder its store
		/// lives in.
		/// </summary>
		private static OptionManager Options(TestPara objPara)
		{
			OptionManager objOption = new OptionManager();
			objOption.Init(objPara);
			return objOption;
		}

		[Fact]
		public void OptionManager_KeepsOptionsAcrossInstancesInItsStore()
		{
			using (TestPara objPara = new TestPara())
			{
				OptionManager objOption = Options(objPara);
				objOption.DefaultDataIP = "127.0.0.1:8080";
				objOption.EarlyWarning = "true";

				// No save or close call is made on objOption, so setting a property is expected to
				// write straight through to the store.
				Assert.Equal("127.0.0.1:8080", Options(objPara).DefaultDataIP);
				Assert.Equal("true", Options(objPara).EarlyWarning);
				CConfig objConfig = new CConfig(objPara.SysPath + "Config\\EPLicenseSystemParameter");
				objConfig.Open();
				Assert.Equal("127.0.0.1:8080", objConfig.GetProperty("DefaultDataIP"));
			}
		}

		[Fact]
		public void OptionManager_WritesTheDefaultAddressBackWhenEmpty()
		{
			using (TestPara objPara = new TestPara())
			{
				// Reading from an empty store is expected to give a non-empty default and to write
				// that default into the store, as the following lines check.
				string strDefault = Options(objPara).DefaultDataIP;

				Assert.NotEqual("", strDefault);
				CConfig objConfig = new CConfig(objPara.SysPath + "Config\\EPLicenseSystemParameter");
				objConfig.Open();
				Assert.Equal(strDefault, objConfig.GetProperty("DefaultDataIP"));
			}
		}

		/// <summary>
		/// Controls[name] finds the button by the Name set in InitializeComponent, and PerformClick
		/// runs its Click handler as a user click would.
		/// </summary>
		private static void Click(Form objForm, string strButton)
		{
			((Button)objForm.Controls[strButton]).PerformClick();
		}

		[Fact]
		public void SettingsDialog_OkSavesAndCancelKeeps()
		{
			using (TestPara objPara = new TestPara())
			{
				Options(objPara).DefaultDataIP = "127.0.0.1:8080";
				frmSystemOption objFrm = new frmSystemOption();
				objFrm.Init(objPara);
				// Button.PerformClick does nothing while the button cannot be selected, as on a
				// hidden form, so the dialog is shown before clicking.
				objFrm.Show();
				Assert.Equal("127.0.0.1:8080", objFrm.Controls["textBox1"].Text);
				objFrm.Controls["textBox1"].Text = "127.0.0.1:8081";
				((CheckBox)objFrm.Controls["checkBox1"]).Checked = true;
				Click(objFrm, "button1");
				Assert.Equal(DialogResult.OK, objFrm.DialogResult);
				Assert.Equal("127.0.0.1:8081", Options(objPara).DefaultDataIP);
				Assert.Equal("true", Options(objPara).EarlyWarning);

				frmSystemOption objAgain = new frmSystemOption();
				objAgain.Init(objPara);
				objAgain.Show();
				// The "true" saved by OK must come back as a ticked box in a fresh dialog.
				Assert.True(((CheckBox)objAgain.Controls["checkBox1"]).Checked);
				objAgain.Controls["textBox1"].Text = "127.0.0.1:9";
				((CheckBox)objAgain.Controls["checkBox1"]).Checked = false;
				Click(objAgain, "button2");
				Assert.Equal(DialogResult.Cancel, objAgain.DialogResult);
				// Both edits made before Cancel are dropped: the store still holds 8081 and "true"
				// from the OK round.
				Assert.Equal("127.0.0.1:8081", Options(objPara).DefaultDataIP);
				Assert.Equal("true", Options(objPara).EarlyWarning);
			}
		}
	}
}
