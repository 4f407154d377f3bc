namespace Zenlelio.WELVIREL.NGPS.Controls
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Media;
	using Zenlelio.WELVIREL.NGPS;
	using Zenlelio.WELVIREL.PiWeb.UI.Util;

	/// <summary>
	/// Defines class <see cref="AutoInitializeInteractiveElementReportPagePresenter"/> that initializes the interactive elements like the <see cref="InteractiveElementToolBar"/> automatically.
	/// </summary>
	public class AutoInitializeInteractiveElementReportPagePresenter : ReportPagePresenter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AutoInitializeInteractiveElementReportPagePresenter"/> class.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="renderOptions">The render options.</param>
		/// <param name="enableBitmapCache">if set to <c>true</c> [enable bitmap cache].</param>
		public AutoInitializeInteractiveElementReportPagePresenter(Page page, ReportRenderOptions renderOptions, bool enableBitmapCache)
			: base( page, renderOptions, enableBitmapCache )
		{
			// Raising Loaded by hand lets interactive elements set themselves up even when the
			// presenter is never attached to a live visual tree. Only children that already exist
			// at this point are reached.
			LoadInteractiveElements();
		}

		private void LoadInteractiveElements()
		{
			foreach ( DependencyObject child in GetChildren( this ) )
			{
				child.RaiseEvent(new RoutedEventArgs(LoadedEvent));
			}
		}

		private static IEnumerable<DependencyObject> GetChildren(DependencyObject parent)
		{
			int count = VisualTreeHelper.GetChildrenCount(parent);

			for (int i = 0; i < count; i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild( parent, i );

				if ( child == null )
				{
					continue;
				}

				// This walks depth-first, parent before its children, over the visual tree only;
				// logical-only children are not visited.
				yield return child;

				foreach ( DependencyObject d in GetChildren( child ) )
				{
					yield return d;
				}
			}
		}

		private void UnloadInteractiveElements()
		{
			foreach ( DependencyObject child in GetChildren( this ) )
			{
				child.RaiseEvent( new RoutedEventArgs( UnloadedEvent ) );
			}
		}

		/// <inheritdoc />
		public override void Dispose()
		{
			// Unloaded is raised after base.Dispose, so the children are still found by walking
			// the visual tree that remains at that point.
			base.Dispose();

			UnloadInteractiveElements();
		}
	}
}
