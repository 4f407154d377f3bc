using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.DataBindingService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.HyperRef.View;
using Zenlelio.WELVIREL.NGPS.HyperRef.ViewModel;
using Zenlelio.WELVIREL.PiWeb.Api;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.ViewModels;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.UI.Views;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Element = Zenlelio.WELVIREL.NGPS.Element.Element;

namespace Zenlelio.WELVIREL.NGPS.HyperRef.Action
{
    /// <summary>
    /// Raw data hyper ref action
    /// </summary>
    [I18NDescription("Name", typeof(RawDataHyperRefAction))]
    [I18NCategory("Category", typeof(RawDataHyperRefAction))]
    [HyperRefConfigurationEditor(typeof(RawDataHyperRefActionViewModel), typeof(RawDataHyperRefActionEditor))]
    public class RawDataHyperRefAction : HyperRefAction
    {
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IDataBindingService _DataBindingService;
        private readonly IMeasurementService _MeasurementService;
        private readonly IRawDataService _RawDataService;

        /// <summary>
        /// Raw data hyper ref action constructor
        /// </summary>
        /// <param name="inspectionPlanService">instance of the inspection plan service</param>
        /// <param name="dataBindingService">instance of the databinding service</param>
        /// <param name="measurementService">instance of the measurement service</param>
        /// <param name="rawDataService">instance of the raw data service</param>
        public RawDataHyperRefAction(IInspectionPlanService inspectionPlanService, IDataBindingService dataBindingService, IMeasurementService measurementService, IRawDataService rawDataService)
        {
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _DataBindingService = dataBindingService ?? throw new ArgumentNullException(nameof(dataBindingService));
            _MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            _RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
            // By default the action browses files, and the filename pattern "*" matches every
            // file. Entity keeps its enum default.
            Type = RawDataHyperRefActionType.BrowseFiles;
            Filename = "*";
        }

        /// <summary>
        /// Description of the raw data hyper ref action
        /// </summary>
        public override string Description
        {
            get
            {
                // The resource key is the enum member name, so every RawDataHyperRefActionType
                // member needs an entry in this class's resources.
                return ResourceHelper.Get<RawDataHyperRefAction>(Type.ToString());
            }
        }

        /// <summary>
        /// Measurement data type that is needed to update the action
        /// </summary>
        public override MeasurementDataType UpdateRequestMeasurementDataType
        {
            get
            {
                // Only Measurement and Value need measurement data to resolve their UUID. Part and
                // Characteristic request none.
                if (Entity == RawDataEntity.Measurement)
                    return MeasurementDataType.Measurements;
                if (Entity == RawDataEntity.Value)
                    return MeasurementDataType.MeasurementValues;
                return MeasurementDataType.None;
            }
        }

        /// <summary>
        /// Type of the raw data hyper ref action
        /// </summary>
        public RawDataHyperRefActionType Type { get; set; }

        /// <summary>
        /// Entity the raw data belongs to
        /// </summary>
        public RawDataEntity Entity { get; set; }

