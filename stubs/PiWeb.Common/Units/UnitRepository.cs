// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Units.UnitRepository: the known units and the conversions
// between them. The default repository knows lengths, angles and temperatures.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Zenlelio.WELVIREL.PiWeb.Common.Units
{
	public class UnitRepository
	{
		#region members

		private readonly Dictionary<string, IUnit> _Units = new Dictionary<string, IUnit>(StringComparer.OrdinalIgnoreCase);
		private readonly Dictionary<(IUnit, IUnit), Expression<Func<double, double>>> _Converters = new Dictionary<(IUnit, IUnit), Expression<Func<double, double>>>();

		#endregion

		#region constructors

		public UnitRepository()
		{
		}

		/// <summary>
		/// Creates a repository holding the units and conversions of <paramref name="source"/>.
		/// </summary>
		public UnitRepository(UnitRepository source)
		{
			if (source == null)
				return;

			foreach (var unit in source._Units)
				_Units[unit.Key] = unit.Value;
			foreach (var converter in source._Converters)
				_Converters[converter.Key] = converter.Value;
		}

		#endregion

		#region properties

		public static UnitRepository Default { get; } = CreateDefault();

		#endregion

		#region methods

		/// <summary>
		/// Makes <paramref name="unit"/> known under <paramref name="identifier"/>.
		/// </summary>
		public void RegisterBaseUnit(IUnit unit, string identifier)
		{
			_Units[identifier ?? unit.Identifier] = unit;
		}

		/// <summary>
		/// Makes values of <paramref name="source"/> convertible to <paramref name="target"/>.
		/// </summary>
		public void RegisterConverter(IUnit source, IUnit target, Expression<Func<double, double>> converter)
		{
			_Converters[(source, target)] = converter;
		}

		public bool TryGetUnit(string identifier, out IUnit unit)
		{
			if (identifier == null)
			{
				unit = null;
				return false;
			}

			return _Units.TryGetValue(identifier.Trim(), out unit);
		}

		public Expression<Func<double, double>> GetConverter(IUnit source, IUnit target)
		{
			return _Converters.TryGetValue((source, target), out var converter) ? converter : null;
		}

		private static UnitRepository CreateDefault()
		{
			var repository = new UnitRepository();

			// Lengths, by their size in millimetres.
			var lengths = new Dictionary<BaseUnit, double>
			{
				{ new BaseUnit("nm"), 1e-6 },
				{ new BaseUnit("µm"), 1e-3 },
				{ new BaseUnit("mm"), 1.0 },
				{ new BaseUnit("cm"), 10.0 },
				{ new BaseUnit("dm"), 100.0 },
				{ new BaseUnit("m"), 1000.0 },
				{ new BaseUnit("km"), 1e6 },
				{ new BaseUnit("inch", "in"), 25.4 },
				{ new BaseUnit("ft"), 304.8 },
				{ new BaseUnit("yd"), 914.4 }
			};
			RegisterFactors(repository, lengths);
			repository.RegisterBaseUnit(Find(lengths, "µm"), "um");
			repository.RegisterBaseUnit(Find(lengths, "inch"), "in");

			// Angles, by their size in degrees.
			var angles = new Dictionary<BaseUnit, double>
			{
				{ new BaseUnit("deg", "°"), 1.0 },
				{ new BaseUnit("rad"), 180.0 / System.Math.PI },
				{ new BaseUnit("gon"), 0.9 }
			};
			RegisterFactors(repository, angles);
			repository.RegisterBaseUnit(Find(angles, "deg"), "°");

			// Temperatures, which have offsets.
			var celsius = new BaseUnit("°C");
			var fahrenheit = new BaseUnit("°F");
			var kelvin = new BaseUnit("K");
			repository.RegisterBaseUnit(celsius, celsius.Identifier);
			repository.RegisterBaseUnit(fahrenheit, fahrenheit.Identifier);
			repository.RegisterBaseUnit(kelvin, kelvin.Identifier);
			repository.RegisterConverter(celsius, celsius, v => v);
			repository.RegisterConverter(fahrenheit, fahrenheit, v => v);
			repository.RegisterConverter(kelvin, kelvin, v => v);
			repository.RegisterConverter(celsius, fahrenheit, v => v * 1.8 + 32.0);
			repository.RegisterConverter(fahrenheit, celsius, v => (v - 32.0) / 1.8);
			repository.RegisterConverter(celsius, kelvin, v => v + 273.15);
			repository.RegisterConverter(kelvin, celsius, v => v - 273.15);
			repository.RegisterConverter(fahrenheit, kelvin, v => (v - 32.0) / 1.8 + 273.15);
			repository.RegisterConverter(kelvin, fahrenheit, v => (v - 273.15) * 1.8 + 32.0);

			return repository;
		}

		private static void RegisterFactors(UnitRepository repository, Dictionary<BaseUnit, double> factors)
		{
			foreach (var source in factors)
			{
				repository.RegisterBaseUnit(source.Key, source.Key.Identifier);
				foreach (var target in factors)
				{
					var factor = source.Value / target.Value;
					repository.RegisterConverter(source.Key, target.Key, v => v * factor);
				}
			}
		}

		private static BaseUnit Find(Dictionary<BaseUnit, double> units, string identifier)
		{
			foreach (var unit in units.Keys)
			{
				if (unit.Identifier == identifier)
					return unit;
			}

			return null;
		}

		#endregion
	}
}
