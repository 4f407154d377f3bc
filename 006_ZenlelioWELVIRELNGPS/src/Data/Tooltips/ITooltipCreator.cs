using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
  /// <summary>
  /// Defines a ITooltipCreator for the Data domain addin.
  /// </summary>
  public interface ITooltipCreator
  {
    /// <summary>
    /// Provides tooltip collection content.
    /// </summary>
    /// <returns>Returns the <see cref="TooltipCollection"/> for the Data domain.</returns>
    TooltipCollection CreateTooltipCollection();

    /// <summary>
    /// Provides a tooltip extension content.
    /// </summary>
    /// <returns>Returns the <see cref="ITooltipExtensionViewModel"/> for the Data domain.</returns>
    ITooltipExtensionViewModel CreateExtension();

    /// <summary>
    /// Provides a tooltip title.
    /// </summary>
    /// <returns>Returns the <see cref="TooltipLine"/> for the Data domain.</returns>
    TooltipLine CreateTitle();
  }
}
