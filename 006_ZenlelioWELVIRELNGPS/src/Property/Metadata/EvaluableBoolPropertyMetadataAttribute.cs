using System;
using System.Collections.Generic;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Element.Label;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Property.Metadata
{
	/// <summary>
	/// Defines metadata of a property.
	/// </summary>
	public class EvaluableBoolPropertyMetadataAttribute : EvaluablePropertyMetadataAttribute, IBoolPropertyMetadata
	{
		/// <inheritdoc />
		public ImageSource Image { get; set; }

		/// <inheritdoc />
		public string Text { get; set; }

		/// <inheritdoc />
		public Func<IEnumerable<object>, string> ToolTipCreator { get; set; }
	}
}
