/*
 * Translates between a status flag plus a last-measurement toggle and a single
 * MeasuredDataPageSelector value. Initialize reads the selector from the optional PageFilter and
 * sets both properties. Each setter that actually changes its value rebuilds PageSelector and
 * raises Changed. The filter is only read here and is never written back.
 */
using System;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
    public class PageStatusFilterViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Fields

        /// <summary>
        /// May be null, in which case Initialize resets both properties to no filtering.
        /// </summary>
        private readonly PageFilter _Filter;

        #endregion

        #region Output properties

        private Data.PageStatus.PageStatusFlag _StatusFilter;

        private bool _StatusFilterForLastMeasurement;

        #endregion

        #region Constructor

        public PageStatusFilterViewModel(PageFilter filter = null)
        {
            _Filter = filter;
        }

        #endregion

        #region Public events

        public event EventHandler Changed;

        #endregion

        #region Input properties

        public bool StatusFilterForLastMeasurement
        {
            get => _StatusFilterForLastMeasurement;
            set
            {
                // Set returns true only when the value differs, so assigning the current value
                // neither rebuilds the selector nor raises Changed.
                if(Set(ref _StatusFilterForLastMeasurement, value))
                    CreatePageSelector();
            }
        }

        public Data.PageStatus.PageStatusFlag StatusFilter
        {
            get => _StatusFilter;
            set
            {
                if (Set(ref _StatusFilter, value)) CreatePageSelector();
            }
        }

        /// <summary>
        /// Has no change notification of its own, so listeners rely on Changed; null means no
        /// status filtering.
        /// </summary>
        public MeasuredDataPageSelector? PageSelector { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// StatusFilter is assigned before the toggle, so one call can raise Changed twice. For
        /// example, from Warning/false with a stored PagesWithErrorsLastMeasurement, setting Error
        /// first yields PagesWithErrors, then setting the toggle to true yields
        /// PagesWithErrorsLastMeasurement.
        /// </summary>
        public void Initialize()
        {
            if (_Filter?.PageSelector == null)
            {
                StatusFilter = Data.PageStatus.PageStatusFlag.None;
                StatusFilterForLastMeasurement = false;
                return;
            }
            
            // A selector value not listed here leaves both properties as they were.
            switch (_Filter.PageSelector.Value)
            {
                case MeasuredDataPageSelector.PagesWithErrors:
                    StatusFilter = Data.PageStatus.PageStatusFlag.Error;
                    StatusFilterForLastMeasurement = false;
                    break;
                case MeasuredDataPageSelector.PagesWithErrorsLastMeasurement:
                    StatusFilter = Data.PageStatus.PageStatusFlag.Error;
                    StatusFilterForLastMeasurement = true;
                    break;
                case MeasuredDataPageSelector.PagesWithWarnings:
                    StatusFilter = Data.PageStatus.PageStatusFlag.Warning;
                    StatusFilterForLastMeasurement = false;
                    break;
                case MeasuredDataPageSelector.PagesWithWarningsLastMeasurement:
                    StatusFilter = Data.PageStatus.PageStatusFlag.Warning;
                    StatusFilterForLastMeasurement = true;
                    break;
               
                // Ok has no last-measurement variant, so the toggle is forced off.
                case MeasuredDataPageSelector.PagesWithMeasData:
                    StatusFilter = Data.PageStatus.PageStatusFlag.Ok;
                    StatusFilterForLastMeasurement = false;
                    break;
            }
        }
        
        /// <summary>
        /// A StatusFilter value matching no case leaves PageSelector unchanged, yet Changed is
        /// still raised.
        /// </summary>
        public void CreatePageSelector()
        {
            switch (StatusFilter)
            {
                #region None
                case Data.PageStatus.PageStatusFlag.None:
                    PageSelector = null;
                    break;
                #endregion

                #region Ok
                // The last-measurement toggle is ignored for Ok.
                case Data.PageStatus.PageStatusFlag.Ok:
                    PageSelector = MeasuredDataPageSelector.PagesWithMeasData;
                    break;
                #endregion

                #region Warning
                case Data.PageStatus.PageStatusFlag.Warning:
                    PageSelector = StatusFilterForLastMeasurement
                        ? MeasuredDataPageSelector.PagesWithWarningsLastMeasurement
                        : MeasuredDataPageSelector.PagesWithWarnings;
                    break;
                #endregion

                #region Error
                case Data.PageStatus.PageStatusFlag.Error:
                    PageSelector = StatusFilterForLastMeasurement
                        ? MeasuredDataPageSelector.PagesWithErrorsLastMeasurement
                        : MeasuredDataPageSelector.PagesWithErrors;
                    break;
                #endregion
            }

            RaiseChanged();
        }

        #endregion

        #region Private methods

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
