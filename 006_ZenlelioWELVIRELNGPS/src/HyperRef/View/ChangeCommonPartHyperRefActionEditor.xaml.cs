using System;
using System.Linq;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.View
{
	/// <summary>
	/// The configuration editor of the <see cref="Action.ChangeCommonPartHyperRefAction"/>, named by its
	/// HyperRefConfigurationEditor attribute. HyperRefActionDataTemplateSelector creates it with the
	/// action's view model (<see cref="ChangeCommonPartHyperRefActionViewModel"/>) as data context; it
	/// binds the interactive, all pages and full path options, and the part picked in the tree of the view
	/// model's inspection plan becomes its Parent.
	/// </summary>
	public partial class ChangeCommonPartHyperRefActionEditor
	{
		public ChangeCommonPartHyperRefActionEditor()
		{
			InitializeComponent();

			InteractiveBox.Content = ResourceHelper.Get<ChangeCommonPartHyperRefActionEditor>("InteractiveBox.Text");
			PartLabel.Text = ResourceHelper.Get<ChangeCommonPartHyperRefActionEditor>("PartLabel.Text");
			AllPagesBox.Content = ResourceHelper.Get<ChangeCommonPartHyperRefActionEditor>("AllPagesBox.Text");
			ReplaceFullPathBox.Content = ResourceHelper.Get<ChangeCommonPartHyperRefActionEditor>("ReplaceFullPathBox.Text");

			DataContextChanged += OnDataContextChanged;
			PartTree.SelectionChanged += PartTree_SelectionChanged;
		}

		private ChangeCommonPartHyperRefActionViewModel ViewModel => DataContext as ChangeCommonPartHyperRefActionViewModel;

		/// <summary>
		/// The tree takes its plan as a plain property, so it is handed over here, with the stored
		/// part selected.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			PartTree.Model = ViewModel?.InspectionPlan;
			PartTree.SelectedPaths = ViewModel?.Parent == null ? new PathInformation[0] : new[] { ViewModel.Parent };
		}

		/// <summary>
		/// A cleared selection keeps the part chosen before.
		/// </summary>
		private void PartTree_SelectionChanged(object sender, EventArgs e)
		{
			var path = PartTree.SelectedPaths.FirstOrDefault();
			if (path != null && ViewModel != null)
				ViewModel.Parent = path;
		}
	}
}
