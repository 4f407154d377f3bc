using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
  /// <summary>
  /// Provides the view model to create a new attribute property grid category.
  /// </summary>
  public class AttributePropertyGridCategoryCreateViewModel : NameEditingViewModel
  {
    /// <summary>
    /// Creates a new instance of <see cref="AttributePropertyGridCategoryCreateViewModel"/>.
    /// </summary>
    /// <param name="existingNames">A list of already existing category names.</param>
    /// <param name="suggestedName">The suggested name for the new category.</param>
    public AttributePropertyGridCategoryCreateViewModel(IEnumerable<string> existingNames, string suggestedName) :
      base(existingNames, suggestedName, null, true)
    { }
  }
}
