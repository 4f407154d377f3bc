/*
 * View model for a surface line plot element. It exposes the element's cylinder scaling and writes
 * changes to that setting straight through to the element.
 */
using System;
using Zenlelio.WELVIREL.NGPS.RuntimeModifier;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots.RuntimeModifiers.ViewModels
{
	public class SurfaceLineplotViewModel : FormplotBaseViewModel
	{
		public SurfaceLineplotViewModel(IRuntimeModifierProvider runtimeModifierProvider)
			: base(runtimeModifierProvider)
		{ }

		/// <summary>
		/// Line stays null until ApplyContext runs, so CylinderScaling cannot be read or set before
		/// then.
		/// </summary>
		public SurfaceLineplotElement Line { get; private set; }

		public double CylinderScaling
		{
			get => Line.CylinderScaling;
			set
			{
				Line.CylinderScaling = value;
				RaisePropertyChanged(nameof(CylinderScaling));
			}
		}

		public override void ApplyContext(Element element, IMessenger messenger)
		{
			// Any other element type is rejected with an ArgumentException, and Line keeps its
			// previous value.
			if(!(element is SurfaceLineplotElement line))
			{
				throw new ArgumentException(string.Format("Only elements inherit from \"{0}\" supported.", typeof(SurfaceLineplotElement).FullName), nameof(element));
			}

			// Line is assigned before the base ApplyContext call.
			Line = line;

			base.ApplyContext(element, messenger);
		}
	}
}
