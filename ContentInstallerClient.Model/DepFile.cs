namespace ContentInstallerClient.Model
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Linq;

	/// <summary>
	/// A DEP file, from a path or URL: a title and the dependencies to check, in the form
	/// &lt;Dependencies Title=".."&gt;&lt;Dependency Id=".." Name=".." Type="WebPI" Value=".."
	/// Description=".." HelpLink=".." Optional="false" EnableSkip="true"/&gt;&lt;/Dependencies&gt;.
	/// </summary>
	public class DepFile
	{
		private readonly XElement root;

		public DepFile(string location)
		{
			this.root = XDocument.Load(location).Root;
		}

		public string GetTitle()
		{
			return (string)this.root.Attribute("Title");
		}

		public IEnumerable<Dependency> GetAllDependencies()
		{
			return this.root.Elements("Dependency").Select(
				d => new Dependency((string)d.Attribute("Id"))
				{
					Name = (string)d.Attribute("Name"),
					InstallerType = (string)d.Attribute("Type"),
					Description = (string)d.Attribute("Description"),
					Hint = (string)d.Attribute("Value"),
					HelpLink = (string)d.Attribute("HelpLink"),
					IsOptional = (bool?)d.Attribute("Optional") ?? false,
					EnableSkip = (bool?)d.Attribute("EnableSkip") ?? false
				});
		}
	}
}
