/*
 * An empty class whose only constructor does nothing and that holds no members.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{

    public class SecurityResources
    {
        public SecurityResources()
        {
        }
        
    }
}
