/*
 * Adds a single "rotate" entry to the context menu of formplot elements, with a localized caption,
 * an icon and an automation id. Whenever the edited selection changes, the entry is shown only if
 * every selected plot's Rotation property is both browsable and allows some rotation. Clicking it
 * opens a rotation dialog built from the plot in EditObject. On OK, the chosen rotation is written
 * to every selected plot. The change is bracketed by NotifyPreAction and NotifyPostAction, which
 * receive the caption and whether anything was applied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    public class FormplotBasePopupMenu : PopupMenu
    {
        private readonly MenuItem _RotateBarItem;

        public FormplotBasePopupMenu()
        {
            _RotateBarItem = new MenuItem { Header = ResourceHelper.Get<FormplotBasePopupMenu>("_RotateBarItem.Text"), Icon = ImageHelper.GetIcon(Icons16.reload_rotate) };
            AutomationProperties.SetAutomationId(_RotateBarItem, "_RotateBarItem");
            _RotateBarItem.Click += RotateBarItem_Clicked;

            Name = ResourceHelper.Get<FormplotBasePopupMenu>("FormplotBasePopupMenu.Menu.Text");
            MenuItems.Add(_RotateBarItem);
        }

        /// <summary>
        /// Single-object view of the selection, used for the null check and as the source for the
        /// rotation dialog.
        /// </summary>
        private FormplotBase Plot => (FormplotBase)EditObject;

        /// <summary>
        /// Copies the selected objects into a FormplotBase array so the loops can read each plot's
        /// Rotation property with its real type.
        /// </summary>
        private IEnumerable<FormplotBase> Plots
        {
            get
            {
                var items = new FormplotBase[EditObjects.Length];
                Array.Copy(EditObjects, items, EditObjects.Length);
                return items;
            }
        }

        protected override void EditObjectsChanged()
        {
            base.EditObjectsChanged();

            // With no edited plot the method returns early, so the entry keeps whatever visibility
            // it had before.
            if (Plot == null)
                return;

            // Starts as allowed and is ANDed with each plot's restrictions, so a single restricted
            // plot hides the entry for the whole selection.
            var rotationIsAllowed = true;
            foreach (var plot in Plots)
            {
                // The true argument makes TypeDescriptor ignore custom type descriptors, so the
                // attributes come from the plot's own type metadata; if the attribute is absent,
                // the flag is left unchanged.
                var browsableAttribute = (BrowsableAttribute)TypeDescriptor.GetProperties(plot, true)[nameof(FormplotBase.Rotation)].Attributes[typeof(BrowsableAttribute)];
                if (browsableAttribute != null)
                {
                    rotationIsAllowed &= browsableAttribute.Browsable;
                }

                var allowedRotationAttribute = (AllowedRotationAttribute)TypeDescriptor.GetProperties(plot, true)[nameof(FormplotBase.Rotation)].Attributes[typeof(AllowedRotationAttribute)];
                if (allowedRotationAttribute != null)
                {
                    // For example, a plot whose AllowedRotation is None turns the flag false, even
                    // when Rotation is browsable.
                    rotationIsAllowed &= allowedRotationAttribute.AllowedRotation != AllowedRotation.None;
                }
            }

            _RotateBarItem.Visibility = rotationIsAllowed ? Visibility.Visible : Visibility.Collapsed;
        }

        private void RotateBarItem_Clicked(object sender, RoutedEventArgs e)
        {
            // The caption doubles as the name of the undo step, and SingleElements is passed as
            // the hint for how the step is grouped.
            NotifyPreAction(_RotateBarItem.Header as String, UndoRedoHint.SingleElements);
            bool success = false;

            // The property descriptor comes from the plot's runtime type, so attributes declared
            // by subclasses reach the dialog.
            var dialog = new RotationEditorUI(TypeDescriptor.GetProperties(Plot.GetType())[nameof(FormplotBase.Rotation)], Plot);
            if (dialog.ShowDialog(OwnerForm) == System.Windows.Forms.DialogResult.OK)
            {
                foreach (var plot in Plots)
                {
                    plot.Rotation = dialog.Rotation;
                }

                success = true;
            }

            // Runs on both paths, so every pre-action is paired with a post-action; success stays
            // false when the dialog is cancelled.
            NotifyPostAction(_RotateBarItem.Header as String, success);
            // Marks the routed click as handled so it does not bubble further.
            e.Handled = true;
        }
    }
}
