/*
 * Builds a property-grid choice of measuring device by index. Index -1 means no device. Each
 * device of the gauge service is shown as its one-based index in brackets followed by the device
 * text, so index 0 shows as "[1] …". A stored index with no matching device is kept as an extra
 * selected entry marked as missing. Without GaugeServicePropertyMetadata, only the no-device entry
 * exists. When the device list changes, the items are rebuilt and the view refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.GaugeSupport;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels
{
    public class MeasureDevicePropertyViewModel : EnumViewModelBase<int>
    {
        private readonly IGaugeService _GaugeService;

        #region Constructors

        public MeasureDevicePropertyViewModel(IPropertyConnector<int> model, IPropertyMetadata metadata = null)
            : base(model, metadata)
        {
            _GaugeService = (metadata as GaugeServicePropertyMetadata)?.GaugeService;

            Initialize();
        }

        #endregion
        #region Non-public methods

        private void Initialize()
        {
            var items = new List<IEnumItemViewModel>();
            var selectedIndex = ModelT.Value;
            
            items.Add(new EnumItemViewModel(-1, ResourceHelper.Get<MeasureDevicePropertyViewModel>("NoDeviceSelected"), selectedIndex == -1));
            if (_GaugeService != null)
            {
                foreach (var device in _GaugeService.AllDevices)
                {
                    items.Add(new EnumItemViewModel(device.DeviceIndex, $"[{device.DeviceIndex + 1}] {device}", device.DeviceIndex == selectedIndex));
                }

                if (selectedIndex != -1 && _GaugeService.AllDevices.All(p => p.DeviceIndex != selectedIndex))
                {
                    items.Add(new EnumItemViewModel(selectedIndex, $"[{selectedIndex + 1}] {ResourceHelper.Get<MeasureDevicePropertyViewModel>("DeviceDoesNotExist")}", true));
                }

                // Removing the handler before adding it keeps a single handler, because Initialize
                // runs again on every device-list change.
                _GaugeService.DeviceListChanged -= ReaderOnDeviceUpdated;
                _GaugeService.DeviceListChanged += ReaderOnDeviceUpdated;
            }

            Items = items;
        }

        private void ReaderOnDeviceUpdated(object sender, EventArgs e)
        {
            Initialize();
            Refresh();
        }

        #endregion
    }
}
