using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// Provides the view model to rename an existing attribute property grid category.
    /// </summary>
    public class AttributePropertyGridCategoryRenameViewModel : NameEditingViewModel
    {
    /// <summary>
    /// Creates a new instance of <see cref="AttributePropertyGridCategoryRenameViewModel"/>.
    /// </summary>
    /// <param name="existingNames">A list of already existing category names.</param>
    /// <param name="suggestedName">The suggested name for the category.</param>
    public AttributePropertyGridCategoryRenameViewModel(IEnumerable<string> existingNames, string suggestedName) :
      base(existingNames, suggestedName, null, true)
    { }
  }
}
