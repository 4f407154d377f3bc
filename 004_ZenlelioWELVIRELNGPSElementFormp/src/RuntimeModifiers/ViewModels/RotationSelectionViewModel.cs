/*
 * Exposes a plot's Z rotation as an editable angle in degrees plus a display text, leaving the X
 * and Y rotation unchanged.
 */
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;


namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
    public class RotationSelectionViewModel : ViewModelBase<FormplotBase>
    {
        public RotationSelectionViewModel(FormplotBase plot, IMessenger messenger = null) : base(plot, messenger)
        {
        }

        public double Angle
        {
            // Converts the adjusted Z rotation from radians to degrees.
            get => VectorTools.AdjustAngle(Model.Rotation.Z) * 180 / System.Math.PI;
            set
            {
                // Stores degrees as radians, so 90 becomes π/2.
                Model.Rotation = new System.Windows.Media.Media3D.Vector3D(Model.Rotation.X, Model.Rotation.Y, (value / 180) * System.Math.PI);

                RaisePropertyChanged();
                RaisePropertyChanged(nameof(AngleText));
            }
        }

        /// <summary>
        /// Offsets the angle by 180 and shows no decimals, so 0 shows "180°" and -90 shows "90°".
        /// </summary>
        public string AngleText => $"{Angle + 180:N0}°";
    }
}
