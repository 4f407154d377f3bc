// Stand-in for the data-service client library: a measured value (its attributes; key 1 is the measured value).
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public class DataValue : IAttributeItem
	{
		public DataValue()
		{ }

		public DataValue( Attribute[] attributes )
		{
			Attributes = attributes ?? new Attribute[ 0 ];
		}

		public Attribute[] Attributes { get; set; } = new Attribute[ 0 ];

		/// <summary>The measured value (attribute 1), or null if it is missing or no number.</summary>
		public double? MeasuredValue => this.GetDoubleAttributeValue( 1 );
	}
}
