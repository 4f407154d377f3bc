/*
 * Declares QdbResources, an empty sealed class with no members.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
    public sealed class QdbResources
    {
    }
}
