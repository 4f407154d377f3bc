/*
 * Extends the form plot base view model with a rotation selector for the same element.
 */
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.RuntimeModifier;


namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
    public class RotatablePlotViewModel : FormplotBaseViewModel
    {
        #region Fields
        private RotationSelectionViewModel _RotationSelectionViewModel;
        #endregion
        #region Constructors

        public RotatablePlotViewModel(IRuntimeModifierProvider runtimeModifierProvider)
            : base(runtimeModifierProvider)
        {
        }

        #endregion Constructors

        #region Properties

        public RotationSelectionViewModel RotationSelectionViewModel
        {
            get => _RotationSelectionViewModel;
            set => Set(ref _RotationSelectionViewModel, value);
        }

        #endregion Properties

        /// <summary>
        /// Runs the base context setup first, then replaces RotationSelectionViewModel with a new
        /// instance on each call, wrapping the same element.
        /// </summary>
        public override void ApplyContext(Element element, PiWeb.UI.Messaging.IMessenger messenger)
        {
            base.ApplyContext(element, messenger);
            // The cast throws for any element that is not a FormplotBase.
            RotationSelectionViewModel = new RotationSelectionViewModel((FormplotBase)element);
        }
    }
}
