/*
 * Control that can be prepared before its tooltip is pinned.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
  public interface ITooltipControl
  {
    void PrepareForPinning();
  }
}
