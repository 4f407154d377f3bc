/*
 * Holds the background and text colours used for the red, yellow and green states. The class sets
 * no defaults, so each colour stays default(Color) until it is assigned.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf.Viewmodels;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using System.Windows.Media;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit.ViewModels.Controls
{
	/// <summary>
	/// Plain settings holder with a separate background colour and text colour for each of the
	/// three states.
	/// </summary>
	public class AuditPatchWorkDetailsSettings
	{
		public Color RedBackgroundColor
		{
			get; set;
		}

		public Color YellowBackgroundColor
		{
			get; set;
		}

		public Color GreenBackgroundColor
		{
			get; set;
		}

		public Color RedTextColor
		{
			get; set;
		}

		public Color YellowTextColor
		{
			get; set;
		}

		public Color GreenTextColor
		{
			get; set;
		}
	}
}
