// Stand-in for the data-service client library: sort order of measurement queries.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest
{
	public enum OrderDirection
	{
		Ascending,
		Descending,
		Desc = Descending
	}

	public sealed class Order
	{
		public Order()
		{ }

		public Order( ushort attribute, OrderDirection direction, Entity entity )
		{
			Attribute = attribute;
			Direction = direction;
			Entity = entity;
		}

		public ushort Attribute { get; set; }

		public OrderDirection Direction { get; set; }

		public Entity Entity { get; set; }
	}
}
