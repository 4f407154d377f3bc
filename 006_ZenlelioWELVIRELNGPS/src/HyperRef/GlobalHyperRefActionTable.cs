/*
 * Builds the sorted list of hyper-ref action types once and caches it. The sort key is
 * HyperRefPositionAttribute.Position; types without the attribute sort as position 0.
 */
using System;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Globals.Scanner;

namespace Zenlelio.WELVIREL.NGPS.HyperRef
{
    public static class GlobalHyperRefActionTable
    {
        private static readonly object _Lock = new object();
        private static Type[] _AvailableActions;
        public static Type[] AllActions
        {
            get
            {
                if (_AvailableActions == null)
                {
                    lock (_Lock)
                    {
                        try
                        {
                            // OrderBy is stable, so types with equal positions keep their scan
                            // order. If scanning throws, the exception is swallowed, null is
                            // returned, and the next read scans again.
                            _AvailableActions = new HyperRefScanner().Scan().OrderBy(type => AttributeCache<HyperRefPositionAttribute>.Get(type)?.Position ?? 0).ToArray();
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }

                return _AvailableActions;
            }
        }
    }
}
