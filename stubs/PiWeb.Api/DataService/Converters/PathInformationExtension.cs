// Stand-in for the data-service client library: paths between their REST and legacy (XML) forms.
using System.Linq;
using Rest = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Soap = Zenlelio.WELVIREL.PiWeb.Api.DataService.Soap;

namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Converters
{
	public static class PathInformationExtension
	{
		public static Soap.PathInformation ToSoap( this Rest.PathInformation path )
		{
			return path == null ? null : new Soap.PathInformation { PathElements = path.Select( e => new Soap.PathElement { Type = e.Type, Value = e.Value } ).ToArray() };
		}

		public static Rest.PathInformation ToRest( this Soap.PathInformation path )
		{
			return path == null ? null : new Rest.PathInformation( ( path.PathElements ?? new Soap.PathElement[ 0 ] ).Select( e => new Rest.PathElement( e.Type, e.Value ) ) );
		}
	}
}
