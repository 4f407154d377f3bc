/*
 * WPF view code-behind that exposes a dependency property holding an observable list of extra
 * context menu items, so markup or bindings can supply entries.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Views
{
	/// <summary>
	/// Interaction logic for MeasurementEditorView.xaml
	/// </summary>
	public partial class MeasurementEditorView
	{



		public MeasurementEditorView()
		{
			InitializeComponent();

			// The registered default is null, so each instance gets its own empty list here rather
			// than sharing one default.
			this.AdditionalContextMenuEntries = new ObservableCollection<MenuItem>();
		}


		public static readonly DependencyProperty AdditionalContextMenuEntriesProperty = DependencyProperty.Register("AdditionalContextMenuEntries", typeof(ObservableCollection<MenuItem>), typeof(MeasurementEditorView), new PropertyMetadata(null));

		public ObservableCollection<MenuItem> AdditionalContextMenuEntries
		{
			get => (ObservableCollection<MenuItem>)GetValue(AdditionalContextMenuEntriesProperty);
			set => SetValue(AdditionalContextMenuEntriesProperty, value);
		}
	}
}
