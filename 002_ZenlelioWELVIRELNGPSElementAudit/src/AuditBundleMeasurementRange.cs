/*
 * Lists the ranges a measurement bundle can cover, from custom to a month.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Audit;

using Zenlelio.WELVIREL.PiWeb.CodeStyleGuard;

[ReviewTargetVersion("7.2.0.0")]
public enum AuditBundleMeasurementRange
{
	Custom,
	SingleMeasurement,
	Day,
	CalendarWeek,
	Month
}
