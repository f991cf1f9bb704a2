/*
 * Checks that a fresh, uninstalled site answers the home page with a 302 redirect to the installer
 * page.
 */
using Xunit;

namespace DalroNia.Tests
{
	public class StartTests
	{
		[Fact]
		public void BeforeInstallationTheHomePageRedirectsToTheInstaller()
		{
			using (Site site = new Site())
			using (var res = site.Send("/"))
			{
				Assert.Equal(302, (int)res.StatusCode);
				Assert.EndsWith("/Install/Default.aspx", res.Headers["Location"]);
			}
		}
	}
}
