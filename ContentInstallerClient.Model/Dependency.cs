/*
 * Holds one dependency's catalog values and its install state, and each setter raises
 * PropertyChanged only on a real change. DepFile builds these from XML attributes,
 * WebPlatformInstallerDependencyDataUpdater overwrites the name, description and help link of
 * WebPI ones, and WebPlatformInstallerDependencyInstaller sets IsInstalled after installing.
 */
namespace ContentInstallerClient.Model
{
	/// <summary>
	/// Software that content needs, and whether it is installed: null while unknown.
	/// </summary>
	public class Dependency : NotifyPropertyChangedBase
	{
		private string name;
		private string installerType;
		private string description;
		private string hint;
		private string helpLink;
		private bool isOptional;
		private bool enableSkip;
		private bool? isInstalled;

		public Dependency(string id)
		{
			this.Id = id;
		}

		public string Id { get; private set; }

		public string Name { get { return this.name; } set { this.SetProperty(ref this.name, value); } }

		/// <summary>
		/// The installer that handles it, such as WebPI.
		/// </summary>
		public string InstallerType { get { return this.installerType; } set { this.SetProperty(ref this.installerType, value); } }

		public string Description { get { return this.description; } set { this.SetProperty(ref this.description, value); } }

		/// <summary>
		/// The installer's product id.
		/// </summary>
		public string Hint { get { return this.hint; } set { this.SetProperty(ref this.hint, value); } }

		/// <summary>
		/// This is a read-only alias of Hint with no notification of its own, so a view bound to it
		/// is not told when Hint changes.
		/// </summary>
		public string InstallerProductId
		{
			get { return this.Hint; }
		}

		public string HelpLink { get { return this.helpLink; } set { this.SetProperty(ref this.helpLink, value); } }

		public bool IsOptional { get { return this.isOptional; } set { this.SetProperty(ref this.isOptional, value); } }

		public bool EnableSkip { get { return this.enableSkip; } set { this.SetProperty(ref this.enableSkip, value); } }

		public bool? IsInstalled { get { return this.isInstalled; } set { this.SetProperty(ref this.isInstalled, value); } }
	}
}
