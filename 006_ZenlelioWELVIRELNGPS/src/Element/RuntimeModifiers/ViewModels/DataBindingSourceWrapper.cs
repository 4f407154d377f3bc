/*
 * Implements IDataBindingSource by forwarding all its members to a wrapped source, except
 * DataBinding, which returns the binding passed to the constructor. Code that reads a binding
 * source can then use the wrapped source's settings with a different binding.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;

namespace Zenlelio.WELVIREL.NGPS.Element.RuntimeModifiers.ViewModels
{
	internal class DataBindingSourceWrapper : IDataBindingSource
	{
		private readonly IDataBindingSource _DataBindingSource;

		internal DataBindingSourceWrapper(IDataBindingSource dataBindingSource, DataBinding dataBinding)
		{
			_DataBindingSource = dataBindingSource ?? throw new ArgumentNullException(nameof(dataBindingSource));
			DataBinding = dataBinding ?? throw new ArgumentNullException(nameof(dataBinding));
		}

		public Boolean DesignMode => _DataBindingSource.DesignMode;
		public Boolean IgnoreDataBindingInDesignMode => _DataBindingSource.IgnoreDataBindingInDesignMode;
		/// <summary>
		/// Fixed at construction and never null, because the constructor rejects null.
		/// </summary>
		public DataBinding DataBinding { get; }
		public IDataBindingSource Parent => _DataBindingSource.Parent;
		public PageID? PageID => _DataBindingSource.PageID;
		SearchCriteriaSelector IDataBindingSource.SearchCriteriaSelector => _DataBindingSource.SearchCriteriaSelector;
		public Data.DataSourceType DataSource => _DataBindingSource.DataSource;
		public Data.MeasurementDataType RequestedMeasurementDataOnUpdate => _DataBindingSource.RequestedMeasurementDataOnUpdate;
		public Data.MeasurementDataType RequestedMeasurementDataOnPrepare => _DataBindingSource.RequestedMeasurementDataOnPrepare;
	}
}