        /// <summary>
        /// Filename of the raw data
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Execute the raw data hyper ref action
        /// </summary>
        /// <param name="context">raw data hyper ref action execution context</param>
        /// <param name="notifier">progress notification sink</param>
        /// <param name="cancelToken">cancellation token</param>
        public override async Task ExecuteAsync(IHyperRefExecutionContext context, Notifier notifier, CancellationToken cancelToken)
        {
            // Without a connection the action returns quietly, with no exception and no
            // notification.
            if (!_InspectionPlanService.IsConnected)
                return;

            try
            {
                // A Type value not listed here does nothing.
                switch (Type)
                {
                    case RawDataHyperRefActionType.BrowseFiles:
                        // OpenEditor runs before any await, on the calling thread, and blocks in
                        // ShowDialog until the window closes. WPF windows need an STA thread.
                        OpenEditor(context.OwnerElement, RawDataEditorModes.BrowseOnly);
                        break;
                    case RawDataHyperRefActionType.AddFiles:
                        OpenEditor(context.OwnerElement, RawDataEditorModes.Add);
                        break;
                    case RawDataHyperRefActionType.EditFiles:
                        OpenEditor(context.OwnerElement, RawDataEditorModes.EditFiles);
                        break;
                    case RawDataHyperRefActionType.OpenFile:
                        await OpenFileAsync(context.OwnerElement, cancelToken);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The message names the localized action type and the innermost exception's text,
                // and the original is kept as the inner exception.
                Log.Error(ResourceHelper.Format<RawDataHyperRefAction>("HyperRefError_Message", ResourceHelper.Get<RawDataHyperRefAction>(Type.ToString()), ex.GetBaseException().Message), ex);
                throw new Exception(ResourceHelper.Format<RawDataHyperRefAction>("HyperRefError_Message", ResourceHelper.Get<RawDataHyperRefAction>(Type.ToString()), ex.GetBaseException().Message), ex);
            }
        }

        private void OpenEditor(IDataBindingSource ownerElement, RawDataEditorModes mode)
        {
            // Without a raw data model no editor opens.
            if (_InspectionPlanService.InspectionPlanModel.RawDataModel == null)
                return;
            // An unresolved entity does not stop the editor here. It opens with an empty UUID and
            // name, unlike OpenFileAsync, which returns.
            GetRawDataEntityInformation(ownerElement, out var entityUuid, out var entityName);

            var editor = new RawDataEditorWindow();
            var viewModel = new RawDataEditorViewModel(
                _InspectionPlanService.InspectionPlanModel.RawDataModel,
                new RawDataTargetEntity(Entity, entityUuid),
                entityName,
                null,
                mode,
                null);

            editor.DataContext = viewModel;
            editor.ShowDialog();
        }

        /// <summary>
        ///     Opens the raw data.
        /// </summary>
        /// <param name="ownerElement">The owner element.</param>
        /// <param name="cancelToken"></param>
        private async Task OpenFileAsync(Element.Element ownerElement, CancellationToken cancelToken)
        {
            // Filename may hold an expression and is evaluated against the owner element before
            // matching.
            var fileName = EvaluateVariableExpression(ownerElement, Filename);

            GetRawDataEntityInformation(ownerElement, out var entityUuid, out _);
            // If no entity could be resolved, nothing is fetched or opened.
            if (string.IsNullOrEmpty(entityUuid))
                return;

            // An empty evaluated name is treated as "*", which opens every file. A pattern such as
            // "*.pdf" opens only the matching files.
            var fileRegex = RegExTools.WildcardToRegex(string.IsNullOrEmpty(fileName) ? "*" : fileName, false);

            var rawDataInfo = await _RawDataService.GetRawDataInfo(new RawDataTargetEntity(Entity, entityUuid), cancelToken);

            // Matching files are fetched and executed one after another. The first failure stops
            // the rest and surfaces through ExecuteAsync's catch.
            foreach (var info in rawDataInfo.Where(info => fileRegex.IsMatch(info.FileName)))
            {
                RawDataHelper.ExecuteRawData(await _RawDataService.GetRawData(info, cancelToken));
            }
        }

        private void GetRawDataEntityInformation(IDataBindingSource ownerElement, out string entityUuid, out string entityName)
        {
            // Both outputs start as empty strings, so every early return leaves "" rather than
            // null.
            entityName = entityUuid = "";

            // Only the first bound entity is used, and any further ones are ignored.
            var inspectionPlanEntity = _DataBindingService.GetEntities(ownerElement, false).FirstOrDefault();
            if (inspectionPlanEntity == null)
                return;

            switch (Entity)
            {
                case RawDataEntity.Part:
                    // The part is the common parent part of the bound entity's path. If the
                    // inspection plan has no such entity, both outputs stay empty.
                    var entity = _InspectionPlanService.GetEntity(new[] { inspectionPlanEntity.Path }.FindCommonParentPart());
                    if (entity != null)
                    {
                        entityName = entity.Path.ToString();
                        entityUuid = entity.Uuid.ToString();
                        return;
                    }

                    break;
                case RawDataEntity.Characteristic:
                    // This resolves only when the bound entity is itself a characteristic.
                    // Otherwise both outputs stay empty.
                    if (inspectionPlanEntity.Type == Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.InspectionPlanEntity.Characteristic)
                    {
                        entityName = inspectionPlanEntity.Path.ToString();
                        entityUuid = inspectionPlanEntity.Uuid.ToString();
                        return;
                    }

                    break;
                case RawDataEntity.Measurement:
                    {
                        // Uses the first measurement of the element's current measurement data.
                        // Null data or an empty list leaves both outputs empty.
                        var measurement = _MeasurementService.GetCurrentMeasurement(ownerElement)?.Measurements.FirstOrDefault();
                        if (measurement != null)
                        {
                            entityName = measurement.Name;
                            entityUuid = measurement.UUID.ToString();
                            return;
                        }
                        break;
                    }
                case RawDataEntity.Value:
                    {
                        var measurement = _MeasurementService.GetCurrentMeasurement(ownerElement)?.Measurements.FirstOrDefault();
                        if (measurement != null)
                        {
                            entityName = $"{measurement.Name} ({inspectionPlanEntity.Path})";
                            // The key joins measurement UUID and entity UUID with '|', as in
                            // "<measurementUuid>|<entityUuid>". The name reads like "<measurement
                            // name> (<entity path>)".
                            entityUuid = $"{measurement.UUID}|{inspectionPlanEntity.Uuid}";
                            return;
                        }
                        break;
                    }
                default:
                    // An unlisted Entity value throws. From ExecuteAsync this is logged and
                    // rethrown wrapped.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        ///     Gets the expressions.
        /// </summary>
        /// <returns>A list of general expressions.</returns>
        public override IEnumerable<string> GetExpressions()
        {
            // Filename is exposed as an expression so that expression handling, such as
            // UpdateExpressions, covers it.
            yield return Filename;
        }

        /// <summary>
        ///     Updates the expressions based on a version encoded into the
        ///     result ReportData.xml.
        /// </summary>
        /// <param name="version">An assembly version.</param>
        protected override void UpdateExpressions(Version version)
        {
            base.UpdateExpressions(version);

            // The base expressions are updated first, and then the system variables in Filename
            // are rewritten for the given version.
            Filename = SystemVarConverter.UpdateExpression(Filename, version);
        }


        /// <summary>
        ///     Provides a string representation of this instance.
        /// </summary>
        /// <param name="ownerElement">The owner element.</param>
        /// <returns>A string representation of this instance.</returns>
        public override string ToString(Element.Element ownerElement)
        {
            // The expression is evaluated for every Type, but the result appears only for
            // OpenFile.
            var description = EvaluateVariableExpression(ownerElement, Filename);
            // The text comes from RawDataHyperRefActionType's resources, while Description uses
            // this class's resources. Both need an entry per member.
            return Type == RawDataHyperRefActionType.OpenFile
                ? ResourceHelper.Get<RawDataHyperRefActionType>(Type.ToString()) + ": " + description
                : ResourceHelper.Get<RawDataHyperRefActionType>(Type.ToString());
        }

        /// <summary>
        ///     Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        ///     A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes on Type only. That stays consistent because equal actions always share Type.
            return Type.GetHashCode();
        }

        /// <summary>
        ///     Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns>true if the specified System.Object is equal to the current System.Object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as RawDataHyperRefAction);
        }

        /// <summary>
        ///     Determines whether the specified <see cref="RawDataHyperRefAction" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The other <see cref="RawDataHyperRefAction" /> to check for equality.</param>
        /// <returns>
        ///     <c>true</c> if the specified <see cref="RawDataHyperRefAction" /> is equal to this instance; otherwise,
        ///     <c>false</c>.
        /// </returns>
        public bool Equals(RawDataHyperRefAction other)
        {
            // Filename is compared with the ordinal string ==, so names differing only in case are
            // not equal.
            return other != null && other.Type == Type && other.Filename == Filename && other.Entity == Entity;
        }

        /// <summary>
        ///     Serializes the object
        /// </summary>
        /// <param name="node">A writable node</param>
        public override void Serialize(IWritableNode node)
        {
            base.Serialize(node);
            node.WriteEnumElement("Type", Type);
            node.WriteEnumElement("Entity", Entity);
            // A null Filename is stored as an empty string, so it loads back as "" and not null.
            node.WriteStringElement("Filename", Filename ?? "");
        }

        /// <summary>
        ///     Deserializes the specified node.
        /// </summary>
        /// <param name="node">The source node.</param>
        /// <returns>
        ///     true if this node was deserialized successful; otherwise false.
        /// </returns>
        public override bool Deserialize(IReadableNode node)
        {
            // The base class consumes its shared elements first. The remaining names are matched
            // below, and unknown ones return false.
            if (base.Deserialize(node))
            {
                return true;
            }

            switch (node.Name)
            {
                case "Type":
                    Type = node.ReadEnumElement<RawDataHyperRefActionType>();
                    return true;
                case "Entity":
                    Entity = node.ReadEnumElement<RawDataEntity>();
                    return true;
                case "Filename":
                    Filename = node.ReadStringElement();
                    return true;
                default:
                    return false;
            }
        }
    }
}
