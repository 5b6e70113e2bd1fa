/*
 * Holds the chosen content items and the install folder; Dependencies is computed on every read,
 * not stored.
 */
namespace ContentInstallerClient.Model
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	/// <summary>
	/// The content items to install, and where.
	/// </summary>
	public class ShoppingCart : NotifyPropertyChangedBase
	{
		private string installLocation;

		public ShoppingCart()
		{
			this.ContentItems = new ObservableCollection<ContentItem>();
			// Adding, removing or clearing items makes bound views read Dependencies again, but a
			// change inside one item's own Dependencies list raises nothing here.
			this.ContentItems.CollectionChanged += (s, e) => this.RaisePropertyChanged("Dependencies");
		}

		public ObservableCollection<ContentItem> ContentItems { get; private set; }

		public string InstallLocation { get { return this.installLocation; } set { this.SetProperty(ref this.installLocation, value); } }

		/// <summary>
		/// The dependencies of the items, once per Id.
		/// </summary>
		public IEnumerable<Dependency> Dependencies
		{
			// For example, items listing X, Y and Y, Z give X, Y, Z, keeping the first object of
			// each Id in item order.
			get { return this.ContentItems.SelectMany(i => i.Dependencies).GroupBy(d => d.Id).Select(g => g.First()).ToList(); }
		}

		public void Add(ContentItem item)
		{
			this.ContentItems.Add(item);
		}

		public void Clear()
		{
			this.ContentItems.Clear();
		}
	}
}
