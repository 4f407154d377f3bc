using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;

using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.IO.Compression;

namespace Zenlelio.WELVIREL.NGPS {
	/// <summary>
	/// Provides some helper methods for report handling.
	/// </summary>
	public static class ReportHelper {
		/// <summary>
		/// Created on first use and then shared by every caller, so each fallback preview returns a
		/// fresh stream over the same 48x48 blank bitmap buffer.
		/// </summary>
		private static readonly Lazy<ChunkedMemoryBuffer> DefaultThumbnail = new Lazy<ChunkedMemoryBuffer>(CreateDefaultThumbnail);

		private static ChunkedMemoryBuffer CreateDefaultThumbnail() {
			using (var defaultThumbnail = new Bitmap(48, 48)) {
				var encodedImage = MemoryEfficientImage.Create(defaultThumbnail, String.Empty);
				return encodedImage.SerializedImage;
			}
		}

		/// <summary>
		/// Retrieves a zip filestream with extracted thumbnails from the given .g4.
		/// </summary>
		/// <param name="fileName">The g4 file to extract from</param>
		public static ChunkedMemoryStream GetThumbnailsZipStream(string fileName) {
			var memoryStream = new ChunkedMemoryStream();

			// The output archive leaves the memory stream open on dispose, so it can be rewound
			// and returned; the archive must be disposed first so its central directory is
			// written.
			using (var zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true, Encoding.UTF8)) {
				// FileShare.ReadWrite lets the file be read while another process still has it
				// open for writing.
				using (var zipFileArchive = new ZipArchive(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), ZipArchiveMode.Read, false, Encoding.UTF8)) {
					foreach (var entry in zipFileArchive.Entries) {
						if (entry.FullName.StartsWith("Thumbnail")) {
							var extension = Path.GetExtension(entry.FullName);
							// A root-level "Thumbnail.*" entry becomes "Preview.ext", while
							// "Thumbnails/3.png" loses everything up to the first slash and
							// becomes "3.png".
							var newName = !entry.FullName.Contains("/")  // Generate valid thumbnail zip
								? "Preview" + extension  // Template g4 thumbnail
								: entry.FullName.Substring(entry.FullName.IndexOf('/') + 1);  // Report g4 thumbnail
							using (var stream = zipArchive.CreateEntry(newName).Open()) {
								entry.ToBuffer().WriteToStream(stream);
							}
						}
					}
				}
			}
			// Rewound so the caller reads from the start instead of from the end of the written
			// data.
			memoryStream.Position = 0;
			return memoryStream;
		}

		/// <summary>
		/// Retrieves the preview chunked memory stream of the report. Returns a default image, if the report does not contain a preview image.
		/// </summary>
		/// <param name="stream">The stream of the report.</param>
		public static ChunkedMemoryStream GetPreviewThumbnailChunkedMemoryStream(Stream stream) {
			// The caller's stream is left open, so the caller still owns it and must dispose it.
			using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true, Encoding.UTF8)) {
				// The entry is copied into a buffer before the archive is disposed, so the
				// returned stream does not depend on the archive.
				return GetPreviewThubmnailInternal(archive, entry => entry.ToBuffer().ToStream()) ?? DefaultThumbnail.Value.ToStream();
			}
		}

		/// <summary>
		/// Retrieves the preview chunked memory stream of the report according to the given filename. Returns a default image, if the report does not contain a preview image.
		/// </summary>
		/// <param name="fileName">The filename of the report.</param>
		public static ChunkedMemoryStream GetPreviewThumbnailChunkedMemoryStream(string fileName) {
			using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536)) {
				return GetPreviewThumbnailChunkedMemoryStream(fileStream);
			}
		}

		/// <summary>
		/// Retrieves the preview memory byte array of the report according to the given filename. Returns null if the report does not contain a preview image.
		/// </summary>
		/// <param name="fileName">The filename of the report.</param>
		public static byte[] GetPreviewThumbnailMemoryByteArray(string fileName) {
			using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 65536)) {
				using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read, false, Encoding.UTF8)) {
					return GetPreviewThubmnailInternal(archive, ZipHelper.ToArray);
				}
			}
		}

		/// <summary>
		/// Retrieves the preview generic of the report via the given report zip archive. Returns default T if the report does not contain a preview image.
		/// </summary>
		/// <param name="zipArchive">The zip archive.</param>
		/// <param name="delegateFunction">The Func&lt;ZipArchiveEntry, T&gt; </param>
		/// <typeparam name="T">Generic type T of the method.</typeparam>
		private static T GetPreviewThubmnailInternal<T>(ZipArchive zipArchive, Func<ZipArchiveEntry, T> delegateFunction) {
			// A JPEG thumbnail takes precedence when both formats are present.
			var fileEntry = zipArchive.GetEntry("Thumbnail.jpg") ?? zipArchive.GetEntry("Thumbnail.png");
			if (fileEntry == null) {
				return default(T);
			}
			return delegateFunction.Invoke(fileEntry);
		}

		/// <summary>
		/// Retrieves the thumbnail chunked memory stream for report or template.
		/// </summary>
		/// <param name="fileName">The filename of the report or template.</param>
		/// <param name="pageIndex">The index of the report or template page. If less zero, the master page be taken.</param>
		/// <returns></returns>
		public static ChunkedMemoryStream GetThumbnailChunkedMemoryStream(string fileName, int pageIndex) {
			return GetThumbnailInternal(fileName, pageIndex, (entry) => entry.ToBuffer().ToStream());
		}

		/// <summary>
		/// Retrieves the thumbnail memory byte array for report or template.
		/// </summary>
		/// <param name="fileName">The filename of the report or template.</param>
		/// <param name="pageIndex">The index of the report or template page. If less zero, the master page be taken.</param>
		/// <returns></returns>
		public static byte[] GetThumbnailMemoryByteArray(string fileName, int pageIndex) {
			return GetThumbnailInternal(fileName, pageIndex, ZipHelper.ToArray);
		}

		/// <summary>
		/// Retrieves the thumbnail generic of the report or template via the given report zip archive.
		/// </summary>
		/// <param name="fileName">The filename of the report or template.</param>
		/// <param name="pageIndex">The index of the report or template page. If less zero, the master page be taken.</param>
		/// <param name="delegateFunction">The Func&lt;ZipArchiveEntry, T&gt; </param>
		/// <typeparam name="T">Generic type T of the method.</typeparam>
		private static T GetThumbnailInternal<T>(string fileName, int pageIndex, Func<ZipArchiveEntry, T> delegateFunction) {
			using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read, false, Encoding.UTF8)) {
					// Invariant culture keeps the entry name as plain digits, e.g. page 2 looks up
					// "Thumbnails/2.jpg"; any negative index looks up "Thumbnails/Master.*".
					var pageThumbnailIndex = pageIndex >= 0 ? pageIndex.ToString(CultureInfo.InvariantCulture) : "Master";
					var fileEntry = archive.GetEntry($"Thumbnails/{pageThumbnailIndex}.jpg") ?? archive.GetEntry($"Thumbnails/{pageThumbnailIndex}.png");
					if (fileEntry != null) {
						return delegateFunction.Invoke(fileEntry);
					}
				}
			}
			// Also reached when neither image format exists for the page, so callers get null for
			// both streams and byte arrays.
			return default(T);
		}

		/// <summary>
		/// Returns the report attributes as readonly instance using the given stream.<br/>
		/// Note that the option "Is Generic" is only available for reports which were saved by the new report editor.
		/// </summary>
		/// <param name="stream">The report stream.</param>
		public static ReportAttributes GetReportAttributes(Stream stream) {
			using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true, Encoding.UTF8)) {
				// A stored attributes entry is used as is, and Template.xml is only parsed when
				// that entry is absent.
				var attributesEntry = archive.GetEntry("ReportAttributes.xml");
				if (attributesEntry != null) {
					using (var attributesStream = attributesEntry.Open()) {
						return ReportAttributes.Deserialize(attributesStream);
					}
				}

				var reportAttributes = new ReportAttributes();

				var pageDescriptions = new List<string>();

				// Throws when the archive has neither ReportAttributes.xml nor Template.xml,
				// because GetEntry returns null here.
				using (var reader = XmlReader.Create(archive.GetEntry("Template.xml").Open())) {
					while (reader.Read()) {
						if (reader.NodeType == XmlNodeType.EndElement)
							continue;

						switch (reader.LocalName) {
							case "Attributes":
								// Attributes is used multiple times also at lower depth, we check for the right depth.
								if (reader.Depth == 1) {
									// Reads until the closing tag of this depth-1 Attributes
									// element, passing over nested end tags deeper than 1.
									while (reader.Read() && (reader.NodeType != XmlNodeType.EndElement || reader.Depth > 1)) {
										if (reader.NodeType == XmlNodeType.Element) {
											if (reader.LocalName == "DisplayName") {
												if (!reader.IsEmptyElement) {
													// Moves onto the text node; an element holding only
													// a comment or child element leaves the value unset.
													reader.Read();
													if (reader.NodeType == XmlNodeType.Text) {
														reportAttributes.DisplayName = ReportLocalization.ResolveLocalizedString(reader.Value);
													}
												}
											} else if (reader.LocalName == "Description") {
												if (!reader.IsEmptyElement) {
													reader.Read();

													if (reader.NodeType == XmlNodeType.Text) {
														reportAttributes.Description = ReportLocalization.ResolveLocalizedString(reader.Value);
													}
												}
											}
										}
									}
								}

								break;
							case "Page":
								// Only the first PageDescription under each Page is taken, so page
								// descriptions keep document order and one entry per described
								// page.
								if (reader.ReadToDescendant("PageDescription")) {
									pageDescriptions.Add(ReportLocalization.ResolveLocalizedString(reader.ReadElementContentAsString()));
								}
								break;
							case "IsGenericReport": {
									// These cases assume the next node is the text; Boolean.Parse
									// throws on an empty or non-boolean value, which fails the
									// whole read.
									reader.Read();
									reportAttributes.IsGenericReport = Boolean.Parse(reader.Value);
								}
								break;
							case "FileName": {
									reader.Read();
									reportAttributes.FileName = reader.Value;
								}
								break;
							case "PaperSize": {
									reader.Read();
									reportAttributes.PaperSize = UnitSize.Parse(reader.Value, CultureInfo.InvariantCulture);
								}
								break;
						}
					}
				}

				reportAttributes.PageDescriptions = pageDescriptions.Select(desc => new PageDescription(desc)).ToArray();
				// Normalized to null so the file-name overload can tell a missing display name
				// apart.
				if (String.IsNullOrEmpty(reportAttributes.DisplayName)) {
					reportAttributes.DisplayName = null;
				}
				return reportAttributes;
			}
		}

		/// <summary>
		/// Returns the report attributes as readonly instance using the given g4 filename.<br/>
		/// Note that the option "Is Generic" is only available for reports which were saved by the new report editor.
		/// </summary>
		/// <param name="fileName">The filename of the report.</param>
		public static ReportAttributes GetReportAttributes(string fileName) {
			using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				var reportAttributes = GetReportAttributes(fileStream);

				// Falls back to the file name without extension, e.g. "C:\r\Audit.g4" gives
				// "Audit".
				if (String.IsNullOrEmpty(reportAttributes.GetLocalizedReportDisplayName())) {
					reportAttributes.DisplayName = Path.GetFileNameWithoutExtension(fileName);
				}

				return reportAttributes;
			}
		}
	}
}
