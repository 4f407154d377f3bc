/*
 * Gives the UI a display snapshot of an AMS layer together with a toggleable active flag.
 */
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    public class AmsLayerViewModel : ViewModelBase<AmsLayer>
    {
        #region fields

        private bool _IsActive;

        #endregion

        #region c-tor

        public AmsLayerViewModel(AmsLayer model, bool isActive)
            : base(model)
        {
            // Color, Name and SortIndex are copied once here, so later changes to the model are
            // not reflected. Only IsActive can change afterward, and it notifies bindings.
            Color = model.Color;
            Name = model.Name;
            SortIndex = model.SortIndex;
            _IsActive = isActive;
        }

        #endregion

        #region public properties

        public Color Color
        {
            get;
            private set;
        }

        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                Set(ref _IsActive, value);
            }
        }

        public string Name
        {
            get;
            private set;
        }

        public int SortIndex
        {
            get;
            private set;
        }

        #endregion
    }
}
