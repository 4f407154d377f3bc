using System;
using Zenlelio.WELVIREL.NGPS.Element.Label.Conditions;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;

namespace Zenlelio.WELVIREL.NGPS.Property.Metadata
{
	/// <summary>
	/// Metadata for <see cref="LabelTextDefinition"/> and its <see cref="DefaultLabelDataFormatter"/>.
	/// </summary>
	public class ConditionalLabelDataFormatterPropertyMetaData : IPropertyMetadata
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConditionalLabelDataFormatterPropertyMetaData"/> class.
		/// </summary>
		/// <param name="labelDataConditionResolver">Resolver to get conditions of <see cref="DefaultLabelDataFormatter"/>.</param>
		/// <param name="instanceResolverCreator">Provider to get instances of <see cref="DefaultLabelDataFormatter"/>.</param>
		public ConditionalLabelDataFormatterPropertyMetaData(ILabelDataConditionResolver labelDataConditionResolver, Func<IInstanceResolver> instanceResolverCreator)
		{
			// Both dependencies are required; construction fails at once rather than when the
			// editor first uses them.
			LabelDataConditionResolver = labelDataConditionResolver ?? throw new ArgumentNullException(nameof(labelDataConditionResolver));
			// A factory is kept rather than an instance, so each caller can create its own
			// resolver when it needs one.
			InstanceResolverCreator = instanceResolverCreator ?? throw new ArgumentNullException(nameof(instanceResolverCreator));
		}

		/// <summary>
		/// Gets the LabelDataConditionResolver.
		/// </summary>
		public ILabelDataConditionResolver LabelDataConditionResolver { get; }

		/// <summary>
		/// Gets the InstanceResolverCreator.
		/// </summary>
		public Func<IInstanceResolver> InstanceResolverCreator { get; }
		
		/// <inheritdoc path="/inheritdoc[@cref='IPropertyMetadata']/member[@name='Default']"/>
		public object Default { get; set; }

		/// <inheritdoc path="/inheritdoc[@cref='IPropertyMetadata']/member[@name='HasDefault']"/>
		public bool HasDefault { get; }
	}
}
