/*
 * Collects the display names of the data paths resolved for an element into Paths, one name per
 * line. This happens once, at construction, and the element is required. Paths stays an empty
 * string when the element has no page, and nothing here rebuilds the text later.
 */
using System;
using System.Text;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class DataBindingInfoViewModel : ViewModelBase
    {
        private readonly Element.Element _Element;
        private string _Paths;

        #region Constructors
        public DataBindingInfoViewModel(Element.Element element)
        {
            _Element = element ?? throw new ArgumentNullException(nameof(element));

            Initialize();
        }
        #endregion

        #region Properties
        public string Paths
        {
            get { return _Paths; }
            private set { Set(ref _Paths, value); }
        }
        #endregion

        #region Methods
        private void Initialize()
        {
            var result = new StringBuilder();

            // Names are resolved only for an element on a page. AppendLine ends each name with the
            // environment's line break.
            if (_Element.Page != null)
            {
                var names = _Element.GetResultingDataNames();
                foreach (DataName name in names.DataNames)
                {
                    result.Append(QdbDataProviderHelper.GetDataDisplayName(name.Path, true)).AppendLine();
                }
            }

            Paths = result.ToString();
        }
        #endregion
    }
}
