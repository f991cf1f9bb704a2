using System.Diagnostics;
using System.IO;
using Xunit;

namespace DalroNia.Tests
{
	/// <summary>I1, I2: the installer on both database choices.</summary>
	public class InstallTests
	{
		[Theory]
		[InlineData("sqlserver")]
		[InlineData("access")]
		public void InstallsTheAdministratorAndGroups(string dbtype)
		{
			using (Site site = new Site())
			{
				string[] answers = site.Install(dbtype, "测试论坛", "站长", "secret1");
				for (int i = 0; i < answers.Length - 1; i++)
					Assert.Equal("", answers[i].Trim());
				Assert.Equal(1L, site.Scalar("select count(*) from dn_Member where Username = '站长' and GroupId = 5"));
				Assert.Equal(1L, site.Scalar("select count(*) from dn_Administrator where Username = '站长'"));
				Assert.Equal(9L, site.Scalar("select count(*) from dn_Group"));
				Assert.Contains("<Installed>true</Installed>", File.ReadAllText(Path.Combine(site.Root, "Settings", "basis.config")));
				Assert.NotEqual(302, (int)site.Send("/").StatusCode);

				// the installer removed its assembly; put back, it refuses a second run and changes nothing
				string dll = Path.Combine(site.Root, "bin", "DalroNia.Installer.dll");
				Assert.False(File.Exists(dll));
				File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "../bin/DalroNia.Installer.dll"), dll);
				site.Restarted();
				Assert.Equal("失败：论坛已经安装完成，安装模块不可再次运行！",
					site.Text("/Install/Install.aspx?action=init&ForumName=other&tableprefix=x_&dbtype=access"));
				Assert.Contains("测试论坛", File.ReadAllText(Path.Combine(site.Root, "Settings", "basis.config")));
			}
		}

		/// <summary>I1: an init step that cannot write web.config says so instead of answering as done.</summary>
		[Fact]
		public void InitSaysWhenWebConfigCannotBeWritten()
		{
			using (Site site = new Site())
			{
				string config = Path.Combine(site.Root, "web.config");
				Chattr("+i", config); // the tests run as root, who writes a read-only file
				try
				{
					Assert.Equal("失败：文件 web.config 拒绝访问，没有可写权限！",
						site.Text("/Install/Install.aspx?action=init&ForumName=x&tableprefix=dn_&dbtype=access"));
				}
				finally
				{
					Chattr("-i", config);
				}
			}
		}

		static void Chattr(string flag, string file)
		{
			using (Process p = Process.Start("chattr", flag + " \"" + file + "\""))
			{
				p.WaitForExit();
				Assert.Equal(0, p.ExitCode);
			}
		}
	}
}
