/*
 * Downloads each content package that is not yet installed, at most four at a time, and extracts
 * it into its own folder under InstallLocation, reporting progress and completion through the base
 * command's events. DoExecution hooks the progress and completion trackers, starts a timeout timer
 * and queues one download per item. Each download's completion handler unzips the package and
 * raises ItemCompleted, and the TrackCompleted handler raises Completed once the count covers
 * every item. Per-item progress runs from 0 to 50 while downloading and from 50 to 100 while
 * extracting. A shared error flag and the timer can each cut the run short, and either path
 * reports its exception through Completed.
 */
namespace ContentInstallerClient.Model
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Windows.Threading;
	using Ionic.Zip;

	public class ContentItemInstaller : ProcessItemsCommand<ContentItem>, IDisposable
	{
		private readonly object progressSyncLock = new object();
		private readonly object unzipProgressSyncLock = new object();
		private readonly object asyncErrorSyncLock = new object();
		/// <summary>
		/// Clients whose downloads may still be running; AbortDownloads cancels them and each
		/// completion handler removes its own client.
		/// </summary>
		private readonly IList<WebClient> webClients = new List<WebClient>();
		private readonly AutoResetEvent completedEvent = new AutoResetEvent(false);
		/// <summary>
		/// DownloadAsync takes a slot before starting, and the completion handler or its catch
		/// returns it, so a fifth call blocks the DoExecution loop until a running download ends.
		/// </summary>
		private readonly Semaphore downloadsControl = new Semaphore(4, 4); // Maximum concurrency of 4

		/// <summary>
		/// Time of the last download or extraction progress; the timer measures stalls from it.
		/// </summary>
		private DateTime lastTimeoutCheck;
		/// <summary>
		/// Set by OnAsyncError; it stops further extraction and keeps TrackCompleted from raising
		/// Completed after the error has already done so.
		/// </summary>
		private volatile bool hadAsyncError;
		private DispatcherTimer timeOutTimer;

		public string InstallLocation
		{
			get;
			set;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected override void DoExecution(IEnumerable<ContentItem> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException("items");
			}

			// Throws before any state or event handler is touched, so a missing folder fails at
			// the call rather than through Completed.
			this.VerifyInstallLocationExists();

			this.lastTimeoutCheck = DateTime.Now;
			this.hadAsyncError = false;
			this.RaiseProgressChanged(0);
			// Both trackers take the full item list, so already-installed items count toward the
			// progress and completion totals.
			this.TrackProgress(items);
			this.TrackCompleted(items);

			IEnumerable<ContentItem> itemsToInstall =
				from o in items
				where !o.IsInstalled
				select o;

			// With nothing to download no item completes, so the install completes here.
			if (!itemsToInstall.Any())
			{
				this.RaiseCompleted();
				return;
			}

			// Ticks every 10 seconds but aborts only after 15 seconds without progress: with the
			// last progress at 3 s, the tick at 10 s sees 7 s and waits, and the tick at 20 s sees
			// 17 s and aborts.
			this.timeOutTimer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = TimeSpan.FromSeconds(10) };
			this.timeOutTimer.Tick +=
				(sender, args) =>
				{
					if ((DateTime.Now - this.lastTimeoutCheck).TotalSeconds > 15)
					{
						this.lastTimeoutCheck = DateTime.Now;
						this.timeOutTimer.Stop();

						this.AbortDownloads();
						this.RaiseCompleted(new TimeoutException("Some items have timed out."));
					}
				};

			this.timeOutTimer.Start();

			// The downloads start after the timer exists, since the last one to complete stops it.
			foreach (ContentItem item in itemsToInstall)
			{
				// Each call can block on the download semaphore, so this loop returns only once
				// the last download has been started.
				this.DownloadAsync(item);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.completedEvent != null)
				{
					this.completedEvent.Dispose();
				}

				this.timeOutTimer = null;
			}
		}

		private static decimal CalculateProgress(decimal progressValue, decimal progressMax)
		{
			// If the hundred here is changed, then also change the hard-coded hundreds when progress
			// is set such that it remains correct
			decimal progress = 0;
			if (progressMax > 0)
			{
				// For example 250 of 1000 gives 25; the result is clamped to 0 to 100, and a zero
				// maximum yields 0.
				progress = Math.Max(Math.Min((progressValue * 100) / progressMax, 100), 0);
			}

			return progress;
		}

		private void TrackProgress(IEnumerable<ContentItem> items)
		{
			// Installed items start at 100: three items with one installed, one at 40 and one at 0
			// sum to 140 against a maximum of 300.
			Dictionary<ContentItem, decimal> progressValues =
				items.ToDictionary(
					item => item,
					item => item.IsInstalled ? 100 : 0m);

			decimal progressMax = items.Count() * 100;

			this.ItemProgressChanged +=
				(s, e) =>
				{
					e.Item.InstallProgress = e.Progress;

					decimal progress;

					// The lock keeps the update and the sum consistent when several items report
					// at once.
					lock (this.progressSyncLock)
					{
						progressValues[e.Item] = e.Progress;
						progress = progressValues.Values.Sum();
					}

					this.RaiseProgressChanged(progress, progressMax);
				};
		}

		private void TrackCompleted(IEnumerable<ContentItem> items)
		{
			var itemCount = items.Count();
			// Already-installed items count as completed from the start. If every item is already
			// installed, no download runs and DoExecution raises Completed itself.
			var itemsCompleted = items.Count(o => o.IsInstalled);

			this.ItemCompleted +=
				(s, e) =>
				{
					// With five items of which two are installed, the count starts at 2 and
					// reaches 5 on the third finished extraction.
					itemsCompleted++;
					if (itemsCompleted >= itemCount && !this.hadAsyncError)
					{
						this.timeOutTimer.Stop();
						this.RaiseCompleted();
					}
				};
		}

		private void AbortDownloads()
		{
			// A copy is iterated because completion handlers remove clients from the list.
			foreach (WebClient webClient in this.webClients.ToArray())
			{
				webClient.CancelAsync();
			}
		}

		private void DownloadAsync(ContentItem item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}

			if (item.DownloadUri == null)
			{
				throw new ArgumentNullException("item", "The download URI for the content item is null.");
			}

			this.downloadsControl.WaitOne();
			try
			{
				item.InstallProgress = 0;
				this.RaiseItemProgressChanged(item, 0);

				item.TemporaryDownloadLocation = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());

				using (WebClient client = new WebClient())
				{
					this.webClients.Add(client);
					client.DownloadProgressChanged +=
						(o, e) =>
						{
							this.lastTimeoutCheck = DateTime.Now;
							// Download fills the first half of the item's progress: 80 percent
							// downloaded reports 40. Each event also resets the stall clock.
							this.RaiseItemProgressChanged(item, (decimal)e.ProgressPercentage / 2);
						};

					client.DownloadFileCompleted +=
						(o, e) =>
						{
							if (this.webClients.Contains(client))
							{
								this.webClients.Remove(client);
							}

							try
							{
								// The only cancellation shown comes from AbortDownloads after a
								// timeout, which has already raised Completed, so the item is
								// neither reported nor unzipped; the finally still frees the slot.
								if (e.Cancelled)
								{
									return;
								}

								if (e.Error != null)
								{
									this.OnAsyncError(e.Error);
								}
								else
								{
									this.Unzip(item);
								}
							}
							finally
							{
								this.downloadsControl.Release();
								// The package is not needed once it is unzipped, failed or cancelled.
								File.Delete(item.TemporaryDownloadLocation);
							}
						};

					client.DownloadFileAsync(item.DownloadUri, item.TemporaryDownloadLocation);
				}
			}
			catch (Exception ex)
			{
				// If the download cannot be started, the slot taken above is returned here and the
				// failure ends the whole install through OnAsyncError.
				this.downloadsControl.Release();
				this.OnAsyncError(ex);
			}
		}

		private void Unzip(ContentItem item)
		{
			try
			{
				using (ZipFile zipFile = ZipFile.Read(item.TemporaryDownloadLocation))
				{
					// Total uncompressed bytes of all entries are the maximum for extraction
					// progress.
					decimal unzipBytesMax = zipFile.Sum(x => x.UncompressedSize);

					Dictionary<ZipEntry, decimal> unzipBytesValues = new Dictionary<ZipEntry, decimal>(zipFile.Count);
					foreach (var entry in zipFile)
					{
						if (this.hadAsyncError)
						{
							return;
						}

						// Every entry starts at zero so the running sum covers the whole archive.
						unzipBytesValues.Add(entry, 0);
					}

					zipFile.ExtractProgress +=
						(sender, e) =>
						{
							lock (this.unzipProgressSyncLock)
							{
								if (e.EventType == ZipProgressEventType.Extracting_EntryBytesWritten)
								{
									this.lastTimeoutCheck = DateTime.Now;

									unzipBytesValues[e.CurrentEntry] = e.BytesTransferred;

									decimal unzipBytesProgressValue = unzipBytesValues.Values.Sum();
									// Extraction fills the second half: 250 of 1000 bytes gives
									// 25, halved to 12.5, so the item reports 62.5.
									decimal unzipBytesProgress = CalculateProgress(unzipBytesProgressValue, unzipBytesMax) / 2;
									decimal itemProgress = 50 + unzipBytesProgress;

									this.RaiseItemProgressChanged(item, itemProgress);
								}
							}
						};

					// The folder name is the item Id with its content type and an underscore
					// removed, ignoring case, then stripped of whitespace, inside a folder named
					// after the content type plus "s".
					string extractSubDirectory = Regex.Replace(item.Id, item.ContentType + "_", string.Empty, RegexOptions.IgnoreCase);
					string extractDestination = Path.Combine(this.InstallLocation, item.ContentType + "s");

					string zipSubDirectory = Path.Combine(extractDestination, Regex.Replace(extractSubDirectory, @"\s+", string.Empty));
					if (Directory.Exists(zipSubDirectory))
					{
						// If Foo exists alongside Foo (1) and Foo (3), the next number is 4 and
						// extraction goes to Foo (4); with no numbered siblings it becomes Foo
						// (1).
						Regex zipSubDirectoryRegex = new Regex(Regex.Escape(Path.GetFileName(zipSubDirectory)) + @"\s\((\d+)\)$");
						var versionInts =
							from d in Directory.GetDirectories(extractDestination)
							where zipSubDirectoryRegex.Match(d).Success
							select int.Parse(zipSubDirectoryRegex.Match(d).Groups[1].Value);

						int maxVersion = versionInts.Count() > 0 ? versionInts.Max() + 1 : 1;

						zipSubDirectory = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", zipSubDirectory, maxVersion);
					}

					foreach (var entry in zipFile)
					{
						// Every entry is checked before any is written, so a package with an entry
						// resolving outside the folder writes nothing, and the exception reaches
						// OnAsyncError through the catch below.
						if (!IsWithinDirectory(zipSubDirectory, entry.FileName))
						{
							throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "The package entry '{0}' lies outside the extraction folder.", entry.FileName));
						}
					}

					foreach (var entry in zipFile)
					{
						// Another item's failure stops extraction between entries and leaves this
						// item unmarked as installed.
						if (this.hadAsyncError)
						{
							return;
						}

						entry.Extract(zipSubDirectory);
					}

					// Location and state are set before ItemCompleted so its handlers see the
					// final values.
					item.InstalledLocation = zipSubDirectory;
					item.InstallProgress = 100;
					item.IsInstalled = true;

					this.RaiseItemCompleted(item);
				}
			}
			catch (Exception ex)
			{
				this.OnAsyncError(ex);
			}
		}

		private static bool IsWithinDirectory(string baseDirectory, string entryName)
		{
			string basePath = Path.GetFullPath(baseDirectory);
			// The trailing separator keeps a sibling such as Foo2 from passing the prefix test for
			// Foo; an entry like ..\x resolves above the base and fails the test.
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				basePath += Path.DirectorySeparatorChar;
			}

			string targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
			return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		private void VerifyInstallLocationExists()
		{
			if (string.IsNullOrEmpty(this.InstallLocation))
			{
				throw new InvalidOperationException("Install location not specified. Can not install content.");
			}

			if (!Directory.Exists(this.InstallLocation))
			{
				throw new InvalidOperationException(string.Format("Install location '{0}' does not exist. Can not install content.", this.InstallLocation));
			}
		}

		private void OnAsyncError(Exception ex)
		{
			// The check is repeated inside the lock, so concurrent failures raise Completed only
			// once, with the first exception. The timeout timer stops, so no timeout follows.
			if (!this.hadAsyncError)
			{
				lock (this.asyncErrorSyncLock)
				{
					if (!this.hadAsyncError)
					{
						this.hadAsyncError = true;
						this.timeOutTimer.Stop();
						this.RaiseCompleted(ex);
					}
				}
			}
		}
	}
}
