/*
 * Converts raw values and their unit strings into display values in the first matching target
 * unit, and caches one abbreviation-and-conversion pair per unit string. DisplayUnitValueHandler
 * does the lookup, ConvertValue and AdjustColorScaleToUnit reuse it, and ResetCache drops the
 * stored pairs.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Zenlelio.WELVIREL.PiWeb.Common.Units;
  using Zenlelio.WELVIREL.PiWeb.MeshModel;


  public sealed class DisplayValueUnitConverter {
    private readonly IUnitParser _UnitParser;
    private readonly IUnitConverterService _UnitConverterService;
    /// <summary>
    /// Keyed by the unit string exactly as given. Entries stay until ResetCache is called, so a
    /// change to TargetDisplayUnits only affects strings not yet cached unless the cache is reset.
    /// </summary>
    private readonly Dictionary<string, (string abbreviation, Func<double, double> conversion)> _ConverterCache = new Dictionary<string, (string, Func<double, double>)>();


    public DisplayValueUnitConverter(IUnitParser unitParser, IUnitConverterService unitConverterService) {
      _UnitParser = unitParser;
      _UnitConverterService = unitConverterService;
    }


    /// <summary>
    /// Must be set before a parseable unit string is first handled, because CreateUnitInfo
    /// enumerates it. Array order gives priority.
    /// </summary>
    public IUnit[] TargetDisplayUnits { get; set; }


    public bool ValidateUnitString(string unitString) {
      return _UnitParser.TryParseUnit(unitString, out _);
    }


    public ColorScale AdjustColorScaleToUnit(ColorScale colorScale, string sourceUnit) {
      if (string.IsNullOrEmpty(sourceUnit) || colorScale == null) {
        return colorScale;
      }

      // Each stop value goes through the double conversion and back to float, and both colours are
      // kept. If the chosen converter multiplies by 1000, a stop at 0.1 becomes 100.
      var entries = colorScale.Entries.Select(entry => new ColorScaleEntry(Convert.ToSingle(ConvertValue(entry.Value, sourceUnit)), entry.LeftColor, entry.RightColor)).ToArray();
      return new ColorScale(colorScale.Name, colorScale.InvalidColor, entries, colorScale.Interpolation);
    }


    public void ResetCache() {
      _ConverterCache.Clear();
    }


    public double ConvertValue(double value, string sourceUnit) {
      return DisplayUnitValueHandler(value, sourceUnit).displayWithConversion;
    }


    public (double displayWithConversion, string unitString) DisplayUnitValueHandler(double value, string unitString) {

      // A null or empty unit returns the value unchanged with an empty abbreviation, and nothing
      // is cached.
      if (string.IsNullOrEmpty(unitString)) {
        return (value, string.Empty);
      }

      if (!_ConverterCache.TryGetValue(unitString, out var unitInfo)) {
        unitInfo = CreateUnitInfo(unitString);
        _ConverterCache.Add(unitString, unitInfo);
      }

      return (unitInfo.conversion(value), unitInfo.abbreviation);
    }


    private (string abbreviation, Func<double, double> conversion) CreateUnitInfo(string unitString) {
      if (!_UnitParser.TryParseUnit(unitString, out var unit)) {
        // Unparseable strings are shown as given, and values are left unchanged.
        return (unitString, d => d);
      }

      // The first target unit with a non-null converter wins.
      foreach (var targetUnit in TargetDisplayUnits) {
        var conversion = _UnitConverterService.GetConverter(unit, targetUnit);
        if (conversion == null) {
          continue;
        }

        return (targetUnit.Abbreviation, conversion);
      }

      // If no target unit fits, the parsed unit's own abbreviation and the raw value are kept.
      return (unit.Abbreviation, d => d);
    }
  }
}
