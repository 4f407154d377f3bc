/*
 * Object that gets or sets its tooltip highlighting service.
 */
namespace Zenlelio.WELVIREL.NGPS.TooltipHighlightingService
{
  public interface ITooltipHighlightingServiceConsumer
  {
    ITooltipHighlightingService HighlightingService { get; set; }
  }
}
