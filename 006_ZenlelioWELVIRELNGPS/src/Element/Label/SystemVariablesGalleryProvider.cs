/*
 * Supplies a hidden, dynamic gallery of label elements with one entry per public system variable
 * of the current report, plus one per sample variant that a variable offers. Each item carries a
 * factory that builds a fresh, initialized LabelElement whose text is either the variable's call
 * expression or a sample's text. Sample variants are computed against a placeholder element that
 * carries only the selected page. All items of an instance share one frozen 16-pixel label icon.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.Gallery;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;

namespace Zenlelio.WELVIREL.NGPS.Element.Label
{
public class SystemVariablesGalleryProvider : GalleryProvider
{
    public SystemVariablesGalleryProvider()
    {
        DefaultGalleryItemIdentifier = "Default";
        IsHidden = true;
        PreferedImageSize = new Size(16, 16);
    }

    protected override bool IsDynamic => true;

    public override string GalleryName => "SystemVariables";

    /// <summary>
    /// When the variable has samples, the new label shows the first sample's text, and the call
    /// expression is used only when there are none.
    /// </summary>
    private static Element[] CreateElement(IElementResolver elementResolver, SystemVar variable, IController controller)
    {
        var labelElement = elementResolver.Create<LabelElement>();
        ElementInitializer.InitializeElement(labelElement);

        // The placeholder gives sample creation a page context without needing a real element.
        var dummyElement = new PiWebSystemVarUserData(new SystemVarUserDataDummyElement(controller.SelectedPage));
        if (!variable.HasSampleSystemVariables(dummyElement))
        {
            labelElement.Text = SystemExpressionEngine.GenerateCall(variable);
        }
        else
        {
            var systemVarStrings = variable.CreateSampleSystemVariables(dummyElement);
            var first = systemVarStrings.FirstOrDefault();
            if (first != null)
            {
                labelElement.Text = first.Text;
            }
            else
            {
                labelElement.Text = SystemExpressionEngine.GenerateCall(variable);
            }
        }

        return new Element[] { labelElement };
    }

    private static Element[] CreateElement(IElementResolver elementResolver, SystemVarSampleValue sampleValue)
    {
        var labelElement = elementResolver.Create<LabelElement>();
        ElementInitializer.InitializeElement(labelElement);

        labelElement.Text = sampleValue.Text;

        return new Element[] { labelElement };
    }

    protected override IReadOnlyList<GalleryItem> CreateGalleryItems(IController controller)
    {
        // Without a report the gallery is empty.
        if (controller.Report == null)
        {
            return new ReadOnlyCollection<GalleryItem>(new GalleryItem[0]);
        }
        // Internal and legacy variables are removed, then Distinct keeps only the first variable
        // of each title (ordinal comparison), and the survivors are sorted by title before being
        // expanded into items.
        return new ReadOnlyCollection<GalleryItem>(
            controller.Report.SystemInformation // Get things *only* the presentation
                .Where(v => !v.Internal && !v.IsLegacySystemVar) // Get only public SystemVars
                .Distinct(new VariableTitleComparer()) // Remove double titles (Version legacy is showed as qppVersion)
                .OrderBy(v => v.Title, StringLogicalComparer.Default) // Sort everything by name
                .SelectMany(@var => CreateGalleryItem(@var, controller)) // Create the gallery item entries
                .ToList()
        );
    }

    /// <summary>
    /// The first item always stands for the variable itself; the sample variants follow it in the
    /// order they are returned.
    /// </summary>
    private IEnumerable<GalleryItem> CreateGalleryItem(SystemVar variable, IController controller)
    {
        List<GalleryItem> galleryItems = new List<GalleryItem>();
        {
            // The key text is the variable name wrapped as ${Name}; for example, a name of Date
            // gives "${Date}".
            var item = new GalleryItem(
                this,
                variable.Title,
                $"${{{variable.Name}}}",
                null,
                _PreviewImage,
                (creator, _) => CreateElement(creator, variable, controller)
            );

            galleryItems.Add(item);
        }

        // Create possible variants. E.g. Unknown AttributeName will be transformed into: Id, AttributeName, Name
        PiWebSystemVarUserData dummyElement = new PiWebSystemVarUserData(new SystemVarUserDataDummyElement(controller?.SelectedPage));
        // Unlike CreateGalleryItems, this line tolerates a null controller and then passes a null
        // page.
        if (variable.HasSampleSystemVariables(dummyElement))
        {
            SystemVarSampleValue[] sampleValues = null;
            // Any exception from sample creation is swallowed, so the variable keeps its main
            // entry and gets no variants.
            try
            {
                sampleValues = variable.CreateSampleSystemVariables(dummyElement);
            }
            catch
            {
                // ignored
            }

            foreach (SystemVarSampleValue value in sampleValues ?? new SystemVarSampleValue[0])
            {
                // The title uses VariableDescription and falls back to Description when it is
                // null. The lambda captures this iteration's sample, because a foreach variable is
                // new on each pass.
                var item = new GalleryItem(
                        this,
                        (value.VariableDescription ?? value.Description),
                        value.Text,
                        null,
                        _PreviewImage,
                        (creator, _) => CreateElement(creator, value)
                    );

                galleryItems.Add(item);
            }
        }

        return galleryItems;
    }
        
    /// <summary>
    /// Compares titles by ordinal, case-sensitive equality, with a hash that agrees with it.
    /// </summary>
    private class VariableTitleComparer : IEqualityComparer<SystemVar>
    {
        public bool Equals(SystemVar x, SystemVar y)
        {
            return string.Equals(x.Title, y.Title);
        }

        public int GetHashCode(SystemVar obj)
        {
            return obj.Title.GetHashCode();
        }
    }


    /// <summary>
    /// Frozen, so the one bitmap can be shared by every item and used from any thread.
    /// </summary>
    private readonly BitmapSource _PreviewImage =
        (BitmapSource)IconAttribute.GetIconFor(typeof(LabelElement)).IconWpf16.GetAsFrozen();
}

/// <summary>
/// A minimal Element whose only state is the page given to the constructor; it serves as the
/// context for asking a variable for its samples.
/// </summary>
public class SystemVarUserDataDummyElement : Element
{
    public SystemVarUserDataDummyElement(Page page)
    {
        Page = page;
    }

    public override Page Page { get; }
}
}
