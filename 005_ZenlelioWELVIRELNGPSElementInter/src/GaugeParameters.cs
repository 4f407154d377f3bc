/*
 * Holds the gauge input settings of a text element and raises PropertyChanged through Set, but
 * only when a property's value actually changes. Serialize writes the settings as XML child
 * elements, and Deserialize reads them back, along with the names older files used. Deserialize
 * assigns the backing fields directly, so loading a file raises no change notifications.
 * AdjustProperties passes the gauge service to the device property's metadata so its editor can
 * list devices. The service is required at construction because that editor and the reading of
 * "COM-Port" both depend on it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Zenlelio.WELVIREL.NGPS.Data.GaugeSupport;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using PropertyDescriptor = Zenlelio.WELVIREL.PiWeb.PropertyGrid.PropertyDescriptor;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements {
	/// <summary>
	/// The settings with which an interactive text element takes its value from a hand held gauge:
	/// the device (-1 for none), its channel, and whether a reading needs the trigger and the focus
	/// on the element.
	/// </summary>
	public sealed class GaugeParameters : ISerializable, IPropertyAdjust, INotifyPropertyChanged {
		#region members

		/// <summary>
		/// -1 means no device, so a new instance starts without a gauge.
		/// </summary>
		private int _HandInputDeviceIndex = -1;
		private int _GaugeChannel;
		private bool _UseTrigger;
		private bool _RequireFocus;
		private bool _AdvanceFocus;

		#endregion

		#region constructors

		public GaugeParameters( IGaugeService gaugeService ) {
			// A null service is rejected here, so GaugeService is never null later.
			GaugeService = gaugeService ?? throw new ArgumentNullException( nameof( gaugeService ) );
		}

		#endregion

		#region events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region properties

		[Browsable( false )]
		public IGaugeService GaugeService { get; }

		[EditorProperty( PresenterType = typeof( MeasureDevicePropertyViewModel ) )]
		[I18NName( "Prop.HandInputDeviceIndex", typeof( GaugeParameters ) )]
		[I18NDescription( "HandInputDeviceIndex", typeof( GaugeParameters ) )]
		[I18NCategory( "GaugeIntegration", typeof( WellKnownCategories ) )]
		public int HandInputDeviceIndex {
			get => _HandInputDeviceIndex;
			set => Set( ref _HandInputDeviceIndex, value );
		}

		[EditorProperty]
		[I18NName( "Prop.GaugeChannel", typeof( GaugeParameters ) )]
		[I18NDescription( "GaugeChannel", typeof( GaugeParameters ) )]
		[I18NCategory( "GaugeIntegration", typeof( WellKnownCategories ) )]
		public int GaugeChannel {
			get => _GaugeChannel;
			set => Set( ref _GaugeChannel, value );
		}

		[EditorProperty]
		[I18NName( "Prop.UseTrigger", typeof( GaugeParameters ) )]
		[I18NDescription( "UseTrigger", typeof( GaugeParameters ) )]
		[I18NCategory( "GaugeIntegration", typeof( WellKnownCategories ) )]
		public bool UseTrigger {
			get => _UseTrigger;
			set => Set( ref _UseTrigger, value );
		}

		[EditorProperty]
		[I18NName( "Prop.RequireFocus", typeof( GaugeParameters ) )]
		[I18NDescription( "RequireFocus", typeof( GaugeParameters ) )]
		[I18NCategory( "GaugeIntegration", typeof( WellKnownCategories ) )]
		public bool RequireFocus {
			get => _RequireFocus;
			set => Set( ref _RequireFocus, value );
		}

		[EditorProperty]
		[I18NName( "Prop.AdvanceFocus", typeof( GaugeParameters ) )]
		[I18NDescription( "AdvanceFocus", typeof( GaugeParameters ) )]
		[I18NCategory( "GaugeIntegration", typeof( WellKnownCategories ) )]
		public bool AdvanceFocus {
			get => _AdvanceFocus;
			set => Set( ref _AdvanceFocus, value );
		}

		#endregion

		#region methods

		/// <summary>
		/// The device editor lists the devices of this gauge service.
		/// </summary>
		public void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors ) {
			// If the descriptors do not contain the device property, nothing is changed.
			if( propertyDescriptors.TryGetValue( nameof( HandInputDeviceIndex ), out var descriptor ) ) {
				descriptor.Metadata = new GaugeServicePropertyMetadata( GaugeService );
			}
		}

		/// <summary>
		/// Each element name here matches a case in Deserialize, so writing and then reading
		/// restores all five settings.
		/// </summary>
		public void Serialize( IWritableNode node ) {
			node.WriteIntegerElement( nameof( HandInputDeviceIndex ), HandInputDeviceIndex );
			node.WriteIntegerElement( nameof( GaugeChannel ), GaugeChannel );
			node.WriteBooleanElement( nameof( UseTrigger ), UseTrigger );
			node.WriteBooleanElement( nameof( RequireFocus ), RequireFocus );
			node.WriteBooleanElement( nameof( AdvanceFocus ), AdvanceFocus );
		}

		/// <summary>
		/// Reads one setting. Besides its own nodes it reads the settings that older files wrote into
		/// the text element itself: "UseGaugeReader" (off means no device), "HandHeldGaugeDevice"
		/// (the device index), "COM-Port" (the device on that port) and "DeviceName" (not kept).
		/// </summary>
		public bool Deserialize( IReadableNode node ) {
			// Returns true for each node it consumed and false for any name it does not know,
			// which leaves that node to the caller.
			switch( node.Name ) {
				case nameof( HandInputDeviceIndex ):
				// The older name and the current one set the same field.
				case "HandHeldGaugeDevice":
					_HandInputDeviceIndex = node.ReadIntegerElement();
					return true;
				case nameof( GaugeChannel ):
					_GaugeChannel = node.ReadIntegerElement();
					return true;
				case nameof( UseTrigger ):
					_UseTrigger = node.ReadBooleanElement();
					return true;
				case nameof( RequireFocus ):
					_RequireFocus = node.ReadBooleanElement();
					return true;
				case nameof( AdvanceFocus ):
					_AdvanceFocus = node.ReadBooleanElement();
					return true;
				// Only an off value clears the device; on leaves any index already read. Order
				// matters: if "UseGaugeReader" off comes before a device node, that later node
				// sets the index again.
				case "UseGaugeReader":
					if( !node.ReadBooleanElement() ) {
						_HandInputDeviceIndex = -1;
					}
					return true;
				case "COM-Port":
					// The port number is mapped to a device through the service. If no device uses
					// that port, the index keeps its previous value.
					var device = GaugeService.GetDeviceForComPort( node.ReadIntegerElement() );
					if( device != null ) {
						_HandInputDeviceIndex = device.DeviceIndex;
					}
					return true;
				case "DeviceName":
					// The name is read only so the node counts as consumed; its value is
					// discarded.
					node.ReadStringElement();
					return true;
			}

			return false;
		}

		/// <summary>
		/// CallerMemberName supplies the property name. For example, changing GaugeChannel from 0
		/// to 2 raises PropertyChanged with "GaugeChannel", while setting 2 again raises nothing
		/// because Equals finds the values equal.
		/// </summary>
		private void Set<T>( ref T field, T value, [CallerMemberName] string propertyName = null ) {
			if( Equals( field, value ) ) {
				return;
			}

			field = value;
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}

		#endregion
	}
}
