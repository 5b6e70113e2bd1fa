/*
 * Tells ProcessItemsWorker how to copy a Dependency: CloneItem makes a new object with the same Id
 * and all values, and CopyValuesTo writes every value, IsInstalled included, onto an existing one.
 */
namespace ContentInstallerClient.Model
{
	using System;

	public class DependencyWorker : ProcessItemsWorker<Dependency>
	{
		public DependencyWorker(IProcessItemsCommand<Dependency> command)
			: base(command)
		{
		}

		protected override Dependency CloneItem(Dependency item)
		{
			var result = new Dependency(item.Id);
			this.CopyValuesTo(item, result);
			return result;
		}

		protected override void CopyValuesTo(Dependency source, Dependency destination)
		{
			// Both copy methods throw ArgumentException when the Ids differ, so the values of one
			// dependency are never written onto another.
			if (source.Id != destination.Id)
			{
				throw new ArgumentException("Destination ID does not match source ID.");
			}

			destination.Name = source.Name;
			destination.InstallerType = source.InstallerType;
			destination.Description = source.Description;
			destination.Hint = source.Hint;
			destination.HelpLink = source.HelpLink;
			destination.IsOptional = source.IsOptional;
			destination.EnableSkip = source.EnableSkip;
			destination.IsInstalled = source.IsInstalled;
		}

		/// <summary>
		/// A dependency holds no progress of its own: its values come back when it completes.
		/// </summary>
		protected override void CopyProgressTo(Dependency source, Dependency destination)
		{
			if (source.Id != destination.Id)
			{
				throw new ArgumentException("Destination ID does not match source ID.");
			}
		}
	}
}
