/*
 * Holds one marketplace package's catalog values and install state as bindable properties. Each
 * setter goes through SetProperty, so PropertyChanged fires only when the new value differs from
 * the stored one. Id and the Dependencies collection are set once by the constructor and can't be
 * replaced from outside, so a view bound to the collection keeps seeing every later add or remove.
 */
namespace ContentInstallerClient.Model
{
	using System;
	using System.Collections.ObjectModel;

	/// <summary>
	/// A content package of the marketplace, and the state of its install.
	/// </summary>
	public class ContentItem : NotifyPropertyChangedBase
	{
		private string name;
		private string description;
		private FilterItem contentType;
		private Uri downloadUri;
		private long downloadSizeBytes;
		private long installationSizeBytes;
		private string temporaryDownloadLocation;
		private decimal installProgress;
		private bool isInstalled;
		private string installedLocation;
		private string eulaLocation;

		public ContentItem(string id)
		{
			// Id is not checked for null, and MarketplaceContentItemDataUpdater sends it to the
			// marketplace service as the key of the content to fetch.
			this.Id = id;
			this.Dependencies = new ObservableCollection<Dependency>();
		}

		public string Id { get; private set; }

		public ObservableCollection<Dependency> Dependencies { get; private set; }

		public string Name { get { return this.name; } set { this.SetProperty(ref this.name, value); } }

		public string Description { get { return this.description; } set { this.SetProperty(ref this.description, value); } }

		/// <summary>
		/// FilterItem overrides no Equals, so SetProperty compares by reference here: assigning a
		/// new FilterItem with the same Name still raises PropertyChanged.
		/// </summary>
		public FilterItem ContentType { get { return this.contentType; } set { this.SetProperty(ref this.contentType, value); } }

		public Uri DownloadUri { get { return this.downloadUri; } set { this.SetProperty(ref this.downloadUri, value); } }

		public long DownloadSizeBytes { get { return this.downloadSizeBytes; } set { this.SetProperty(ref this.downloadSizeBytes, value); } }

		public long InstallationSizeBytes { get { return this.installationSizeBytes; } set { this.SetProperty(ref this.installationSizeBytes, value); } }

		public string TemporaryDownloadLocation { get { return this.temporaryDownloadLocation; } set { this.SetProperty(ref this.temporaryDownloadLocation, value); } }

		/// <summary>
		/// Install progress from 0 to 100.
		/// </summary>
		public decimal InstallProgress { get { return this.installProgress; } set { this.SetProperty(ref this.installProgress, value); } }

		public bool IsInstalled { get { return this.isInstalled; } set { this.SetProperty(ref this.isInstalled, value); } }

		public string InstalledLocation { get { return this.installedLocation; } set { this.SetProperty(ref this.installedLocation, value); } }

		public string EulaLocation { get { return this.eulaLocation; } set { this.SetProperty(ref this.eulaLocation, value); } }
	}
}
