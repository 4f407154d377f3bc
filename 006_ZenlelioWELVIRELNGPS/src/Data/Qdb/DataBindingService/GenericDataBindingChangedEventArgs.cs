/*
 * Event data carrying the optional PageID of a data-binding change; null means none was given.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService
{
    public class GenericDataBindingChangedEventArgs : System.EventArgs
    {
        public GenericDataBindingChangedEventArgs(PageID? pageId)
        {
            PageId = pageId;
        }

        public PageID? PageId { get; }
    }
}
