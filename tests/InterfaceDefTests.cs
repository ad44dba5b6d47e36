/*
 * Pins down CConfig, a named property store that is opened, changed and closed, and kept in a
 * file, plus two collection lookups. Store tests work inside a private TestPara folder and open a
 * second CConfig on the same name to show what reached the disk.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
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
				// The name has no extension (the plain-name test finds the file as
				// store.EPLicense), and the Config subfolder is not created by the test.
				CConfig objConfig = new CConfig(objPara.SysPath + "Config\\store");
				objConfig.Open();
				objConfig.SetProperty("Name", "value");
				objConfig.SetProperty("Bytes", new byte[] { 1, 2, 255 });
				objConfig.SetProperty("Empty", "");
				objConfig.SetProperty("NoBytes", new byte[0]);
				// Only what is written by this point can be seen by the second instance opened
				// below.
				objConfig.Close();

				CConfig objAgain = new CConfig(objPara.SysPath + "Config\\store");
				objAgain.Open();
				byte[] arrBytValue;
				objAgain.GetProperty("Bytes", out arrBytValue);
				Assert.Equal("value", objAgain.GetProperty("Name"));
				Assert.Equal(new byte[] { 1, 2, 255 }, arrBytValue);

				// An empty value is saved as a Value with no text: it reads back empty and can be set again.
				objAgain.GetProperty("NoBytes", out arrBytValue);
				Assert.Empty(arrBytValue);
				Assert.Equal("", objAgain.GetProperty("Empty"));
				// GetProperty also gives "" for a missing key, so HaveProPerty is the only way to
				// tell an empty value from an absent one.
				Assert.True(objAgain.HaveProPerty("Empty"));
				objAgain.SetProperty("Empty", "set");
				objAgain.SetProperty("NoBytes", new byte[] { 3 });
				Assert.Equal("set", objAgain.GetProperty("Empty"));
			}
		}

		[Fact]
		public void CConfig_PlainNameIsCreatedInTheCurrentFolder()
		{
			using (TestPara objPara = new TestPara())
			{
				string strCurrent = Environment.CurrentDirectory;
				// The current directory is process-wide; changing it works here because TestPara's
				// assembly attribute runs tests one at a time, and the finally restores it for the
				// rest.
				Environment.CurrentDirectory = objPara.SysPath;
				try
				{
					new CConfig("store").Open();
				}
				finally
				{
					Environment.CurrentDirectory = strCurrent;
				}
				Assert.True(File.Exists(objPara.SysPath + "store.EPLicense"));
			}
		}

		[Fact]
		public void CConfig_FinalizerDropsASaveThatFails()
		{
			using (TestPara objPara = new TestPara())
			{
				// A value is set but never closed, and the folder is then removed, so the save the
				// finalizer attempts has nowhere to go; passing means the process survived.
				LeaveUnsaved(objPara.SysPath + "Gone\\store");
				Directory.Delete(objPara.SysPath + "Gone", true);
				// Without the catch the save's exception on the finalizer thread ends the process.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}
		}

		/// <summary>
		/// NoInlining keeps the CConfig local in its own frame, so it is unreachable once this
		/// returns and GC.Collect can finalise it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void LeaveUnsaved(string strName)
		{
			CConfig objConfig = new CConfig(strName);
			objConfig.Open();
			objConfig.SetProperty("Name", "value");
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
				// Assert.Throws matches the exact type, so the byte overload must throw plain
				// System.Exception for a missing key, unlike the string overload.
				Assert.Throws<Exception>(() => objConfig.GetProperty("Missing", out arrBytValue));

				objConfig.RemoveProperty("Name");
				// Removing a key that is not there is expected not to throw.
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
			// Before Open, string reads and writes are expected to pass quietly while byte writes
			// and removal throw, and Close must still succeed.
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

			// The match is by ConfigValue on a new instance, not by reference, and only the first
			// "a" goes, leaving b,a; an unknown value changes nothing.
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

			// With duplicate IDs the first added wins, and the lookup is case-sensitive, so "a"
			// finds nothing.
			Assert.Same(objFirst, objCol.GetRightDataByID("A"));
			Assert.Null(objCol.GetRightDataByID("a"));

			RightCollection objMixed = new RightCollection();
			objMixed.Add("not a right");
			objMixed.Add(objFirst);
			// The expectation is null, so the lookup is not expected to skip the non-RightData
			// entry and reach objFirst behind it.
			Assert.Null(objMixed.GetRightDataByID("A"));
		}
	}
}
