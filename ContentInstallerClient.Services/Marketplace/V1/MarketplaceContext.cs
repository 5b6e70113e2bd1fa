using System;
using System.Data.Services.Client;
using System.Data.Services.Common;

namespace ContentInstallerClient.Services.Marketplace.V1
{
    /// <summary>
    /// There are no comments for MarketplaceContext in the schema.
    /// </summary>
    public class MarketplaceContext : global::System.Data.Services.Client.DataServiceContext
    {
        /// <summary>
        /// One query per entity set is created lazily by the matching property below and then
        /// reused.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<Content> _Contents;
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<ContentGroup> _ContentGroups;
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<ContentType> _ContentTypes;
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<ContentVersion> _ContentVersions;
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<Dependency> _Dependencies;
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<SpotlightPublication> _SpotlightPublications;
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<Tag> _Tags;
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        private global::System.Data.Services.Client.DataServiceQuery<Technology> _Technologies;

        /// <summary>
        /// Initialize a new MarketplaceContext object.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public MarketplaceContext(global::System.Uri serviceRoot) : 
                base(serviceRoot)
        {
            // The mappers are set in the constructor so that every request, from the first one on,
            // translates between the server's type names and the client's.
            this.ResolveName = new global::System.Func<global::System.Type, string>(this.ResolveNameFromType);
            this.ResolveType = new global::System.Func<string, global::System.Type>(this.ResolveTypeFromName);
        }

        /// <summary>
        /// Since the namespace configured for this service reference
        /// in Visual Studio is different from the one indicated in the
        /// server schema, use type-mappers to map between the two.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        protected global::System.Type ResolveTypeFromName(string typeName)
        {
            // Substring(25) removes exactly the length of "ContentInstaller.V1.Model" and keeps
            // the leading dot. For example, "ContentInstaller.V1.Model.Content" becomes
            // "ContentInstallerClient.Services.Marketplace.V1.Content".
            if (typeName.StartsWith("ContentInstaller.V1.Model", global::System.StringComparison.Ordinal))
            {
                // Passing false for throwOnError means an unknown type name gives null instead of
                // an exception.
                return this.GetType().Assembly.GetType(string.Concat("ContentInstallerClient.Services.Marketplace.V1", typeName.Substring(25)), false);
            }
            // Returning null for names outside the server namespace leaves their resolution to the
            // client's default handling.
            return null;
        }

        /// <summary>
        /// Since the namespace configured for this service reference
        /// in Visual Studio is different from the one indicated in the
        /// server schema, use type-mappers to map between the two.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        protected string ResolveNameFromType(global::System.Type clientType)
        {
            // Only types in the client's V1 namespace are renamed; the ordinal comparison means
            // the match is exact and case-sensitive.
            if (clientType.Namespace.Equals("ContentInstallerClient.Services.Marketplace.V1", global::System.StringComparison.Ordinal))
            {
                // The server expects the schema namespace followed by the bare class name, which
                // reverses what ResolveTypeFromName does.
                return string.Concat("ContentInstaller.V1.Model.", clientType.Name);
            }
            return null;
        }
        /// <summary>
        /// There are no comments for Contents in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<Content> Contents
        {
            get
            {
                // The query is built on first access and the same instance is returned afterwards.
                // The null check has no lock, so two threads might each build one.
                if ((this._Contents == null))
                {
                    this._Contents = base.CreateQuery<Content>("Contents");
                }
                return this._Contents;
            }
        }
        /// <summary>
        /// There are no comments for ContentGroups in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<ContentGroup> ContentGroups
        {
            get
            {
                if ((this._ContentGroups == null))
                {
                    this._ContentGroups = base.CreateQuery<ContentGroup>("ContentGroups");
                }
                return this._ContentGroups;
            }
        }
        /// <summary>
        /// There are no comments for ContentTypes in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<ContentType> ContentTypes
        {
            get
            {
                if ((this._ContentTypes == null))
                {
                    this._ContentTypes = base.CreateQuery<ContentType>("ContentTypes");
                }
                return this._ContentTypes;
            }
        }
        /// <summary>
        /// There are no comments for ContentVersions in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<ContentVersion> ContentVersions
        {
            get
            {
                if ((this._ContentVersions == null))
                {
                    this._ContentVersions = base.CreateQuery<ContentVersion>("ContentVersions");
                }
                return this._ContentVersions;
            }
        }
        /// <summary>
        /// There are no comments for Dependencies in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<Dependency> Dependencies
        {
            get
            {
                if ((this._Dependencies == null))
                {
                    this._Dependencies = base.CreateQuery<Dependency>("Dependencies");
                }
                return this._Dependencies;
            }
        }
        /// <summary>
        /// There are no comments for SpotlightPublications in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<SpotlightPublication> SpotlightPublications
        {
            get
            {
                if ((this._SpotlightPublications == null))
                {
                    this._SpotlightPublications = base.CreateQuery<SpotlightPublication>("SpotlightPublications");
                }
                return this._SpotlightPublications;
            }
        }
        /// <summary>
        /// There are no comments for Tags in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<Tag> Tags
        {
            get
            {
                if ((this._Tags == null))
                {
                    this._Tags = base.CreateQuery<Tag>("Tags");
                }
                return this._Tags;
            }
        }
        /// <summary>
        /// There are no comments for Technologies in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public global::System.Data.Services.Client.DataServiceQuery<Technology> Technologies
        {
            get
            {
                if ((this._Technologies == null))
                {
                    this._Technologies = base.CreateQuery<Technology>("Technologies");
                }
                return this._Technologies;
            }
        }
        /// <summary>
        /// There are no comments for Contents in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToContents(Content content)
        {
            // This only queues the object for insertion in the context; nothing is sent until
            // changes are saved.
            base.AddObject("Contents", content);
        }
        /// <summary>
        /// There are no comments for ContentGroups in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToContentGroups(ContentGroup contentGroup)
        {
            base.AddObject("ContentGroups", contentGroup);
        }
        /// <summary>
        /// There are no comments for ContentTypes in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToContentTypes(ContentType contentType)
        {
            base.AddObject("ContentTypes", contentType);
        }
        /// <summary>
        /// There are no comments for ContentVersions in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToContentVersions(ContentVersion contentVersion)
        {
            base.AddObject("ContentVersions", contentVersion);
        }
        /// <summary>
        /// There are no comments for Dependencies in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToDependencies(Dependency dependency)
        {
            base.AddObject("Dependencies", dependency);
        }
        /// <summary>
        /// There are no comments for SpotlightPublications in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToSpotlightPublications(SpotlightPublication spotlightPublication)
        {
            base.AddObject("SpotlightPublications", spotlightPublication);
        }
        /// <summary>
        /// There are no comments for Tags in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToTags(Tag tag)
        {
            base.AddObject("Tags", tag);
        }
        /// <summary>
        /// There are no comments for Technologies in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("System.Data.Services.Design", "1.0.0")]
        public void AddToTechnologies(Technology technology)
        {
            base.AddObject("Technologies", technology);
        }
    }
}
