/*
 * Builds a version's relative, backslash-separated x64 release folder path.
 */
namespace WebUpdaterHelper
{
	public class VersionInfo
	{
		public string getLicenseConfiguratorReleasePath(string version)
		{
			return "LicenseConfigurator\\" + version + "\\release\\x64";
		}
	}
}
