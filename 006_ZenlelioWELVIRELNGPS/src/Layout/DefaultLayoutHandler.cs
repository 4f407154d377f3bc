using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Element.Line;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;

namespace Zenlelio.WELVIREL.NGPS.Layout
{
    /// <summary>
    /// Layout definition for <see cref="DefaultLayoutHandler"/>.
    /// </summary>
    [Icon(typeof(DefaultLayoutDefinition))]
    [I18NTooltip("Tooltip", typeof(DefaultLayoutDefinition))]
    [I18NDescription("Description", typeof(DefaultLayoutDefinition))]
    public sealed class DefaultLayoutDefinition : LayoutDefinition<DefaultLayoutHandler>
    {
    }

	/// <summary>
	/// Layout handler for DefaultLayout.
	/// </summary>
    public class DefaultLayoutHandler : LayoutHandler<DefaultLayoutDefinition, DefaultLayoutHandler>
    {
		/// <inheritdoc />
		protected override void OnPerformLayout()
		{
		}
    }
}
