/*
 * A WPF DocumentPage that also holds a ReportPagePresenter and disposes it right after the base
 * page, so releasing the page releases both.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS.Controls;

namespace Zenlelio.WELVIREL.NGPS.Globals;

public class ReportDocumentPage : DocumentPage
{
  public ReportDocumentPage(Visual visual, Size pageSize, Rect bleedBox, Rect contentBox, ReportPagePresenter presenter)
    : base(visual, pageSize, bleedBox, contentBox)
  {
    _Presenter = presenter;
  }

  private ReportPagePresenter _Presenter;

  public override void Dispose()
  {
    base.Dispose();
    _Presenter.Dispose();
  }
}
