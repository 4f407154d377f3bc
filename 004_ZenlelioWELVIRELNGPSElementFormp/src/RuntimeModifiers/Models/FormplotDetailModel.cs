/*
 * Shared state of a detail view for a plot. It holds the source plot, the target plot and report,
 * the available page size and a clamped zoom. Setting the report, a page dimension or the zoom
 * calls RecomputeSizes only when the value actually changes, and subclasses override that method
 * to set the report's paper size. By default a plot has no detail view and a zoom range of 1 to
 * 10.
 */
using System;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.Models
{
	public partial class FormplotDetailModel
	{
		private UnitValue _AvailableReportPageWidth;

		private UnitValue _AvailableReportPageHeight;

		private Report _TargetReport;

		private double _Zoom = 1;

		protected FormplotDetailModel(FormplotBase sourceFormplot)
		{
			SupportsDetailView = false;
			SourceFormplot = sourceFormplot;
			MinimumZoom = 1;
			MaximumZoom = 10;

			// Binding counts as active when the plot or its parent has checked data names. If
			// there is no parent, the ?. lifts the result to null, !null stays null, and null ==
			// true gives false.
			HasActiveDatabinding = !sourceFormplot.DataBinding.CheckedDataNames.IsNullOrEmpty() ||
								   !sourceFormplot.Parent?.DataBinding.CheckedDataNames.IsNullOrEmpty() == true;
		}

		public FormplotBase SourceFormplot { get; }

		public FormplotBase TargetFormplot { get; set; }

		public Report TargetReport
		{
			get => _TargetReport;
			set
			{
				// Comparison is by reference, so assigning the same report again does not trigger
				// a recompute.
				if(ReferenceEquals(_TargetReport, value))
				{
					return;
				}

				_TargetReport = value;
				RecomputeSizes();
			}
		}

		public bool SupportsDetailView { get; protected set; }

		public bool HasActiveDatabinding { get; }

		public UnitValue AvailableReportPageWidth
		{
			get => _AvailableReportPageWidth;
			set
			{
				if(_AvailableReportPageWidth != value)
				{
					_AvailableReportPageWidth = value;
					RecomputeSizes();
				}
			}
		}

		public UnitValue AvailableReportPageHeight
		{
			get => _AvailableReportPageHeight;
			set
			{
				if(_AvailableReportPageHeight != value)
				{
					_AvailableReportPageHeight = value;
					RecomputeSizes();
				}
			}
		}

		public double Zoom
		{
			get => _Zoom;
			set
			{
				// The value is clamped to the current limits. For example, with limits 1 to 10, a
				// value of 25 becomes 10 and a value of 0.5 becomes 1.
				value = Math.Max(MinimumZoom, Math.Min(MaximumZoom, value));

				// The 1e-12 tolerance keeps tiny floating-point differences from triggering a
				// recompute.
				if(!value.IsEqualTo(_Zoom, 1e-12))
				{
					_Zoom = value;
					RecomputeSizes();
				}
			}
		}

		public double MinimumZoom { get; protected set; }

		public double MaximumZoom { get; protected set; }

		protected virtual void RecomputeSizes()
		{ }

		public virtual void UpdateTargetPlot()
		{ }
	}
}
