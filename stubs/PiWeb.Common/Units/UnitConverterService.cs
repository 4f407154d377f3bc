// Stand-in for the outside class Zenlelio.WELVIREL.PiWeb.Common.Units.UnitConverterService: converts values with the
// conversions of a unit repository.
using System;
using System.Linq.Expressions;

namespace Zenlelio.WELVIREL.PiWeb.Common.Units
{
	public class UnitConverterService : IUnitConverterService
	{
		private readonly UnitRepository _Repository;

		public UnitConverterService(UnitRepository repository)
		{
			_Repository = repository ?? UnitRepository.Default;
		}

		public Func<double, double> GetConverter(IUnit source, IUnit target)
		{
			return GetConverterExpressions(source, target)?.Compile();
		}

		public Expression<Func<double, double>> GetConverterExpressions(IUnit source, IUnit target)
		{
			if (source == null || target == null)
				return null;
			if (source == target)
				return v => v;

			return _Repository.GetConverter(source, target);
		}
	}
}
