/*
 * Loads a report file's attributes, preview image and size for one instance, reading the
 * attributes and image through ReportHelper. Both are memoized per path in static dictionaries,
 * each guarded by a lock on the dictionary itself, so later instances for the same path skip
 * re-reading the archive. A failed read is logged, its path is cached as null, and the exception
 * propagates. TryCreate turns any such failure into a null result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using JetBrains.Annotations;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.NGPS {
	public class ReportMetadata {
		/// <summary>
		/// A null value marks a path whose attributes failed to load; later lookups return that
		/// null without reading the file again.
		/// </summary>
		private static readonly Dictionary<string, ReportAttributes> ReportAttributeCache = new Dictionary<string, ReportAttributes>();
		private static readonly Dictionary<string, ChunkedMemoryBuffer> ReportImageCache = new Dictionary<string, ChunkedMemoryBuffer>();
		private static readonly ILog Log = LogManager.GetLogger(nameof(ReportMetadata));

		public ReportMetadata([NotNull] string reportPath) {
			ReportPath = reportPath;
			ReportAttributes = ReadReportAttributes(reportPath);
			Thumbnail = ReadPreviewImage(reportPath);
			FileSize = new System.IO.FileInfo(reportPath).Length;
		}

		public long FileSize { get; }
		public ReportAttributes ReportAttributes { get; }
		public BitmapImage Thumbnail { get; }

		/// <summary>
		/// Path to the report file.
		/// </summary>
		[NotNull]
		public string ReportPath { get; }

		/// <summary>
		/// Tries to create a ReportMetadata instance for given file.
		/// </summary>
		public static ReportMetadata TryCreate(string filename) {
			try {
				return new ReportMetadata(filename);
			} catch (Exception ex) {
				Log.Error($"Error creating report meta data for {filename}: {ex.Message}", ex);
			}

			return null;
		}

		private static BitmapImage ReadPreviewImage(string file) {
			lock (ReportImageCache) {
				try {
					// The cache keeps the serialized bytes rather than a BitmapImage, so each
					// instance decodes its own image.
					if (!ReportImageCache.TryGetValue(file, out var buffer))
						ReportImageCache[file] = buffer = ReportHelper.GetPreviewThumbnailChunkedMemoryStream(file).ToBuffer();

					var img = new BitmapImage();
					using (var stream = buffer.ToStream()) {
						img.BeginInit();
						img.StreamSource = stream;
						// OnLoad decodes the whole image during EndInit, so the stream can be
						// disposed right after; Freeze lets the image be used from other threads.
						img.CacheOption = BitmapCacheOption.OnLoad;
						img.EndInit();
						img.Freeze();
					}

					return img;
				} catch (Exception ex) {
					Log.InfoFormat("Unable to read report preview image for file '{0}': {1}.", file, ex.Message);
					ReportImageCache[file] = null;
					throw;
				}
			}
		}

		private static ReportAttributes ReadReportAttributes(string file) {
			lock (ReportAttributeCache) {
				if (!ReportAttributeCache.TryGetValue(file, out var attributes)) {
					try {
						ReportAttributeCache[file] = attributes = ReportHelper.GetReportAttributes(file);
					} catch (Exception ex) {
						Log.InfoFormat("Unable to read report metadata for file '{0}': {1}.", file, ex.Message);
						ReportAttributeCache[file] = null;
						throw;
					}
				}

				return attributes;
			}
		}
	}
}
