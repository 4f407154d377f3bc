using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// The cloud instance URLs offered for selection. None are configured in this program, so the
	/// user enters the URL.
	/// </summary>
	public class CloudUrlConfiguration
	{
		public static CloudUrlConfiguration Instance { get; } = new CloudUrlConfiguration();

		public IReadOnlyList<Uri> CloudUrls { get; } = Array.Empty<Uri>();
	}
}
