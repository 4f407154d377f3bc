using System;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Controls.Wpf
{
	/// <summary>
	/// Lets an object be set up inside an expression, as the attribute columns do with their sealed
	/// default styles.
	/// </summary>
	public static class ObjectExtensions
	{
		/// <summary>
		/// Runs the action on the object and returns the object itself.
		/// </summary>
		public static T Also<T>(this T obj, Action<T> action)
		{
			action(obj);
			return obj;
		}
	}
}
