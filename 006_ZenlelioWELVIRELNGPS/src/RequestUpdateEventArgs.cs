/*
 * Carries one flag telling a requested update whether it must be forced.
 */
namespace Zenlelio.WELVIREL.NGPS
{
    public class RequestUpdateEventArgs
    {
        public RequestUpdateEventArgs(bool forceUpdate = false)
        {
            ForceUpdate = forceUpdate;
        }

        public bool ForceUpdate { get; }
    }
}
