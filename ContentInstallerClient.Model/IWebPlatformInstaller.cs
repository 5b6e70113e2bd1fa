namespace ContentInstallerClient.Model
{
	using Microsoft.Web.PlatformInstaller;

	/// <summary>
	/// The Web Platform Installer, with its product list.
	/// </summary>
	public interface IWebPlatformInstaller
	{
		void Initialize();

		ProductManager GetProductManager();
	}
}
