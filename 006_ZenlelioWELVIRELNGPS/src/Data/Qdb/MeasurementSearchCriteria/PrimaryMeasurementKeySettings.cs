/*
 * Holds the primary measurement key options and reads and writes them as XML child elements.
 * Serialize omits PrimaryMeasurementKey and MasterPart when they are null, so reading leaves them
 * at their previous values. Deserialize handles one element per call and chooses the key format
 * from the node's version.
 */
using System;

using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
	public class PrimaryMeasurementKeySettings : ISerializable
	{
		/// <summary>
		/// Nodes at this version or later store the key as an integer, and earlier ones store it as
		/// a string.
		/// </summary>
		private readonly Version Version74 = new Version(7, 4);

		public bool IsPrimaryMeasurementKeyOverwritten { get; set; }

		public ushort? PrimaryMeasurementKey { get; set; }

		public MeasurementMergeCondition MergeCondition { get; set; }

		public PathInformation MasterPart { get; set; }

		#region ISerializable Members

		public void Serialize(IWritableNode node)
		{
			node.WriteBooleanElement("IsPrimaryMeasurementKeyOverwritten", IsPrimaryMeasurementKeyOverwritten);

			if (PrimaryMeasurementKey != null)
			{
				node.WriteIntegerElement("PrimaryMeasurementKey", PrimaryMeasurementKey.Value);
			}

			node.WriteEnumElement("MergeCondition", MergeCondition);

			if (MasterPart != null)
			{
				node.WriteStringElement("MasterPart", MasterPart.ToStringWithEscaping());
			}
		}

		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case nameof(IsPrimaryMeasurementKeyOverwritten):
					IsPrimaryMeasurementKeyOverwritten = node.ReadBooleanElement();
					return true;
				case nameof(PrimaryMeasurementKey):
					if (node.Version >= Version74)
					{
						PrimaryMeasurementKey = (ushort)node.ReadIntegerElement();
					}
					else
					{ // Handle deprecated flag.
						// A string that is not a valid ushort leaves PrimaryMeasurementKey
						// unchanged.
						if (ushort.TryParse(node.ReadStringElement(), out var primaryMeasurementKey))
						{
							PrimaryMeasurementKey = primaryMeasurementKey;
						}
					}

					return true;
				case "JoinMeasurements": // deprecated
					{
						// The boolean becomes MeasurementsInAllParts when true and None when
						// false.
						MergeCondition = node.ReadBooleanElement() ? MeasurementMergeCondition.MeasurementsInAllParts : MeasurementMergeCondition.None;
						return true;
					}

				case nameof(MergeCondition):
					MergeCondition = node.ReadEnumElement<MeasurementMergeCondition>();
					return true;
				case nameof(MasterPart):
					// MasterPart is written with ToStringWithEscaping and parsed back into a part
					// path here.
					MasterPart = PathHelper.String2PartPathInformation(node.ReadStringElement());
					return true;
				case null:
				default:
					return false;
			}
		}

		#endregion ISerializable Members
	}
}
