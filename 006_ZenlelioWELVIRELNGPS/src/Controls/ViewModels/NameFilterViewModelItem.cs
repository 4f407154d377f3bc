/*
 * Holds one named group of pages for a name filter list, with a display name localized through the
 * first page's report, plus page-number texts and a visibility flag that raise property-change
 * notifications through Set when their values change.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class NameFilterViewModelItem : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Output properties


        private bool _Visible;
        private string _PageNumberText;
        private string _PageNumberCountText;



        #endregion

        #region Constructor

        public NameFilterViewModelItem(string name, IEnumerable<Page> pages, bool visible = true)
        {
            Name = name;
            // The sequence is copied into an array here, but FirstOrDefault below enumerates the
            // original sequence again rather than this array.
            Pages = pages.ToArray();

            _Visible = visible;

            var page = pages.FirstOrDefault();
            // With no pages there is no report to localize against, so the raw name is shown
            // unchanged.
            DisplayName = page != null
                ? name.GetLocalizedString(page.Report.SystemInformation, page)
                : name;
        }

        public string DisplayName { get; }

        #endregion

        #region Input properties

        public string Name { get; }

        public Page[] Pages { get; }

        public string PageNumberText
        {
            get => _PageNumberText;
            set => Set(ref _PageNumberText, value);
        }

        public string PageNumberCountText
        {
            get => _PageNumberCountText;
            set => Set(ref _PageNumberCountText, value);
        }

        public bool Visible
        {
            get => _Visible;
            set => Set(ref _Visible, value);
        }

        #endregion
    }
}
