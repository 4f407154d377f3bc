namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    using System.Windows.Media;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

    /// <summary>
    /// An interface for a provider that provides icons for characteristics.
    /// </summary>
    public interface ICharacteristicIconProvider
    {
        /// <summary>
        /// Gets the icon.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>An <see cref="ImageSource"/>.</returns>
        ImageSource GetIcon(IInspectionPlanEntity path);
    }
}
