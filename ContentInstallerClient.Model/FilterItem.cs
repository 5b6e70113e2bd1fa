namespace ContentInstallerClient.Model
{
	/// <summary>
	/// A name that content is filtered by, such as its content type.
	/// </summary>
	public class FilterItem
	{
		public string Name { get; set; }

		/// <summary>
		/// The name, as ContentItemInstaller joins it into folder names.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}
	}
}
