using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using log4net;

namespace Zenlelio.WELVIREL.NGPS.Controls.Wizard.Steps.PrintOptions
{
	/// <summary>
	/// What a report file tells about itself (its attributes, its preview and its size), read in
	/// the background from the file, without loading the report. <see cref="Changed"/> is raised
	/// once the reading has ended, on the thread that read.
	/// </summary>
	public class BackgroundReportMetadata
	{
		#region members

		private static readonly ILog Log = LogManager.GetLogger(typeof(BackgroundReportMetadata));

		#endregion

		#region constructors

		/// <summary>
		/// Starts reading the file. Without a path (a table report) there is nothing to read.
		/// </summary>
		public BackgroundReportMetadata(string reportPath)
		{
			ReportPath = reportPath;

			if (string.IsNullOrEmpty(reportPath))
				return;

			IsProcessing = true;
			Task.Run(() => Read(reportPath));
		}

		#endregion

		#region events

		public event EventHandler<EventArgs> Changed;

		#endregion

		#region properties

		public string ReportPath { get; }

		/// <summary>True while the file is being read.</summary>
		public bool IsProcessing { get; private set; }

		/// <summary>Whether the file was there when it was read.</summary>
		public bool IsExisting { get; private set; }

		/// <summary>Whether the file could not be read as a report.</summary>
		public bool HasError { get; private set; }

		/// <summary>The size of the file in bytes; null until read or when it does not exist.</summary>
		public long? FileSize { get; private set; }

		/// <summary>The attributes stored in the report; null until read or when missing.</summary>
		public ReportAttributes ReportAttributes { get; private set; }

		/// <summary>The preview stored in the report (frozen, so any thread may show it).</summary>
		public BitmapImage Thumbnail { get; private set; }

		#endregion

		#region methods

		private void Read(string reportPath)
		{
			try
			{
				var file = new FileInfo(reportPath);
				IsExisting = file.Exists;
				if (!IsExisting)
					return;

				FileSize = file.Length;

				using (var stream = file.OpenRead())
				using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
				{
					var attributesEntry = archive.GetEntry(Report.AttributesEntryName);
					if (attributesEntry != null)
					{
						using (var entryStream = attributesEntry.Open())
							ReportAttributes = ReportAttributes.Deserialize(entryStream);
					}

					var previewEntry = archive.GetEntry(Report.PreviewEntryName);
					if (previewEntry != null)
						Thumbnail = ReadImage(previewEntry);
				}
			}
			catch (Exception ex)
			{
				Log.Warn("Reading the metadata of report " + reportPath + " failed.", ex);
				HasError = true;
			}
			finally
			{
				IsProcessing = false;
				Changed?.Invoke(this, EventArgs.Empty);
			}
		}

		private static BitmapImage ReadImage(ZipArchiveEntry entry)
		{
			// The entry stream cannot seek, so the image is copied; OnLoad decodes it at once,
			// before the copy is closed.
			using (var entryStream = entry.Open())
			using (var memory = new MemoryStream())
			{
				entryStream.CopyTo(memory);
				memory.Position = 0;

				var image = new BitmapImage();
				image.BeginInit();
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.StreamSource = memory;
				image.EndInit();
				image.Freeze();
				return image;
			}
		}

		#endregion
	}
}
