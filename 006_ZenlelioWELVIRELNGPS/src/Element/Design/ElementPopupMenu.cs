/*
 * Builds the right-click menu for report elements, with two submenus: one for border sides and one
 * for hyperlink targets. Each time the edited selection changes, EditObjectsChanged hides a
 * submenu that the selection can't use and sets each check mark to the state shared by all
 * selected elements. Click handlers turn a choice into a border style or a list of hyperlink
 * actions and assign it to every selected element, wrapped in a NotifyPreAction/NotifyPostAction
 * pair. The page-link submenu starts with a placeholder item and is refilled from the report's
 * pages each time it becomes visible.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.HyperRef.Action;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Design
{
	/// <summary>
	/// Context menu that edits the border and hyperlink settings of the elements in EditObjects,
	/// which the PopupMenu base class supplies.
	/// </summary>
	public class ElementPopupMenu : Zenlelio.WELVIREL.NGPS.Controls.PopupMenu
	{
		/// <summary>
		/// Passed on to PageNavigationHyperRefAction.CreateGotoPage and to InMemorySnapshot.Clone
		/// when page links are built or existing links are copied.
		/// </summary>
		private readonly IInstanceResolver _InstanceResolver;
		private readonly MenuItem _LinkElementParentBarItem;
		private readonly MenuItem _EditLinkBarItem;
		private readonly MenuItem _LinkSpecialParentBarItem;
		private readonly MenuItem _LinkPageParentBarItem;
		private readonly MenuItem _LinkFirstPageBarItem;
		private readonly MenuItem _LinkLastPageBarItem;
		private readonly MenuItem _LinkNextPageBarItem;
		private readonly MenuItem _LinkPreviousPageBarItem;
		private readonly MenuItem _LinkHistoryBackBarItem;
		private readonly MenuItem _LinkHistoryForwardBarItem;
		private readonly MenuItem _LinkHistoryReportBackBarItem;
		private readonly MenuItem _LinkHistoryReportForwardBarItem;
		private readonly MenuItem _BorderParentBarItem;
		private readonly MenuItem _BorderAllBarItem;
		private readonly MenuItem _BorderLeftBarItem;
		private readonly MenuItem _BorderRightBarItem;
		private readonly MenuItem _BorderTopBarItem;
		private readonly MenuItem _BorderBottomBarItem;
		private readonly MenuItem _LinkExternalFileBarItem;
		private readonly MenuItem _NoLinkBarItem;
		/// <summary>
		/// Kept as a field so EditObjectsChanged can put it back after BuildLinkDropDown has
		/// replaced the page list.
		/// </summary>
		private readonly MenuItem _LinkPagePlaceHolderToolStripMenuItem;
		/// <summary>
		/// A single Windows Forms file dialog is created here and reused on every click. Its filter
		/// and title come from resources, so it remembers its last folder between uses.
		/// </summary>
		private readonly System.Windows.Forms.OpenFileDialog _OpenFileDialog;
        
		public ElementPopupMenu(IInstanceResolver instanceResolver)
		{
			// Fails at construction rather than later, when a page link or the link editor first
			// needs the resolver.
			_InstanceResolver = instanceResolver ?? throw new ArgumentNullException(nameof(instanceResolver));
			_OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
			_OpenFileDialog.Filter = ResourceHelper.Get<ElementPopupMenu>("_OpenFileDialog.Filter");
			_OpenFileDialog.Title = ResourceHelper.Get<ElementPopupMenu>("_OpenFileDialog.Title");

			_BorderParentBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_BorderParentBarItem.Text") };
			System.Windows.Automation.AutomationProperties.SetAutomationId(_BorderParentBarItem, "_BorderParentBarItem");
			_BorderAllBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_BorderAllBarItem.Text"), Icon = ImageHelper.GetIcon(Icons16.border_bold) };
			System.Windows.Automation.AutomationProperties.SetAutomationId(_BorderAllBarItem, "_BorderAllBarItem");
            // StaysOpenOnClick keeps the menu open after a click, so several border sides can be
            // toggled in one visit.
            _BorderAllBarItem.StaysOpenOnClick = true;
			_BorderAllBarItem.Click += BorderAllBarItem_Click;
			_BorderLeftBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_BorderLeftBarItem.Text"), Icon = ImageHelper.GetIcon(Icons16.border_bold_left) };
			System.Windows.Automation.AutomationProperties.SetAutomationId(_BorderLeftBarItem, "_BorderLeftBarItem");
            _BorderLeftBarItem.StaysOpenOnClick = true;
			_BorderLeftBarItem.Click += BorderLeftBarItem_Click;
			_BorderRightBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_BorderRightBarItem.Text"), Icon = ImageHelper.GetIcon(Icons16.border_bold_right) };
			System.Windows.Automation.AutomationProperties.SetAutomationId(_BorderRightBarItem, "_BorderRightBarItem");
            _BorderRightBarItem.StaysOpenOnClick = true;
			_BorderRightBarItem.Click += BorderRightBarItem_Click;
			_BorderTopBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_BorderTopBarItem.Text"), Icon = ImageHelper.GetIcon(Icons16.border_bold_top) };
			System.Windows.Automation.AutomationProperties.SetAutomationId(_BorderTopBarItem, "_BorderTopBarItem");
            _BorderTopBarItem.StaysOpenOnClick = true;
			_BorderTopBarItem.Click += BorderTopBarItem_Click;
			_BorderBottomBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_BorderBottomBarItem.Text"), Icon = ImageHelper.GetIcon(Icons16.border_bold_bottom) };
			System.Windows.Automation.AutomationProperties.SetAutomationId(_BorderBottomBarItem, "_BorderBottomBarItem");
            _BorderBottomBarItem.StaysOpenOnClick = true;
			_BorderBottomBarItem.Click += BorderBottomBarItem_Click;

			// Resulting order: All, a separator, then Left, Right, Top, Bottom.
			_BorderParentBarItem.Items.Add(_BorderAllBarItem);
			_BorderParentBarItem.Items.Add(new Separator());
			_BorderParentBarItem.Items.Add(_BorderLeftBarItem);
			_BorderParentBarItem.Items.Add(_BorderRightBarItem);
			_BorderParentBarItem.Items.Add(_BorderTopBarItem);
			_BorderParentBarItem.Items.Add(_BorderBottomBarItem);


			// Setup Linkstuff
			_EditLinkBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_EditLinkBarItem.Text") };
			System.Windows.Automation.AutomationProperties.SetAutomationId(_EditLinkBarItem, "_EditLinkBarItem");
			_EditLinkBarItem.Click += EditLinkBarItem_Click;

			_LinkSpecialParentBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkSpecialParentBarItem.Text") };
			_LinkFirstPageBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkFirstPageBarItem.Text") };
			_LinkFirstPageBarItem.Click += LinkFirstPageBarItem_Click;
			_LinkLastPageBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkLastPageBarItem.Text") };
			_LinkLastPageBarItem.Click += LinkLastPageBarItem_Click;
			_LinkNextPageBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkNextPageBarItem.Text") };
			_LinkNextPageBarItem.Click += LinkNextPageBarItem_Click;
			_LinkPreviousPageBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkPreviousPageBarItem.Text") };
			_LinkPreviousPageBarItem.Click += LinkPreviousPageBarItem_Click;
			_LinkHistoryBackBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkHistoryBackBarItem.Text") };
			_LinkHistoryBackBarItem.Click += LinkHistoryBackBarItem_Click;
			_LinkHistoryForwardBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkHistoryForwardBarItem.Text") };
			_LinkHistoryForwardBarItem.Click += LinkHistoryForwardBarItem_Click;
			_LinkHistoryReportBackBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkHistoryReportBackBarItem.Text") };
			_LinkHistoryReportBackBarItem.Click += LinkHistoryReportBackBarItem_Click;
			_LinkHistoryReportForwardBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkHistoryReportForwardBarItem.Text") };
			_LinkHistoryReportForwardBarItem.Click += LinkHistoryReportForwardBarItem_Click;

			//realize Parent to Child-Relationship of SpeciaLinkBarItems (First Page, Next Page, BackReport ...)
			_LinkSpecialParentBarItem.Items.Add(_LinkFirstPageBarItem);
			_LinkSpecialParentBarItem.Items.Add(_LinkLastPageBarItem);
			_LinkSpecialParentBarItem.Items.Add(_LinkNextPageBarItem);
			_LinkSpecialParentBarItem.Items.Add(_LinkPreviousPageBarItem);
			_LinkSpecialParentBarItem.Items.Add(_LinkHistoryBackBarItem);
			_LinkSpecialParentBarItem.Items.Add(_LinkHistoryForwardBarItem);
			_LinkSpecialParentBarItem.Items.Add(_LinkHistoryReportBackBarItem);
			_LinkSpecialParentBarItem.Items.Add(_LinkHistoryReportForwardBarItem);

			_LinkPageParentBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkPageParentBarItem.Text") };
			// The page list is built only when the submenu actually becomes visible, so it
			// reflects the report's pages at that moment rather than at construction.
			_LinkPageParentBarItem.IsVisibleChanged += BuildLinkDropDown;
			//we need a placeholder
			_LinkPagePlaceHolderToolStripMenuItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkPagePlaceHolderToolStripMenuItem.Text") };
			// Gives the parent at least one child item, so WPF draws it as an expandable submenu
			// before BuildLinkDropDown has run.
			_LinkPageParentBarItem.Items.Add(_LinkPagePlaceHolderToolStripMenuItem);

			_LinkElementParentBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkElementParentBarItem.Text") };
			System.Windows.Automation.AutomationProperties.SetAutomationId(_LinkElementParentBarItem, "_LinkElementParentBarItem");
			_NoLinkBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_NoLinkBarItem.Text") };
			System.Windows.Automation.AutomationProperties.SetAutomationId(_NoLinkBarItem, "_NoLinkBarItem");
			_NoLinkBarItem.Click += NoLinkBarItem_Click;

			_LinkExternalFileBarItem = new MenuItem { Header = ResourceHelper.Get<ElementPopupMenu>("_LinkExternalFileBarItem.Text") };
			System.Windows.Automation.AutomationProperties.SetAutomationId(_LinkExternalFileBarItem, "_LinkExternalFileBarItem");
			_LinkExternalFileBarItem.Click += LinkExternalFileBarItem_Click;
			
			// Resulting link submenu: No link, Edit link, a separator, the special-navigation
			// submenu, the page submenu, a separator, then external file.
			_LinkElementParentBarItem.Items.Add(_NoLinkBarItem);
			_LinkElementParentBarItem.Items.Add(_EditLinkBarItem);
			_LinkElementParentBarItem.Items.Add(new Separator());
			_LinkElementParentBarItem.Items.Add(_LinkSpecialParentBarItem);
            _LinkElementParentBarItem.Items.Add(_LinkPageParentBarItem);
            _LinkElementParentBarItem.Items.Add(new Separator());
            _LinkElementParentBarItem.Items.Add(_LinkExternalFileBarItem);

			MenuItems.Add(_BorderParentBarItem);
			MenuItems.Add(_LinkElementParentBarItem);
            // Set on the parent as well, so clicks on its side items don't close the whole menu.
            _BorderParentBarItem.StaysOpenOnClick = true;
		}

		/// <summary>
		/// Runs after the base handler and recomputes visibility and check marks from the current
		/// selection. Nothing here changes when EditObjects is null or empty, so the items keep
		/// their previous state.
		/// </summary>
		protected override void EditObjectsChanged()
		{
			base.EditObjectsChanged();
			if ( EditObjects != null && EditObjects.Length > 0 )
			{
				// The link submenu is shown only if every selected element reports
				// SupportsHyperRefs. A single element without support collapses it.
				bool allElementsSupportHyperlinks = EditObjects.All(e => e.SupportsHyperRefs);
				_LinkElementParentBarItem.Visibility = allElementsSupportHyperlinks ? Visibility.Visible : Visibility.Collapsed;
				// All link check marks are cleared first, because the switch below sets at most
				// one of them.
				_NoLinkBarItem.IsChecked = false;
				_LinkFirstPageBarItem.IsChecked = false;
				_LinkLastPageBarItem.IsChecked = false;
				_LinkNextPageBarItem.IsChecked = false;
				_LinkPreviousPageBarItem.IsChecked = false;
				_LinkHistoryForwardBarItem.IsChecked = false;
				_LinkHistoryBackBarItem.IsChecked = false;
				_LinkHistoryReportBackBarItem.IsChecked = false;
				_LinkHistoryReportForwardBarItem.IsChecked = false;
				// Drops any page items built by an earlier BuildLinkDropDown call and restores the
				// placeholder, so stale pages and check marks from the previous selection never
				// show.
				_LinkPageParentBarItem.Items.Clear();
				_LinkPageParentBarItem.Items.Add(_LinkPagePlaceHolderToolStripMenuItem);

				bool sameRef;
				// href is the hyperlink action shared by all selected elements, or null. sameRef
				// tells a selection with no links at all (true) apart from one whose links differ
				// (false).
				HyperRefAction href = GetCommonHyperRefOrNull(EditObjects, out sameRef);

				// Link check marks are set only when the edited element belongs to a page in a
				// report. Otherwise all of them stay cleared.
				if ( EditObject?.Page?.Report != null )
				{
					switch (href)
					{
						// A shared simple-navigation action checks the one item that matches its
						// NavigationType. Any other NavigationType value leaves all items
						// unchecked.
						case SimpleNavigationHyperRefAction nref:
							switch (nref.NavigationType)
							{
								case SimpleNavigationType.FirstPage:
									_LinkFirstPageBarItem.IsChecked = true;
									break;
								case SimpleNavigationType.LastPage:
									_LinkLastPageBarItem.IsChecked = true;
									break;
								case SimpleNavigationType.NextPage:
									_LinkNextPageBarItem.IsChecked = true;
									break;
								case SimpleNavigationType.PreviousPage:
									_LinkPreviousPageBarItem.IsChecked = true;
									break;
								case SimpleNavigationType.HistoryForward:
									_LinkHistoryForwardBarItem.IsChecked = true;
									break;
								case SimpleNavigationType.HistoryBack:
									_LinkHistoryBackBarItem.IsChecked = true;
									break;
								case SimpleNavigationType.HistoryReportBack:
									_LinkHistoryReportBackBarItem.IsChecked = true;
									break;
								case SimpleNavigationType.HistoryReportForward:
									_LinkHistoryReportForwardBarItem.IsChecked = true;
									break;
							}
							break;
						// Covers both null and every other action type. Only null with sameRef
						// true (no element has any link) checks No link. Differing links, or a
						// shared action of another type, leave everything unchecked.
						default:
							// null href
							if ( href == null && sameRef )
							{
								_NoLinkBarItem.IsChecked = true;
							}
							break;
					}
				}

				// The border submenu is shown only if no selected element marks its "Border"
				// property with [Browsable(false)]. Elements with no BrowsableAttribute on that
				// property do not affect the result.
				bool browsable = true;
				foreach (var element in EditObjects)
				{
					// The second argument to GetProperties is noCustomTypeDesc = true, so the
					// property comes from the element's type metadata and skips any custom type
					// descriptor.
					if (TypeDescriptor.GetProperties(element, true)["Border"].Attributes[typeof(BrowsableAttribute)] is BrowsableAttribute borderBrowsable)
					{
						browsable &= borderBrowsable.Browsable;
					}
				}
				_BorderParentBarItem.Visibility = browsable? Visibility.Visible : Visibility.Collapsed;
				if (browsable)
				{
					// Every check mark starts as true, and the loop ANDs in each element, so a
					// mark survives only if all elements agree.
					_BorderAllBarItem.IsChecked = _BorderLeftBarItem.IsChecked = _BorderRightBarItem.IsChecked = _BorderTopBarItem.IsChecked = _BorderBottomBarItem.IsChecked = true;
					foreach (var element in EditObjects)
					{
						// All needs an exact match with BorderType.All, not just the presence of
						// the All bits.
						if (element.Border.Type != BorderType.All)
						{
							_BorderAllBarItem.IsChecked = false;
						}
						// Example: one element with Left|Top and another with Left only. Left
						// stays checked, Top ends unchecked, and All ends unchecked.
						_BorderLeftBarItem.IsChecked &= (element.Border.Type & BorderType.Left) == BorderType.Left;
						_BorderRightBarItem.IsChecked &= (element.Border.Type & BorderType.Right) == BorderType.Right;
						_BorderTopBarItem.IsChecked &= (element.Border.Type & BorderType.Top) == BorderType.Top;
						_BorderBottomBarItem.IsChecked &= (element.Border.Type & BorderType.Bottom) == BorderType.Bottom;
					}
				}
			}
		}

		/// <summary>
		/// Handler for the page submenu's IsVisibleChanged. It acts only when the submenu becomes
		/// visible, and then rebuilds one numbered, clickable item per report page.
		/// </summary>
		private void BuildLinkDropDown(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ( (bool)e.NewValue )
			{
				// Only a shared PageNavigationHyperRefAction can mark a page as checked. Any other
				// shared action, or differing links, gives null here.
				PageNavigationHyperRefAction pageNavigationHyperRefAction = GetCommonHyperRefOrNull(EditObjects, out _) as PageNavigationHyperRefAction;
				// we need a report so on each element drawing we can set the linked pages right
				if ( EditObject?.Page?.Report != null )
				{
					int pgCount = 0;
					var pg = _LinkPageParentBarItem.Items;
					// Clearing removes the placeholder as well. When there is no report this block
					// is skipped and the placeholder stays.
					pg.Clear();
					foreach ( Page page in EditObject.Page.Report.Pages )
					{
						pgCount++;
						// Every 20th page opens a nested "..." submenu: the submenu and a
						// separator are put at the top of the current level, and later pages go
						// into the new submenu. Example: 45 pages gives pages 1–19 at the top
						// level, pages 20–39 one level down, and pages 40–45 two levels down.
						if ( pgCount % 20 == 0 )
						{
							MenuItem overflowMenuItem = new MenuItem { Header = "..." };
							pg.Insert(0, new Separator()); pg.Insert(0, overflowMenuItem); pg = overflowMenuItem.Items;
						}
						MenuItem itm = new MenuItem();
						string header = pgCount.ToString();
						itm.Click += LinkToPage_Click;
						// The header is the 1-based page number, followed by the description in
						// parentheses only when it differs from Page.DefaultPageName. Example: "3
						// (Summary)" or just "3".
						if ( page.GetLocalizedPageDescription() != Page.DefaultPageName )
						{
							header += " (" + page.GetLocalizedPageDescription() + ")";
						}
						itm.Header = header;
						itm.ToolTip = page.GetLocalizedPageDescription();
						// Tag holds the Page itself, which LinkToPage_Click reads back to build
						// the link.
						itm.Tag = page;

						if ( pageNavigationHyperRefAction != null )
						{
							// A non-empty PageID is matched against the page's ID. An empty PageID
							// falls back to the zero-based PageIndex, so PageIndex 2 checks the
							// third page (pgCount 3).
							if ( ( pageNavigationHyperRefAction.PageID != PageID.Empty && pageNavigationHyperRefAction.PageID == page.ID ) ||
								( pageNavigationHyperRefAction.PageID == PageID.Empty && pageNavigationHyperRefAction.PageIndex == pgCount - 1 ) )
							{
								itm.IsChecked = true;
							}
						}
						
						pg.Add(itm);
					}
				}
			}
		}

		/// <summary>
		/// Flattens every element's HyperRef list and returns the first action only if all actions
		/// in the flattened list compare equal to it with !=. Example: if one element holds two
		/// different actions, the result is null and sameRef is false. If no element holds any
		/// action, the result is null and sameRef stays true.
		/// </summary>
		private static HyperRefAction GetCommonHyperRefOrNull(Element[] elems, out bool sameRef)
		{
			sameRef = true;

			HyperRefAction result = null;

			if ( elems != null && elems.Length > 0 )
			{
				HyperRefAction[] refs = elems.SelectMany(e => e.HyperRef).ToArray();
				result = refs.FirstOrDefault();
				// Checks every action, including the first, against result using the != operator.
				if ( refs.Any(href => href != result) )
				{
					result = null;
					sameRef = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Builds a go-to-page action for the page stored in the clicked item's Tag and applies it
		/// as the only link of every selected element.
		/// </summary>
		private void LinkToPage_Click(object sender, RoutedEventArgs e)
		{
			PageNavigationHyperRefAction hrefAction = PageNavigationHyperRefAction.CreateGotoPage(_InstanceResolver, (Page) ((MenuItem) sender).Tag);
			SetHyperRefAction(hrefAction);
			// Marks the routed Click as handled, so it does not bubble further up through the
			// parent menu items.
			e.Handled = true;
		}

		/// <summary>
		/// This and the other simple-navigation handlers below differ only in NavigationType. Each
		/// one replaces every selected element's links with that single action.
		/// </summary>
		private void LinkPreviousPageBarItem_Click(object sender, RoutedEventArgs e)
		{
			SimpleNavigationHyperRefAction hrefAction = new SimpleNavigationHyperRefAction
			{
				NavigationType = SimpleNavigationType.PreviousPage
			};
			SetHyperRefAction(hrefAction);
			e.Handled = true;
		}

		private void LinkNextPageBarItem_Click(object sender, RoutedEventArgs e)
		{
			SimpleNavigationHyperRefAction hrefAction = new SimpleNavigationHyperRefAction
			{
				NavigationType = SimpleNavigationType.NextPage
			};
			SetHyperRefAction(hrefAction);
            e.Handled = true;
        }
		private void LinkHistoryBackBarItem_Click(object sender, RoutedEventArgs e)
		{
			SimpleNavigationHyperRefAction hrefAction = new SimpleNavigationHyperRefAction
			{
				NavigationType = SimpleNavigationType.HistoryBack
			};
			SetHyperRefAction(hrefAction);
            e.Handled = true;
        }

		private void LinkHistoryForwardBarItem_Click(object sender, RoutedEventArgs e)
		{
			SimpleNavigationHyperRefAction hrefAction = new SimpleNavigationHyperRefAction
			{
				NavigationType = SimpleNavigationType.HistoryForward
			};
			SetHyperRefAction(hrefAction);
            e.Handled = true;
        }

		private void LinkHistoryReportBackBarItem_Click(object sender, RoutedEventArgs e)
		{
			SimpleNavigationHyperRefAction hrefAction = new SimpleNavigationHyperRefAction
			{
				NavigationType = SimpleNavigationType.HistoryReportBack
			};
			SetHyperRefAction(hrefAction);
            e.Handled = true;
        }

		private void LinkHistoryReportForwardBarItem_Click(object sender, RoutedEventArgs e)
		{
			SimpleNavigationHyperRefAction hrefAction = new SimpleNavigationHyperRefAction
			{
				NavigationType = SimpleNavigationType.HistoryReportForward
			};
			SetHyperRefAction(hrefAction);
            e.Handled = true;
        }

		private void LinkFirstPageBarItem_Click(object sender, RoutedEventArgs e)
		{
			SimpleNavigationHyperRefAction hrefAction = new SimpleNavigationHyperRefAction
			{
				NavigationType = SimpleNavigationType.FirstPage
			};
			SetHyperRefAction(hrefAction);
            e.Handled = true;
        }

		private void LinkLastPageBarItem_Click(object sender, RoutedEventArgs e)
		{
			SimpleNavigationHyperRefAction hrefAction = new SimpleNavigationHyperRefAction
			{
				NavigationType = SimpleNavigationType.LastPage
			};
			SetHyperRefAction(hrefAction);
            e.Handled = true;
        }

		/// <summary>
		/// Opens the modal link editor, seeded with the links of the primary EditObject. If the
		/// dialog is confirmed, the edited list is assigned to all selected elements. Without a
		/// report it returns before marking the event as handled.
		/// </summary>
		private void EditLinkBarItem_Click(object sender, RoutedEventArgs e)
		{
			Report report = EditObject.Page?.Report;
			if (report == null)
			{
				return;
			}
			// The editor receives copies made by InMemorySnapshot.Clone rather than the element's
			// own action objects.
			HyperRefAction[] hyperRefActions = EditObject.HyperRef.Select(action => Zenlelio.WELVIREL.PiWeb.Serialization.Xml.InMemorySnapshot.Clone(action, _InstanceResolver)).ToArray();
			HyperRefEditorViewModel editorViewModel = new HyperRefEditorViewModel(report, EditObject, hyperRefActions);
			HyperRefActionEditorView editor = new HyperRefActionEditorView
			{
				DataContext = editorViewModel
			};
			// Sets the Windows Forms owner window as the WPF dialog's owner, so the dialog stays
			// above that window while it is open.
			new System.Windows.Interop.WindowInteropHelper(editor).Owner = OwnerForm.Handle;
			if (editor.ShowDialog() == true)
			{
				// The element links are changed only after a confirmed dialog, and the change is
				// wrapped in the same pre/post notification pair used elsewhere.
				NotifyPreAction(_LinkElementParentBarItem.Header as string, UndoRedoHint.SingleElements);

				var hrefActions = editorViewModel.GetHyperRefActions();
				foreach ( var element in EditObjects )
				{
					element.HyperRef = hrefActions;
				}
				NotifyPostAction(_LinkElementParentBarItem.Header as string);
			}
            e.Handled = true;
        }

		/// <summary>
		/// Shows the file dialog over OwnerForm. If the user confirms, every selected element is
		/// linked to the chosen file path through a single ShellExecuteHyperRefAction. Cancelling
		/// changes nothing.
		/// </summary>
		private void LinkExternalFileBarItem_Click(object sender, RoutedEventArgs e)
		{
			if (_OpenFileDialog.ShowDialog(OwnerForm) == System.Windows.Forms.DialogResult.OK)
			{
				ShellExecuteHyperRefAction hrefAction = new ShellExecuteHyperRefAction
				{
					Application = _OpenFileDialog.FileName
				};
				SetHyperRefAction(hrefAction);
			}
			e.Handled = true;
        }

		/// <summary>
		/// Sets HyperRef to null on every selected element, rather than to an empty array as
		/// SetHyperRefAction would for no arguments.
		/// </summary>
		private void NoLinkBarItem_Click(object sender, RoutedEventArgs e)
		{
			NotifyPreAction(_LinkElementParentBarItem.Header as string, UndoRedoHint.SingleElements);

			foreach ( var element in EditObjects )
			{
				element.HyperRef = null;
			}
			NotifyPostAction(_LinkElementParentBarItem.Header as string);
			e.Handled = true;
        }

		/// <summary>
		/// Shared write path for all link choices: it notifies before the change, assigns the same
		/// array instance to every selected element, then notifies after. The params form lets each
		/// caller pass a single action.
		/// </summary>
		private void SetHyperRefAction(params HyperRefAction[] hyperRefActions)
		{
			NotifyPreAction(_LinkElementParentBarItem.Header as string, UndoRedoHint.SingleElements);

			foreach ( var element in EditObjects )
			{
				element.HyperRef = hyperRefActions;
			}
			NotifyPostAction(_LinkElementParentBarItem.Header as string);
			
		}

		/// <summary>
		/// The items are not set as checkable, so the handler flips IsChecked itself. It then
		/// copies the new state to all four side items and sets every element to All or None.
		/// </summary>
		private void BorderAllBarItem_Click(object sender, RoutedEventArgs e)
		{
			_BorderAllBarItem.IsChecked = !_BorderAllBarItem.IsChecked;
			NotifyPreAction(_BorderParentBarItem.Header as string, UndoRedoHint.SingleElements);
			_BorderLeftBarItem.IsChecked = _BorderRightBarItem.IsChecked = _BorderTopBarItem.IsChecked = _BorderBottomBarItem.IsChecked = _BorderAllBarItem.IsChecked;
			foreach (var element in EditObjects)
			{
				if (_BorderAllBarItem.IsChecked)
				{
					// A new BorderStyle is created with only the type changed, so each element
					// keeps its own Pen.
					element.Border = new BorderStyle(BorderType.All, element.Border.Pen);
				}
				else
				{
					element.Border = new BorderStyle(BorderType.None, element.Border.Pen);
				}
			}
			NotifyPostAction(_BorderParentBarItem.Header as string);
			e.Handled = true;
        }

		private void BorderBottomBarItem_Click(object sender, RoutedEventArgs e)
		{
			// Toggling the mark first means the branch below reads the state the user just chose.
			_BorderBottomBarItem.IsChecked = !_BorderBottomBarItem.IsChecked;
			NotifyPreAction(_BorderParentBarItem.Header as string, UndoRedoHint.SingleElements);

			foreach (var element in EditObjects)
			{
				if (_BorderBottomBarItem.IsChecked)
				{
					// Checked adds the bit with OR and leaves the other sides alone. Example:
					// Left|Top becomes Left|Top|Bottom.
					element.Border = new BorderStyle(element.Border.Type | BorderType.Bottom, element.Border.Pen);
				}
				else
				{
					// Unchecked flips the Bottom bit with XOR. The mark could only have been
					// checked if every element had Bottom (see EditObjectsChanged), so for example
					// Left|Bottom becomes Left.
					element.Border = new BorderStyle(element.Border.Type ^ BorderType.Bottom, element.Border.Pen);
				}
			}
			NotifyPostAction(_BorderParentBarItem.Header as string);
            e.Handled = true;
        }

		private void BorderLeftBarItem_Click(object sender, RoutedEventArgs e)
		{
			// Same pattern as the bottom handler, applied to the Left bit.
			_BorderLeftBarItem.IsChecked = !_BorderLeftBarItem.IsChecked;
			NotifyPreAction(_BorderParentBarItem.Header as string, UndoRedoHint.SingleElements);

			foreach (var element in EditObjects)
			{
				if (_BorderLeftBarItem.IsChecked)
				{
					element.Border = new BorderStyle(element.Border.Type | BorderType.Left, element.Border.Pen);
				}
				else
				{
					element.Border = new BorderStyle(element.Border.Type ^ BorderType.Left, element.Border.Pen);
				}
			}
			NotifyPostAction(_BorderParentBarItem.Header as string);
            e.Handled = true;
        }

		private void BorderRightBarItem_Click(object sender, RoutedEventArgs e)
		{
			// Same pattern as the bottom handler, applied to the Right bit.
			_BorderRightBarItem.IsChecked = !_BorderRightBarItem.IsChecked;
			NotifyPreAction(_BorderParentBarItem.Header as string, UndoRedoHint.SingleElements);

			foreach (var element in EditObjects)
			{
				if (_BorderRightBarItem.IsChecked)
				{
					element.Border = new BorderStyle(element.Border.Type | BorderType.Right, element.Border.Pen);
				}
				else
				{
					element.Border = new BorderStyle(element.Border.Type ^ BorderType.Right, element.Border.Pen);
				}
			}
			NotifyPostAction(_BorderParentBarItem.Header as string);
            e.Handled = true;
        }

		private void BorderTopBarItem_Click(object sender, RoutedEventArgs e)
		{
			// Same pattern as the bottom handler, applied to the Top bit.
			_BorderTopBarItem.IsChecked = !_BorderTopBarItem.IsChecked;
			NotifyPreAction(_BorderParentBarItem.Header as string, UndoRedoHint.SingleElements);

			foreach (var element in EditObjects)
			{
				if (_BorderTopBarItem.IsChecked)
				{
					element.Border = new BorderStyle(element.Border.Type | BorderType.Top, element.Border.Pen);
				}
				else
				{
					element.Border = new BorderStyle(element.Border.Type ^ BorderType.Top, element.Border.Pen);
				}
			}
			NotifyPostAction(_BorderParentBarItem.Header as string);
            e.Handled = true;
        }
	}
}
