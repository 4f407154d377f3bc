/*
 * Defines a fixed set of calculated measurement point kinds, each identified by a formula string.
 * A static two-way mapping ties each kind to a CharacteristicOperationType, which OperationType
 * reads back. Equality and hashing go by Formula, ignoring case.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint
{
  public class CalculatedMeasurementPointType
  {
    public static readonly CalculatedMeasurementPointType PT_DIST = new CalculatedMeasurementPointType("PT_DIST");
    public static readonly CalculatedMeasurementPointType PT_SYM = new CalculatedMeasurementPointType("PT_SYM");
    public static readonly CalculatedMeasurementPointType PT_REF = new CalculatedMeasurementPointType("PT_REF");
    public static readonly CalculatedMeasurementPointType PT_POS_SQUARE = new CalculatedMeasurementPointType("PT_POS_SQUARE");

    public static readonly CalculatedMeasurementPointType[] Types = new CalculatedMeasurementPointType[] { PT_DIST, PT_SYM, PT_REF, PT_POS_SQUARE };

    public static BidiDictionary<CalculatedMeasurementPointType, CharacteristicOperationType?> Mapping = new BidiDictionary<CalculatedMeasurementPointType, CharacteristicOperationType?>();

    /// <summary>
    /// Static field initializers run in text order before this constructor, so all four instances
    /// exist when they are added to Mapping.
    /// </summary>
    static CalculatedMeasurementPointType()
    {
      Mapping.Add(PT_DIST, CharacteristicOperationType.Distance);
      Mapping.Add(PT_SYM, CharacteristicOperationType.Symmetry);
      Mapping.Add(PT_REF, CharacteristicOperationType.Reference);
      Mapping.Add(PT_POS_SQUARE, CharacteristicOperationType.PosSquare);
    }

    /// <summary>
    /// Private, so the four static fields are the only instances.
    /// </summary>
    private CalculatedMeasurementPointType(string formula)
    {
      Formula = formula;
    }

    public string Description
    {
      get { return ResourceHelper.Get<CalculatedMeasurementPointType>(Formula); }
    }

    public string Formula { get; }

    public CharacteristicOperationType? OperationType
    {
      get
      {
        CharacteristicOperationType? type;
        // The bool result is ignored, so type is whatever the lookup writes to the out parameter.
        Mapping.TryGetValue(this, out type);
        return type;
      }
    }

    public override bool Equals(object obj)
    {
      var other = obj as CalculatedMeasurementPointType;
      // Case-insensitive, so a formula of "pt_dist" matches PT_DIST; any other object falls back
      // to object.Equals.
      return other != null ? string.Equals(Formula, other.Formula, System.StringComparison.OrdinalIgnoreCase) : base.Equals(obj);
    }

    public override int GetHashCode()
    {
      // Lowercasing gives formulas that differ only in case the same hash; a null Formula hashes
      // to 0.
      return Formula != null ? Formula.ToLower().GetHashCode() : 0;
    }

    public override string ToString()
    {
      return Description ?? "";
    }

    public static bool operator ==(CalculatedMeasurementPointType value1, CalculatedMeasurementPointType value2)
    {
      // Static object.Equals is true when both are null, false when only one is, and otherwise
      // calls the overridden Equals.
      return Equals(value1, value2);
    }

    public static bool operator !=(CalculatedMeasurementPointType value1, CalculatedMeasurementPointType value2)
    {
      return !(value1 == value2);
    }
  }
}
