/*
 * Lists the two positions, Left and Right, that this enum offers.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Audit;

using Zenlelio.WELVIREL.PiWeb.CodeStyleGuard;

[ReviewTargetVersion("4.0.0.0")]
public enum AdditionalAuditPatchWorkPropertyPosition
{
	Left,
	Right
}
