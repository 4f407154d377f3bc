/*
 * Defines the master page whose sections are drawn as part of other pages. While it draws for a
 * given page, _VirtualPage points at that page, so the Page property and the root container's
 * data-binding parent resolve to it and bindings in the master read that page's data. Render sets
 * and clears this field itself, with the containing page's events suspended. SetVirtualPage
 * instead returns a disposable that restores the previous value, so such scopes can nest.
 */
using System;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Layout;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;


namespace Zenlelio.WELVIREL.NGPS
{
  public class MasterPage : Page
  {
    #region Fields

    private Page _VirtualPage;

    #endregion

    #region Ctors

    public MasterPage(ILayoutProvider layoutProvider, IDataBindingRepairer dataBindingRepairer)
      : base(layoutProvider, dataBindingRepairer, new MasterPageRootContainer(layoutProvider), false)
    {

    }
    #endregion

    #region Methods
    /// <summary>
    /// Falls back to the master itself when no page is being drawn.
    /// </summary>
    public Page Page => _VirtualPage ?? this;

    public override string PageDescription => ResourceHelper.Get<MasterPage>("PageDescription");

    protected override string RawPageName => "Master";

    public override bool UseMasterPage => false;

    public override bool IsHighlighted
    {
      get { return false; }
      // The setter discards the value, so a master page never reports being highlighted.
      set { }
    }

    public void ImportFrom(Page page, IInstanceResolver instanceResolver)
    {
      Header.Children.Clear();
      Content.Children.Clear();
      Footer.Children.Clear();

      Zenlelio.WELVIREL.PiWeb.Serialization.Xml.InMemorySnapshot.AssignValues(page, this, instanceResolver);

      // Takes over the source page's thumbnail image.
      ThumbnailHandler.SetInternalThumbnail(page.ThumbnailHandler.GetThumbnail(false).SerializedImage);
      ThumbnailHandler.SetDirty(true);

      OnChanged(string.Empty);
    }

    #endregion

    internal void Render(DrawingContext dc, ReportRenderOptions renderOptions, Page containingPage)
    {
      _VirtualPage = containingPage;
      containingPage.SuspendEvents();
      try
      {
        Render(dc, renderOptions);
      }
      finally
      {
        // In the finally block, so an exception while drawing still resumes events and clears the
        // virtual page.
        containingPage.ResumeEvents(false);
        _VirtualPage = null;
      }
    }

    protected override void OnSuccessfulRender(DrawingContext dc, ReportRenderOptions renderOptions)
    {
    }

    internal IDisposable SetVirtualPage(Page containingPage)
    {
      var ret = new VirtualPage(this, _VirtualPage);
      // Passing another master keeps the current virtual page, so the binding parent stays a real
      // page, never a master.
      _VirtualPage = containingPage is MasterPage ? _VirtualPage : containingPage;
      return ret;
    }

    public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
    {
      base.AdjustProperties(propertyDescriptors);
      // Hide IsFollowingPage and UseMasterPage from properties view
      propertyDescriptors.Remove("IsFollowingPage");
      propertyDescriptors.Remove("UseMasterPage");
    }

    /// <summary>
    /// Refreshes only the three sections and does not call the base implementation.
    /// </summary>
    public override void UpdateData()
    {
      this.Header.UpdateData();
      this.Content.UpdateData();
      this.Footer.UpdateData();
    }

    class MasterPageRootContainer: PageRootContainer, IDataBindingSource
    {
      public MasterPageRootContainer(ILayoutProvider layoutProvider) : base(layoutProvider)
      {
      }

      /// <summary>
      /// Null when no page is being drawn, so the binding chain ends at the master's own root.
      /// </summary>
      IDataBindingSource IDataBindingSource.Parent => ((MasterPage)Page)._VirtualPage?.PageRoot;
    }

    class VirtualPage : IDisposable
    {
      private readonly MasterPage _Master;
      private readonly Page _PreviousPage;

      public VirtualPage(MasterPage master, Page previousPage)
      {
        _Master = master;
        _PreviousPage = previousPage;
      }

      public void Dispose()
      {
        // Restores the page captured at creation; nested scopes must be disposed in reverse order.
        _Master._VirtualPage = _PreviousPage;
      }
    }
  }
}
