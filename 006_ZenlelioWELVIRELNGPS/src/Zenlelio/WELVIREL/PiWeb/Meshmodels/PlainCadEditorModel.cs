/*
 * Provides a CadEditorModel with fixed behaviour for CAD data, model properties, home view and
 * background. CadData can only be replaced through SetCadData. The setters for CadData, model
 * properties, home camera state, home rotation center and background only log a warning. Their
 * getters return the stored data, null, or transparent. View properties, view configuration,
 * camera state and rotation center are stored and returned normally.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using log4net;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.DortaRa.SimpleX;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
	public class PlainCadEditorModel : CadEditorModel
	{
		static readonly ILog Logger = LogManager.GetLogger( "PlainEditorModel" );

		SceneViewConfiguration _CadViewProperties;
		CadViewConfiguration _CadViewConfiguration;

		public PlainCadEditorModel()
		{
			_CadViewProperties = new SceneViewConfiguration( true, true, true, true );
			_CadViewConfiguration = new CadViewConfiguration();
		}

		/// <summary>
		/// Stays null until SetCadData is called, because the CadData setter ignores its value.
		/// </summary>
		MeshModelPart[] _CadData;
		public override MeshModelPart[] CadData
		{
			get => _CadData;
			// Assigning through this property has no effect on the data, so callers must use
			// SetCadData instead.
			set { Logger.WarnFormat( CultureInfo.InvariantCulture, "PlainEditorModel does not support setting 'CadData'" ); }
		}

		public override Dictionary<Guid, MeshModelProperties>? CadModelProperties
		{
			get => null;
			set { Logger.WarnFormat( CultureInfo.InvariantCulture, "PlainEditorModel does not support setting 'CadModelProperties'" ); }
		}

		public override SceneViewConfiguration CadViewProperties
		{
			get => _CadViewProperties;
			set => _CadViewProperties = value;
		}

		public override CadViewConfiguration CadViewConfiguration
		{
			get => _CadViewConfiguration;
			set => _CadViewConfiguration = value;
		}

		public override CameraState? CadCameraState { get; set; }

		public override CameraState? CadHomeCameraState
		{
			get => null;
			set { Logger.WarnFormat( CultureInfo.InvariantCulture, "PlainEditorModel does not support setting 'CadHomeViewState'" ); }
		}

		public override Position3? CadHomeRotationCenter
		{
			get => null;
			set { Logger.WarnFormat( CultureInfo.InvariantCulture, "PlainEditorModel does not support setting 'CadHomeRotationCenter'" ); }
		}

		public override Position3? CadRotationCenter { get; set; }

		public override Color4 Background
		{
			// Always reads as transparent, whatever was assigned.
			get => Color4.Transparent;
			set { Logger.WarnFormat( CultureInfo.InvariantCulture, "PlainEditorModel does not support setting 'BackgroundBrush'" ); }
		}

		/// <summary>
		/// Stores the given array reference as-is, and CadData returns it from then on.
		/// </summary>
		public void SetCadData( MeshModelPart[] cadData )
		{
			_CadData = cadData;
		}
	}
}
