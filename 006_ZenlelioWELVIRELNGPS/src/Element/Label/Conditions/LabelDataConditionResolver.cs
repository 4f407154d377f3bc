/*
 * Creates label condition instances by type through an instance resolver. That resolver comes from
 * a container holding the data binding, inspection plan lookup, measurement and settings services.
 * The constructor rejects null for any of the four services and registers each one once. Create
 * checks the requested type, then lets the resolver build it, so conditions are made through that
 * container instead of a plain constructor call.
 */
using System;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.PiWeb.Common.Components;

namespace Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;

public sealed class LabelDataConditionResolver : ILabelDataConditionResolver
{
	private readonly IInstanceResolver _InstanceResolver;

	public LabelDataConditionResolver(IDataBindingService dataBindingService, IInspectionPlanLookupService inspectionPlanLookupService, IMeasurementService measurementService, ISettingsService settingsService)
	{
		if (dataBindingService == null)
		{
			throw new ArgumentNullException("dataBindingService");
		}
		if (inspectionPlanLookupService == null)
		{
			throw new ArgumentNullException("inspectionPlanLookupService");
		}
		if (measurementService == null)
		{
			throw new ArgumentNullException("measurementService");
		}
		if (settingsService == null)
		{
			throw new ArgumentNullException("settingsService");
		}
		// Each LabelDataConditionResolver builds its own container, so services passed to one
		// instance are not visible to another.
		SimpleSingletonInstanceContainer simpleSingletonInstanceContainer = new SimpleSingletonInstanceContainer();
		simpleSingletonInstanceContainer.RegisterService(dataBindingService);
		simpleSingletonInstanceContainer.RegisterService(inspectionPlanLookupService);
		simpleSingletonInstanceContainer.RegisterService(measurementService);
		simpleSingletonInstanceContainer.RegisterService(settingsService);
		_InstanceResolver = simpleSingletonInstanceContainer.GetInstance<IInstanceResolver>();
	}

	public LabelDataCondition Create(Type labelDataConditionType)
	{
		if (labelDataConditionType == null)
		{
			throw new ArgumentNullException("labelDataConditionType");
		}
		// Abstract types, and types that do not derive from LabelDataCondition, fail here with
		// ArgumentException before reaching the resolver. IsSubclassOf also rejects
		// LabelDataCondition itself.
		if (labelDataConditionType.IsAbstract)
		{
			throw new ArgumentException("Cannot create instance of abstract type \"" + labelDataConditionType.FullName + "\".", "labelDataConditionType");
		}
		if (!labelDataConditionType.IsSubclassOf(typeof(LabelDataCondition)))
		{
			throw new ArgumentException("Type \"" + labelDataConditionType.FullName + "\" does not inherite from \"" + typeof(LabelDataCondition).FullName + "\".", "labelDataConditionType");
		}
		return (LabelDataCondition)_InstanceResolver.Resolve(labelDataConditionType);
	}
}
