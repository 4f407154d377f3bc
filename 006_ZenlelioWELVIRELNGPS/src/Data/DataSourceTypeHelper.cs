/*
 * Reads a DataSourceType from a serialized node, using the enum element for newer formats and a
 * legacy name string for older ones.
 */
using System;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

// ReSharper disable once CheckNamespace
namespace Zenlelio.WELVIREL.NGPS.Data
{
	public static class DataSourceTypeHelper
	{
		#region Public Methods

		public static DataSourceType Deserialize( IReadableNode node )
		{
			// Nodes at version 7.4 or above store the enum directly.
			if(node.Version >= Version74)
				return node.ReadEnumElement<DataSourceType>();

			string enumName = node.ReadStringElement();
			// A missing or empty name defaults to AllFetchedMeasurements.
			if(string.IsNullOrEmpty(enumName))
				return DataSourceType.AllFetchedMeasurements;

			// Both legacy names map to LastMeasurement.
			if(enumName == "MeasurementTableRowIndex" || enumName == "CurrentMeasurement")
				return DataSourceType.LastMeasurement;

			// Enum.Parse is case-sensitive here and throws ArgumentException for any other unknown
			// name.
			return (DataSourceType)Enum.Parse(typeof(DataSourceType), enumName);
		}

		#endregion Public Methods

		#region Private static fields

		private static readonly Version Version74 = new Version(7, 4);

		#endregion Private static fields
	}
}
