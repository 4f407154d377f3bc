/*
 * Holds one filter entry of a ushort key, an Operation and a string value, all three set together
 * by the constructor.
 */
namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	public struct DefaultInspectionPlanFilterEntry
	{
		public ushort Key;
		public Operation Operation;
		public string Value;

		public DefaultInspectionPlanFilterEntry(ushort key, Operation operation, string value)
		{
			this.Key = key;
			this.Operation = operation;
			this.Value = value;
		}
	}
}
