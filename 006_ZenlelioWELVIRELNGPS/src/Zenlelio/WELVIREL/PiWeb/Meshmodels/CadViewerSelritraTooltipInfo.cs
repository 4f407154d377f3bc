/*
 * Builds the tooltip content for a 2D point in the CAD viewer from a set of inspection plan
 * entities. Only manual characteristics are kept, and each one is grouped under its parent when
 * that parent has a CAD location, or under itself otherwise. The constructor fills the grouping
 * map once, and the properties read it afterwards. Text holds the sorted group names joined by
 * newlines, while Description and Icon are filled only when exactly one group results.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	public class CadViewerSelritraTooltipInfo
	{
		/// <summary>
		/// Maps each top-level entity to the characteristics grouped under it, so one key may hold
		/// several values.
		/// </summary>
		readonly MultiDictionary<IInspectionPlanEntity, IInspectionPlanEntity> _Characteristics = new MultiDictionary<IInspectionPlanEntity, IInspectionPlanEntity>();

		public CadViewerSelritraTooltipInfo( Point point2D, IEnumerable<IInspectionPlanEntity> entities, IInspectionPlanLookupService inspectionPlanLookupService )
		{
			Point2D = point2D;

			foreach( var entity in entities.Where( e => e.Type == InspectionPlanEntity.ManualCharacteristic ) )
			{
				var topLevelCharacteristic = entity;

				// Try to find a parent measurement-entity with a valid cadPosition. This will be the top-level-characteristic to be displayed.
				var parentMeasurementEntity = inspectionPlanLookupService.GetEntity( entity.Path.ParentPath );
				// If the parent lookup returns null or the parent has no CAD location, the
				// characteristic becomes its own top-level key.
				if( parentMeasurementEntity != null && parentMeasurementEntity.GetCadLocation().HasValue )
					topLevelCharacteristic = parentMeasurementEntity;

				_Characteristics.Add( topLevelCharacteristic, entity );
			}

			// Create display-text: the name of the characteristics will be concatenated with newline.
			var stringBuilder = new System.Text.StringBuilder();
			foreach( var characteristic in _Characteristics.Keys.OrderBy( k => k.Name ) )
			{
				// Line breaks go only between names, so there is no trailing newline, and with no
				// matching entities Text is an empty string.
				if( stringBuilder.Length > 0 )
					stringBuilder.AppendLine();
				stringBuilder.Append( characteristic.Name );
			}
			Text = stringBuilder.ToString();

			// For example, two characteristics under one parent give one key, so the tooltip still
			// shows a description and icon, both taken from the first grouped characteristic
			// rather than from the key.
			if( _Characteristics.Keys.Count == 1 )
			{
				// Only if exactly one characteristic is returned, we can set the description and icon.
				Description = _Characteristics.Values.First().GetDescription( inspectionPlanLookupService, null );

				var characteristicIcon = _Characteristics.Values.First().GetCharacteristicIcon( IconSize.x64 );
				if( characteristicIcon is not null )
					Icon = characteristicIcon.Image;
			}
		}

		public Point Point2D { get; set; }
		/// <summary>
		/// Each read sorts by name and returns a new array.
		/// </summary>
		public IInspectionPlanEntity[] TopLevelCharacteristics => _Characteristics.Keys.OrderBy( k => k.Name ).ToArray();
		public IInspectionPlanEntity[] Characteristics => _Characteristics.Values.OrderBy( k => k.Name ).ToArray();
		public string? Text { get; }
		public string? Description { get; }
		public System.Windows.Media.ImageSource? Icon { get; }
	}
}
