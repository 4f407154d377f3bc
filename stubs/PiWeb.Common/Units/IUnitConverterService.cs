// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Units.IUnitConverterService: converts values between units.
using System;
using System.Linq.Expressions;

namespace Zenlelio.WELVIREL.PiWeb.Common.Units
{
	public interface IUnitConverterService
	{
		/// <summary>
		/// The conversion of values from <paramref name="source"/> to <paramref name="target"/>, or <see langword="null"/>
		/// when the units do not convert.
		/// </summary>
		Func<double, double> GetConverter(IUnit source, IUnit target);

		Expression<Func<double, double>> GetConverterExpressions(IUnit source, IUnit target);
	}
}
