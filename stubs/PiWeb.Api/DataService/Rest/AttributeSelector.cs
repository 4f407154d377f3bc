// Stand-in for the data-service client library: which attributes a query returns.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum AllAttributeSelection
	{
		False,
		True,
		None = False
	}

	public sealed class AttributeSelector
	{
		public AttributeSelector()
			: this( AllAttributeSelection.True )
		{ }

		public AttributeSelector( AllAttributeSelection allAttributes )
		{
			AllAttributes = allAttributes;
			AllAttributesSpecified = true;
		}

		public AttributeSelector( ushort[] attributes )
		{
			Attributes = attributes;
		}

		public AllAttributeSelection AllAttributes { get; set; }

		/// <summary>Whether <see cref="AllAttributes"/> was given.</summary>
		public bool AllAttributesSpecified { get; set; }

		/// <summary>The selected keys; when given, only these are returned.</summary>
		public ushort[] Attributes { get; set; }

		/// <summary>The attributes that the selector lets through: the listed keys if there is a list, else all or none.</summary>
		internal Attribute[] Apply( Attribute[] attributes )
		{
			if( attributes == null )
				return null;
			if( Attributes != null )
				return System.Array.FindAll( attributes, a => System.Array.IndexOf( Attributes, a.Key ) >= 0 );
			return !AllAttributesSpecified || AllAttributes == AllAttributeSelection.True ? attributes : new Attribute[ 0 ];
		}
	}
}
