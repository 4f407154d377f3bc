namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels
{
    /// <summary>
    /// Model for filter condition editor dialogs
    /// </summary>
    public class FilterConditionEditorDialogViewModel : DialogViewModel<FilterConditionEditorViewModel>
    {
        /// <inheritdoc />
        public FilterConditionEditorDialogViewModel(FilterConditionEditorViewModel childViewModel) : base(childViewModel)
        {
        }
    }
}
