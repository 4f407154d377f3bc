/*
 * Registers the "Qdb.Property" system variable when a report is initialized. When evaluated, the
 * variable takes a property key and returns that key's value from the formplot assets bound to the
 * calling element. The assets are chosen by raw-data conditions that require both a matching file
 * name and a matching MIME type. For the expression editor, sample values are built from a
 * "Properties.prpx" file attached to the common parent part of the element's data binding, giving
 * one sample per property it contains. The three services are injected and checked for null once
 * in the constructor. After that, the variable's handlers use them whenever they are evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.SystemVars.Implementation;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.Formplots.Data;
using Zenlelio.WELVIREL.NGPS.Element.RawData;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Formplot.FileFormat;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.NGPS.Element.Formplots
{
    public sealed class FormplotFileSystemVars : IReportInitializer
    {
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IRawDataService _RawDataService;
        private readonly IRawDataAssetProvider<FormplotItem> _FormplotAssetProvider;

        public FormplotFileSystemVars(
            IInspectionPlanService inspectionPlanService,
            IRawDataService rawDataService,
            IRawDataAssetProvider<FormplotItem> formplotAssetProvider)
        {
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
            _FormplotAssetProvider = formplotAssetProvider ?? throw new ArgumentNullException(nameof(formplotAssetProvider));
        }

        /// <summary>
        /// Describes a call only when it has exactly one argument, and returns that argument as
        /// text; in every other case it returns null.
        /// </summary>
        private static string GetPropertyDescription(SystemVar variable, object[] arguments)
        {
            return arguments != null && arguments.IsSingle() ? Convert.ToString(arguments[0]) : null;
        }

        private SystemVarSampleValue[] SampleCreationHandler(SystemVar variable, Element element, int parameterIndex)
        {
            var samples = new List<SystemVarSampleValue>();
            // The element may be bound to several parts; only their shared parent part is looked
            // up.
            var parts = element.GetPartPathsFromDataBinding().FindCommonParentPart();
            var part = _InspectionPlanService.GetEntity(parts);
            // The part lookup, the file lookup and the file read each end with an empty sample
            // array if they find nothing.
            if (part == null)
            {
                return samples.ToArray();
            }

            var target = RawDataTargetEntity.CreateForPart(part.Uuid);
            // .Result blocks until the service call completes; the file name is compared without
            // regard to case.
            var rawDataInfo = _RawDataService.GetRawDataInfo(target).Result.FirstOrDefault(i => String.Equals(i.FileName, "Properties.prpx", StringComparison.OrdinalIgnoreCase));
            if (rawDataInfo == null)
            {
                return samples.ToArray();
            }

            var rawData = _RawDataService.GetRawData(rawDataInfo).Result;
            if (rawData == null)
            {
                return samples.ToArray();
            }

            // A localized label plus ": " is used as the prefix of every sample's description.
            var description = ResourceHelper.Get<FormplotFileSystemVars>("FormplotProperty") + ": ";

            // The raw bytes are wrapped in a stream and parsed as a formplot file; only its
            // Properties collection is used.
            foreach (var formplotProperty in PiWeb.Formplot.FileFormat.Formplot.ReadFrom(new System.IO.MemoryStream(rawData.Data)).Properties)
            {
                // Each sample is a ready-made call of this variable, with the property name as its
                // single argument. The sample also carries the property's current string value and
                // a fixed sort priority.
                var value = SystemExpressionEngine.GenerateCall(variable, new object[] { formplotProperty.Name });
                samples.Add(new SystemVarSampleValue(value, description + formplotProperty, formplotProperty.GetStringValue(), SystemVarOrderAttribute.Priority2000));
            }

            return samples.ToArray();
        }

        private String GetPropertyValue(SystemVar variable, CallingContext context,
            [I18NDescription("Qdb.Property.Parameter0", typeof(DataProvider))]String key)
        {
            // An empty key, a missing calling element or an empty asset list all yield null
            // instead of an error.
            if (String.IsNullOrEmpty(key))
                return null;

            Element element = context.ExtractElement();
            if (element == null)
                return null;

            var formplot = _FormplotAssetProvider.GetAssetList(element, (FormplotSystemVar)variable);

            if (formplot.IsEmpty())
                return null;

            // Walks the assets in order and returns the first value found for the key. For
            // example, if the first asset lacks the key and the second has it with the value 42,
            // the result is "42". Null assets and null lookups are skipped.
            return formplot.FilterNull().Select(fp => fp.Data.Properties[key])
                                        .FilterNull()
                                        .Select(property => property.Value.ToString())
                                        .FirstOrDefault();
        }

        public void InitializeReport(Report report)
        {
            // Replaces the default condition with stricter pairs in which the name and the MIME
            // type must both match. These are *.zip or *.pltx with the formplot type, and *.prpx
            // with the properties type. Data is read from all fetched measurements.
            var options = new FormplotConsumerOptions
            {
                RawDataCondition = new RawDataOrCondition(new IRawDataCondition[]
                {
                    new RawDataAndCondition(new IRawDataCondition[]
                    {
                        new RawDataNameCondition(RegExTools.WildcardToRegex("*.zip", true)), new RawDataMimeTypeCondition("application/x-zenlelio-piweb-formplot")
                    }),
                    new RawDataAndCondition(new IRawDataCondition[]
                    {
                        new RawDataNameCondition(RegExTools.WildcardToRegex("*.prpx", true)), new RawDataMimeTypeCondition("application/x-zenlelio-piweb-properties")
                    }),
                    new RawDataAndCondition(new IRawDataCondition[]
                    {
                        new RawDataNameCondition(RegExTools.WildcardToRegex("*.pltx", true)), new RawDataMimeTypeCondition("application/x-zenlelio-piweb-formplot")
                    })
                }),
                MeasurementDataSourceType = DataSourceType.AllFetchedMeasurements,
                Source = RawDataSourceType.None | RawDataOptions.AllSourceTypeOptions
            };

            // The variable takes one string parameter and returns a string. Description and sample
            // creation are handled by the methods above, and GetPropertyValue computes the value.
            var propertyVar = ParameterSystemVarBuilder.Build<string, string>(
                new FormplotSystemVar("Qdb.Property", ReportingSystemVarCategories.DataProvider, ResourceHelper.Get<DataProvider>("Qdb.Property"), options, GetPropertyDescription, SampleCreationHandler, null),
                GetPropertyValue,
                ResourceHelper.Get<DataProvider>("Qdb.Property.Parameter0Desc"));
            propertyVar.SubCategory = BasicSystemVarCategories.Global;

            var qdbVars = new SystemVarCollection
            {
                propertyVar
            };


            // The variable becomes available to the report only once this collection is added to
            // its system information.
            report.SystemInformation.Add(qdbVars);
        }
    }
}
