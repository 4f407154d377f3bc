/*
 * Holds a required gauge service as property-grid metadata, so an editor that receives this
 * metadata can reach the service. A null service is rejected, and no default is reported.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.GaugeSupport;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels
{
    internal class GaugeServicePropertyMetadata : IPropertyMetadata
    {
        public GaugeServicePropertyMetadata(IGaugeService gaugeService)
        {
            GaugeService = gaugeService ?? throw new ArgumentNullException(nameof(gaugeService));
        }

        public IGaugeService GaugeService { get; }

        public object Default { get; set; }
        public bool HasDefault => false;
    }
}
