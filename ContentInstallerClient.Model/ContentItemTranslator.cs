/*
 * Copies a marketplace content record onto a ContentItem: the name, the description with
 * whitespace collapsed, the content type and, when a latest version exists, its package address,
 * sizes and dependencies.
 */
namespace ContentInstallerClient.Model
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using Marketplace = ContentInstallerClient.Services.Marketplace.V1;

	public static class ContentItemTranslator
	{
		public static ContentItem FromMarketplace(Marketplace.Content content)
		{
			// Builds a new item keyed by the marketplace Id.
			return FromMarketplace(content, new ContentItem(content.Id));
		}

		public static ContentItem FromMarketplace(Marketplace.Content content, ContentItem contentItem)
		{
			contentItem.Name = content.Name;
			// Runs of spaces, tabs and line breaks become one space, so a line break plus indent
			// between two words leaves a single space, and the ends are trimmed.
			contentItem.Description = Regex.Replace(content.Description, @"\s+", " ").Trim();

			// The nested content type's name is preferred; the flat ContentTypeName is the
			// fallback.
			if (content.ContentType != null)
			{
				contentItem.ContentType = new FilterItem()
				{
					Name = content.ContentType.Name
				};
			}
			else
			{
				contentItem.ContentType = new FilterItem()
				{
					Name = content.ContentTypeName
				};
			}

			// Without a latest version the download fields keep whatever values the item already
			// had.
			if (content.LatestVersion != null)
			{
				// A missing package location leaves DownloadUri null, which DownloadAsync rejects;
				// a relative location throws UriFormatException here.
				contentItem.DownloadUri = content.LatestVersion.PackageLocation != null ? new Uri(content.LatestVersion.PackageLocation, UriKind.Absolute) : null;
				contentItem.DownloadSizeBytes = content.LatestVersion.DownloadSize;
				contentItem.InstallationSizeBytes = content.LatestVersion.PackageSize;
				List<Marketplace.Dependency> dependencies = content.LatestVersion.Dependencies.ToList();
				// Dependencies are appended to the item's existing collection, so the two-argument
				// form adds to whatever it already holds.
				dependencies.ForEach(
					d => contentItem.Dependencies.Add(
						new Dependency(d.Id)
						{
							Name = d.Name,
							InstallerType = d.Type,
							Description = d.Description,
							Hint = d.Value,
							HelpLink = d.HelpLink,
							IsOptional = d.Optional,
							EnableSkip = d.EnableSkip
						}));
			}

			return contentItem;
		}
	}
}
