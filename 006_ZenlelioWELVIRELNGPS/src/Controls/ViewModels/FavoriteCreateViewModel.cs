/*
 * View model for naming a new favorite. It passes the existing names and a default name to the
 * name-editing base class, with null and true as the base constructor's remaining arguments.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.UI.Controls.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class FavoriteCreateViewModel : NameEditingViewModel
    {
        #region Constructors
        public FavoriteCreateViewModel(IEnumerable<string> existingNames, string defaultName)
            : base(existingNames, defaultName, null, true)
        { }
        #endregion
    }
}
