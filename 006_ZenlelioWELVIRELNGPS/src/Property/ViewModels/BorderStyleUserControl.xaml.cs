/*
 * Exposes a border style for preview drawing: which of the four sides are drawn, taken from the
 * Type flags, the pen's dash pattern as a WPF DoubleCollection, and its brush. The size editor is
 * optional and is taken from the border property view model when one is passed.
 */
using System.Windows;
using System.Windows.Media;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
    public class BorderStylePreviewModel : ViewModelBase<BorderStyle>, IPreviewModel
    {
        public EditorViewModel? SizeEditor { get; }

        public BorderStylePreviewModel( BorderStyle borderStyle, BorderStylePropertyViewModel? borderStyleViewModel = null )
           : base( borderStyle )
        {
            if( borderStyleViewModel != null )
                SizeEditor = borderStyleViewModel.SizeEditor;
        }

        public DoubleCollection Dashes => PenStyle.CreateWpfDashStyle( Model.Pen.DashStyle, 3 ).Dashes;

        /// <summary>
        /// Each side is tested by masking its bit, so a Type that combines several flags shows
        /// several sides.
        /// </summary>
        public bool HasBottomBorder => ( Model.Type & BorderType.Bottom ) != 0;

        public bool HasLeftBorder => ( Model.Type & BorderType.Left ) != 0;

        public bool HasRightBorder => ( Model.Type & BorderType.Right ) != 0;

        public bool HasTopBorder => ( Model.Type & BorderType.Top ) != 0;

        public Brush? Stroke => Model.Pen.Brush;
    }
}
