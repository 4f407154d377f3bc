// Stand-in for the outside statistics UI library: the property editor of a set of Nelson rules, one switch per rule.
using System;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.PiWeb.Statistics.NelsonRules
{
	public class NelsonRulesPropertyViewModel : EnumViewModelBase<NelsonRuleType[]>
	{
		public NelsonRulesPropertyViewModel( IPropertyConnector model, IPropertyMetadata metadata = null )
			: base( model, metadata )
		{
			Items = Enum.GetValues( typeof( NelsonRuleType ) ).Cast<NelsonRuleType>().Select( rule => new EnumItemViewModel( rule, NelsonRule.GetDescription( rule ) ) ).ToArray();
			Refresh();
		}

		/// <summary>Marks the rules that all edited objects hold.</summary>
		protected override void RefreshRequested()
		{
			var values = ModelT.Values.Select( v => v ?? new NelsonRuleType[ 0 ] ).ToArray();
			foreach( var item in Items )
				item.IsSelected = values.Length > 0 && values.All( v => v.Contains( (NelsonRuleType)item.Model ) );
			HasDifferentValues = values.Select( v => string.Join( ",", v.OrderBy( r => r ) ) ).Distinct().Count() > 1;
		}

		/// <summary>Writes the rules whose switches are on.</summary>
		protected override void OnItemIsSelectedChanged( IEnumItemViewModel item )
		{
			if( !IsRefreshing )
				ModelT.Value = Items.Where( i => i.IsSelected ).Select( i => (NelsonRuleType)i.Model ).ToArray();
		}

		protected override void OnSelectedItemChanged( IEnumItemViewModel selectedItem )
		{ }
	}
}
