using System;
using com.obvolor.CALVORIX.EPLicense.InterfaceDef;
using Xunit;

namespace EPLicense.Tests
{
	public class InterfaceDefTests
	{
		[Fact]
		public void CConfig_KeepsStringAndBytesAcrossCloseAndOpen()
		{
			using (TestPara objPara = new TestPara())
			{
				CConfig objConfig = new CConfig(objPara.SysPath + "Config\\store");
				objConfig.Open();
				objConfig.SetProperty("Name", "value");
				objConfig.SetProperty("Bytes", new byte[] { 1, 2, 255 });
				objConfig.Close();

				CConfig objAgain = new CConfig(objPara.SysPath + "Config\\store");
				objAgain.Open();
				byte[] arrBytValue;
				objAgain.GetProperty("Bytes", out arrBytValue);
				Assert.Equal("value", objAgain.GetProperty("Name"));
				Assert.Equal(new byte[] { 1, 2, 255 }, arrBytValue);
			}
		}

		[Fact]
		public void CConfig_MissingKeyAndRemoval()
		{
			using (TestPara objPara = new TestPara())
			{
				CConfig objConfig = new CConfig(objPara.SysPath + "Config\\store");
				objConfig.Open();
				objConfig.SetProperty("Name", "value");
				byte[] arrBytValue;
				Assert.Equal("", objConfig.GetProperty("Missing"));
				Assert.False(objConfig.HaveProPerty("Missing"));
				Assert.Throws<Exception>(() => objConfig.GetProperty("Missing", out arrBytValue));

				objConfig.RemoveProperty("Name");
				objConfig.RemoveProperty("Missing");
				objConfig.Close();
				CConfig objAgain = new CConfig(objPara.SysPath + "Config\\store");
				objAgain.Open();
				Assert.False(objAgain.HaveProPerty("Name"));
			}
		}

		[Fact]
		public void CConfig_BeforeOpen()
		{
			CConfig objConfig = new CConfig("never-opened");
			Assert.Equal("", objConfig.GetProperty("Name"));
			Assert.False(objConfig.HaveProPerty("Name"));
			objConfig.SetProperty("Name", "value");
			Assert.Throws<Exception>(() => objConfig.SetProperty("Bytes", new byte[] { 1 }));
			Assert.Throws<Exception>(() => objConfig.RemoveProperty("Name"));
			objConfig.Close();
		}

		[Fact]
		public void ConfigCollection_RemoveItemRemovesFirstEqualValueOnly()
		{
			ConfigCollection objCol = new ConfigCollection();
			foreach (string strValue in new[] { "a", "b", "a" })
				objCol.Add(new ConfigItem { ConfigValue = strValue });

			objCol.RemoveItem(new ConfigItem { ConfigValue = "a" });
			objCol.RemoveItem(new ConfigItem { ConfigValue = "none" });

			Assert.Equal(2, objCol.Count);
			Assert.Equal("b", ((ConfigItem)objCol[0]).ConfigValue);
			Assert.Equal("a", ((ConfigItem)objCol[1]).ConfigValue);
		}

		[Fact]
		public void RightCollection_GetRightDataByID()
		{
			RightCollection objCol = new RightCollection();
			RightData objFirst = new RightData { RightID = "A", RightName = "first" };
			objCol.Add(objFirst);
			objCol.Add(new RightData { RightID = "A", RightName = "second" });

			Assert.Same(objFirst, objCol.GetRightDataByID("A"));
			Assert.Null(objCol.GetRightDataByID("a"));

			RightCollection objMixed = new RightCollection();
			objMixed.Add("not a right");
			objMixed.Add(objFirst);
			Assert.Null(objMixed.GetRightDataByID("A"));
		}
	}
}
