using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
	/// <summary>
	/// <see cref="BackgroundStyle"/>
	/// </summary>
	public sealed class DefaultElementBackgroundStyle : ElementBackgroundStyle<DefaultBackgroundStyle, DefaultElementBackgroundStyle>
	{
		#region Overrides of ElementStyle

		/// <inheritdoc />
		public override void Update(Element targetElement)
		{
		}

		/// <inheritdoc />
		public override void Render(Element targetElement, DrawingContext dc, ReportRenderOptions renderOptions)
		{
		}

		#endregion
	}
}
