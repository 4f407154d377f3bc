/*
 * A base for tooltip creators built on inspection plan entities. It holds the element and a
 * null-free array of entities and derives the default title from those entities. Subclasses supply
 * the tooltip collection and the extension view model.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Tooltips.Models;
using Zenlelio.WELVIREL.PiWeb.Tooltips.ViewModels;

namespace Zenlelio.WELVIREL.NGPS.Data.Tooltips
{
	public abstract class InspectionPlanEntityTooltipCreator<TElement> : ITooltipCreator
		where TElement : Element.Element
	{
		protected readonly TElement Element;
		protected readonly IReadOnlyList<IInspectionPlanEntity> Entities;

		protected InspectionPlanEntityTooltipCreator(TElement element, IInspectionPlanEntity entity)
			: this(element, new[] { entity })
		{
		}

		protected InspectionPlanEntityTooltipCreator(TElement element, IReadOnlyList<IInspectionPlanEntity> entities)
		{
			Element = element;
			// A null list yields an empty array and null entries are dropped, so the single-entity
			// constructor with a null entity leaves Entities empty. ToArray copies the caller's
			// list.
			Entities = entities?.FilterNull().ToArray() ?? new IInspectionPlanEntity[0];
		}

		public abstract TooltipCollection CreateTooltipCollection();

		public virtual TooltipLine CreateTitle()
		{
			return TooltipFactory.CreateTooltipTitle(Entities);
		}

		public abstract ITooltipExtensionViewModel CreateExtension();
	}
}
