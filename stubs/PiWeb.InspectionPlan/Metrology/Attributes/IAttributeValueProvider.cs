// Stand-in for the outside metrology library: gives the attribute values of a characteristic, by key.
namespace Zenlelio.WELVIREL.PiWeb.Metrology.Attributes
{
	public interface IAttributeValueProvider
	{
		/// <summary>The value of the attribute, or null.</summary>
		object GetValue( ushort key );
	}
}
