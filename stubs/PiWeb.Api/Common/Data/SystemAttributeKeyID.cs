// Stand-in for the data-service client library: named attribute keys of catalog entries (for the CMM
// inline export). The number is this stand-in's own; its example database file uses it for the entry description.
namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data
{
	public enum SystemAttributeKeyID : ushort
	{
		Description = 4092
	}
}
