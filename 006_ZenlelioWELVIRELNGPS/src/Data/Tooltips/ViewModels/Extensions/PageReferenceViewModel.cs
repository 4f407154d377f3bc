/*
 * Extends a report page view model with the path of the inspection plan entity it refers to, shown
 * without its root. The path must not be null.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Controls.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips.ViewModels.Extensions;

public class PageReferenceViewModel : ReportPageViewModel
{
    private readonly PathInformation _Path;

    public PageReferenceViewModel(PathInformation path, Page model, FlaggedPages flaggedPages) : base(model, flaggedPages)
    {
        _Path = path ?? throw new ArgumentNullException(nameof(path));
    }

    public string Path => _Path.ToStringWithoutRoot();

}
