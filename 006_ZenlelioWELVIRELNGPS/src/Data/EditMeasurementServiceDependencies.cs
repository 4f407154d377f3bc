/*
 * Initializes default measurement view tables for a set of pages. It resolves each page to its
 * base page, asks an injected handler for binding information per search-criteria selector, and
 * passes each pair to the measurement repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;

namespace Zenlelio.WELVIREL.NGPS.Data
{
	public class EditMeasurementServiceDependencies : IEditMeasurementServiceDependencies
	{
		#region Constructors

		public EditMeasurementServiceDependencies(MeasurementRepository measurementRepository, Func<Page[], IDictionary<SearchCriteriaSelector, DataBinding.PageDataBindingInformation>> dataBindingInformationForPagesHandler)
		{
			_MeasurementRepository = measurementRepository;
			_DataBindingInformationForPagesHandler = dataBindingInformationForPagesHandler;
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// Initializes the default view table for each of the given pages.
		/// </summary>
		/// <param name="pages"></param>
		public void InitializeDefaultMeasurementViewsForPages(params Page[] pages)
		{
			// Pages that share a base page collapse to one entry through Distinct, which uses
			// Page's equality; e.g. two pages with the same base give a one-element array, so the
			// handler sees that base once.
			var targetPages = pages.Select(p => p.GetBasePage()).Distinct().ToArray();
			var bindingInformations = _DataBindingInformationForPagesHandler(targetPages);

			// One repository call per selector entry; an empty dictionary initializes nothing.
			foreach(var bindingInfo in bindingInformations)
			{
				_MeasurementRepository.InitializeDefaultMeasurementViewTable(bindingInfo.Key, bindingInfo.Value);
			}
		}

		#endregion Public Methods

		#region Internals

		private readonly MeasurementRepository _MeasurementRepository;
		private readonly Func<Page[], IDictionary<SearchCriteriaSelector, DataBinding.PageDataBindingInformation>> _DataBindingInformationForPagesHandler;

		#endregion Internals
	}
}
