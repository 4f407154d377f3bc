using System;
using System.Windows.Threading;
using JetBrains.Annotations;

namespace Zenlelio.WELVIREL.NGPS {
	/// <summary>
	///  Tracker for updating the <see cref="Zenlelio.WELVIREL.NGPS.Element.PageThumbnailHandler"/> <see cref="Page.ThumbnailHandler"/> of the pages in the
	/// <see cref="Zenlelio.WELVIREL.NGPS.Element.Report"/>.
	/// </summary>
	internal class ReportPageThumbnailTracker : IDisposable {
		private readonly Report _Report;
		[NotNull]
		private readonly DispatcherTimer _Timer;
		private bool _IsEnabled;
		private bool _IsDisposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReportPageThumbnailTracker"/> class.
		/// </summary>
		/// <param name="report">The report.</param>
		/// <param name="dispatcher">The dispatcher.</param>
		public ReportPageThumbnailTracker(Report report, Dispatcher dispatcher) {
			_Report = report;
			// ApplicationIdle priority means ticks only run once the dispatcher has no more
			// important work; Tag carries the restart flag the tick handler reads.
			_Timer = new DispatcherTimer(DispatcherPriority.ApplicationIdle, dispatcher) { Interval = TimeSpan.FromSeconds(0.5), Tag = false };
			_Timer.Tick += (s, e) => {
				var t = (DispatcherTimer)s;
				// Stopped during the work so a long update cannot queue overlapping ticks.
				t.Stop();
				Application_Idle();
				if ((bool)t.Tag) t.Start();
			};
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is enabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IsEnabled {
			get => _IsEnabled;
			set {
				SetEnabledInternal(value && !_IsDisposed);
			}
		}

		/// <summary>
		/// Sets the enabled internal.<br/>
		/// Just for test purpose.
		/// </summary>
		/// <param name="enable">if set to <c>true</c> [enable].</param>
		public void SetEnabledInternal(bool enable) {
			_IsEnabled = enable;
			_Timer.Tag = enable;
			_Timer.Stop();
			if (enable)
				_Timer.Start();
		}

		private void Application_Idle() {
			// A dirty master page invalidates every page thumbnail, because those pages get
			// redrawn from it; pages are then refreshed on later ticks.
			if (_Report.MasterPage.IsDisposed == false && _Report.MasterPage.ThumbnailHandler.IsDirty) {
				if (_Report.MasterPage.IsLoaded == true) _Report.MasterPage.ThumbnailHandler.UpdateThumbnail(false);
				foreach (var p in _Report.Pages)
					p.ThumbnailHandler.SetDirty();
			} else {
				foreach (var p in _Report.Pages) {
					if (p.IsDisposed == false && p.IsLoaded == true)
						p.ThumbnailHandler.ScheduleUpdateThumbnail();
				}
			}
		}

		/// <summary>
		/// Diposes this instance of the <see cref="ReportPageThumbnailTracker"/> class.
		/// </summary>
		public void Dispose() {
			// Set before disabling so IsEnabled can never restart the timer after disposal.
			_IsDisposed = true;
			SetEnabledInternal(false);
		}
	}
}
