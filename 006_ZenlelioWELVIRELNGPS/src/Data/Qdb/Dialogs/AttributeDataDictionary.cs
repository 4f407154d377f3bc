/*
 * Callback type that asynchronously supplies sample values for an attribute definition under a
 * root part path.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
    using System.Threading.Tasks;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

    public delegate Task<SampleValue[]> SampleValueHandler(AbstractAttributeDefinition definition, PathInformation rootPart);
}
