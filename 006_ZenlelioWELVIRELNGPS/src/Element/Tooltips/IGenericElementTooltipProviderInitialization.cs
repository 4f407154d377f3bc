/*
 * Internal hook that initializes a tooltip provider with its element.
 */
namespace Zenlelio.WELVIREL.NGPS.Element.Tooltips
{
  internal interface IGenericElementTooltipProviderInitialization
  {
    void Initialize(Element tooltipElement);
  }
}
