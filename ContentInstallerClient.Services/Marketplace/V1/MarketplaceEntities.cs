/*
 * Declares the client-side OData entity classes. DataServiceKey names each type's key property, Id
 * for most and Name for ContentType and Technology, and the WCF Data Services client uses it to
 * identify entities. Navigation properties link content to its type and latest version, a version
 * back to its content and on to its dependencies, and a group to its contents.
 */
using System.Collections.ObjectModel;
using System.Data.Services.Common;

namespace ContentInstallerClient.Services.Marketplace.V1
{
    /// <summary>
    /// The marketplace's entity types, with the properties that this client reads or names in its
    /// queries. The server's type names are mapped to these by MarketplaceContext.
    /// </summary>
    [DataServiceKey("Id")]
    public partial class Content
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ContentTypeName { get; set; }
        public ContentType ContentType { get; set; }
        public ContentVersion LatestVersion { get; set; }
    }

    [DataServiceKey("Name")]
    public partial class ContentType
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    [DataServiceKey("Name")]
    public partial class Technology
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }

    [DataServiceKey("Id")]
    public partial class ContentVersion
    {
        /// <summary>
        /// Collections start empty rather than null, so a version or group with no related entities
        /// still gives a usable list; the setter replaces the collection outright.
        /// </summary>
        private Collection<Dependency> dependencies = new Collection<Dependency>();

        public string Id { get; set; }
        public string PackageLocation { get; set; }
        public long DownloadSize { get; set; }
        public long PackageSize { get; set; }
        /// <summary>Seconds since 1970-01-01.</summary>
        public long PublishedDate { get; set; }
        public Content Content { get; set; }
        public Collection<Dependency> Dependencies { get { return this.dependencies; } set { this.dependencies = value; } }
    }

    [DataServiceKey("Id")]
    public partial class Dependency
    {
        public string Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Type, Value and Optional share their names with the DEP file attributes that DepFile
        /// reads into the model's InstallerType, Hint and IsOptional.
        /// </summary>
        public string Type { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
        public string HelpLink { get; set; }
        public bool Optional { get; set; }
        public bool EnableSkip { get; set; }
    }

    [DataServiceKey("Id")]
    public partial class ContentGroup
    {
        private Collection<Content> contents = new Collection<Content>();

        public string Id { get; set; }
        public Collection<Content> Contents { get { return this.contents; } set { this.contents = value; } }
    }

    [DataServiceKey("Id")]
    public partial class SpotlightPublication
    {
        public string Id { get; set; }
    }

    [DataServiceKey("Id")]
    public partial class Tag
    {
        public string Id { get; set; }
    }
}
