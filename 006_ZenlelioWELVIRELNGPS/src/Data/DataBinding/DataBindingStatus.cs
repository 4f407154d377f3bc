using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
#nullable enable
namespace Zenlelio.WELVIREL.NGPS.Data.DataBinding
{
    using Element = Zenlelio.WELVIREL.NGPS.Element.Element;

    /// <summary>
    /// This class represents the status of the data bindings of an element.
    /// </summary>
    public class DataBindingStatus
    {
        #region Constructors
        /// <summary>
        /// The default constructor.
        /// </summary>
        /// <param name="element"> The element.</param>
        /// <param name="status"> The flag that specifies the state.</param>
        /// <param name="additionalInformation"> Additional information. </param>
        private DataBindingStatus(Element element, DataBindingStatusFlag status, MultiDictionary<PathInformation, string> additionalInformation)
        {
            this.Status = status;
            this.Element = element;
            this.AdditionalInformation = additionalInformation;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the status flag specifying whether the data binding is problematic.
        /// </summary>
        public DataBindingStatusFlag Status { get; }

        /// <summary>
        /// Additional info about the data bindings.
        /// </summary>
        public MultiDictionary<PathInformation, string> AdditionalInformation { get; }

        /// <summary>
        /// Gets the element
        /// </summary>
        public Element Element { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates a instance of <see cref="DataBindingStatus"/>.
        /// </summary>
        /// <param name="element">The <see cref="Element"/> to create the <see cref="DataBindingStatus"/> for.</param>
        /// <param name="generateInformationMessages">Normally only a bool value is returned.
        /// <para>If true a message with information about the issue is also returned.</para>
        /// <para>Setting this property to true can have a performance impact.</para></param>
        /// <returns>Returns the generated <see cref="DataBindingStatus"/>.</returns>
        public static DataBindingStatus Create(Element element, bool generateInformationMessages)
        {
            // Messages are only collected when requested; otherwise infos stays null and every
            // later Add is skipped through the null-conditional call.
            MultiDictionary<PathInformation, string> infos = generateInformationMessages ? new MultiDictionary<PathInformation, string>() : null;

            IInspectionPlanService service = element?.InspectionPlanService;
            if (service == null || !service.IsConnected)
            {
                // Without a connected service nothing can be checked, so the result is None rather
                // than Ok, and the element may be null here.
                return new DataBindingStatus(element, DataBindingStatusFlag.None, infos);
            }

            // The overall status starts at Ok and is only ever raised through MaxState, so one
            // error anywhere in a group outweighs any number of warnings or infos.
            DataBindingStatusFlag status = DataBindingStatusFlag.Ok;

            foreach (DataName dataName in GetDataNames(element))
            {
                // Bindings without a path have nothing to look up and do not affect the status.
                if (dataName.Path == null)
                {
                    continue;
                }

                SimpleInspectionPlanEntity oldEntity = dataName.Entity;
                IInspectionPlanEntity inspectionPlanEntity = service.GetEntity(dataName.Path);
                // A found root entity is treated like a missing one here; root bindings are
                // handled by the first branch before currentEntity is read.
                SimpleInspectionPlanEntity currentEntity = inspectionPlanEntity != null && !inspectionPlanEntity.Path.IsRoot
                                                            ? new SimpleInspectionPlanEntity(inspectionPlanEntity)
                                                            : null;

                //Rootpart
                if (dataName.Path.IsRoot)
                {
                    infos?.Add(dataName.Path, ResourceHelper.Get<DataBinding>("AllCharacteristicsOfRootDeepWarningInfo"));
                    status = MaxState(status, DataBindingStatusFlag.Info);
                }
                //Missing Characteristics
                else if (currentEntity == null)
                {
                    infos?.Add(dataName.Path, ResourceHelper.Get<DataBinding>("BrokenDataBindingInfo"));
                    status = MaxState(status, DataBindingStatusFlag.Error);
                }
                // Changed Characteristics
                else if (oldEntity != null)
                {
                    DataBindingStatusFlag lStatus = CheckAttributes(service.Configuration, oldEntity, currentEntity, infos, dataName);
                    status = MaxState(status, lStatus);
                }
            }

            // Deduplication needs the message dictionary, which only exists when messages were
            // requested.
            if (generateInformationMessages)
            {
                RemoveDuplicatesForMeasurementPoints(
                    status,
                    infos);
            }

            return new DataBindingStatus(element, status, infos);
        }

        /// <summary>
        /// This relies on the enum values being ordered by severity, so the numerically larger flag
        /// wins.
        /// </summary>
        private static DataBindingStatusFlag MaxState(DataBindingStatusFlag status1, DataBindingStatusFlag status2)
        {
            return (DataBindingStatusFlag)Math.Max((int)status1,(int)status2);
        }

        private static DataBindingStatusFlag CheckAttributes(
            Configuration configuration,
            IInspectionPlanEntity oldEntity,
            IInspectionPlanEntity currentEntity,
            MultiDictionary<PathInformation, string> infos,
            DataName dataName)
        {
            DataBindingStatusFlag status = DataBindingStatusFlag.Ok;

            // Only the attributes listed in the global warning configuration are compared; all
            // others may change without a warning.
            foreach (DataBindingWarningAttribute attribute in QdbConfiguration.Configuration.DataBindingWarningAttributes)
            {
                //Can occur while open a report from old pages.
                AbstractAttributeDefinition definition = configuration
                                                        .GetDefinition(
                                                         oldEntity.Type == InspectionPlanEntity.MeasurementPoint
                                                          ? Entity.Characteristic
                                                          : Entity.Part,
                                                         attribute.Key);
                if (definition == null)
                {
                    continue;
                }

                AttributeDefinition attributeDefinition = definition as AttributeDefinition;

                // An attribute that had no value when the binding was stored is never reported,
                // even if it has a value now.
                object ownValue = oldEntity[attribute.Key];
                if (ownValue == null)
                {
                    continue;
                }

                object otherValue = currentEntity[attribute.Key];
                //Für Float/Int abweichung check.
                bool attributeChanged;
                // Numeric attributes with a change limit only count as changed when the difference
                // reaches the limit, for example 10.0 against 10.3 with limit 0.5 gives 0.3, which
                // is no change.
                if (attribute.ChangeLimit.HasValue
                    && attributeDefinition != null
                    && (attributeDefinition.Type == AttributeType.Float
                        || attributeDefinition.Type == AttributeType.Integer))
                {
                    try
                    {
                        attributeChanged = Math.Abs(
                                                Convert.ToDouble(ownValue)
                                              - Convert.ToDouble(otherValue))
                                         >= attribute.ChangeLimit.Value;
                    }
                    catch
                    {
                        attributeChanged = !Equals(ownValue, otherValue);
                    }
                }
                else
                {
                    //we normally compare Catalog entries. So be save and not compare the object references.
                    if (ownValue is CatalogEntry catalogEntry && otherValue is CatalogEntry otherCatalogEntry)
                    {
                        attributeChanged = !(catalogEntry.Key
                                             == otherCatalogEntry
                                                    .Key);
                    }
                    else
                    {
                        attributeChanged = !Equals(ownValue, otherValue);
                    }
                }

                if (!attributeChanged)
                {
                    continue;
                }

                // The same message is added only once per path, because a group can bind the same
                // path through several elements.
                if (infos != null)
                {
                    string message = $"{definition.Description}: '{ownValue}' -> '{otherValue}'";
                    if (!infos.ContainsKey(dataName.Path) || !infos[dataName.Path]
                                                                .Contains(
                                                                 message))
                    {
                        infos.Add(
                            dataName.Path,
                            message);
                    }
                }

                // Any changed attribute sets the result to Warning, which is the highest status
                // this method returns.
                status = DataBindingStatusFlag.Warning;
            }

            return status;
        }

        public void Update()
        {
            IInspectionPlanService service = this.Element.InspectionPlanService;
            // Only bindings that produced a warning or error are rewritten; all other statuses
            // leave the stored bindings untouched.
            if (service == null
                || !service.IsConnected
                || (this.Status != DataBindingStatusFlag.Warning && this.Status != DataBindingStatusFlag.Error))
            {
                return;
            }

            IList<Element> elements = this.Element is Group group
                                       ? ElementFinder.FindAll(
                                          group,
                                          true,
                                          true,
                                          false)
                                       : new List<Element> { this.Element };

            foreach (Element el in elements)
            {
                // The checked names are copied first because SetCheckedDataNames replaces the
                // collection being read.
                DataName[] dataNames = el.DataBinding.CheckedDataNames.ToArray();

                if (dataNames.Length == 0)
                {
                    continue;
                }

                List<DataName> names = new List<DataName>(dataNames.Length);
                foreach (DataName dataName in dataNames)
                {
                    IInspectionPlanEntity entity = service.GetEntity(dataName.Path);

                    //To make compatible to PiWeb server
                    if (entity == null && dataName.Entity != null)
                    {
                        // When the path no longer resolves, the stored entity's Uuid is tried as a
                        // fallback lookup.
                        entity = service.GetEntity(dataName.Entity.Uuid);
                    }

                    // Bindings that resolve neither by path nor by Uuid are dropped from the
                    // rewritten list.
                    if (entity == null)
                    {
                        continue;
                    }

                    // For warnings the binding is rebuilt from the current entity, which refreshes
                    // its stored attributes; root entities are dropped.
                    if (this.Status == DataBindingStatusFlag.Warning)
                    {
                        if (!entity.Path.IsRoot)
                        {
                            names.Add(new DataName(entity));
                        }
                    }
                    else if (this.Status == DataBindingStatusFlag.Error)
                    {
                        // For errors a resolved binding keeps its old name, so only unresolvable
                        // bindings disappear.
                        names.Add(dataName);
                    }
                }

                // The list is always written back, even when it is empty.
                el.DataBinding.SetCheckedDataNames(names,
                                                    true);
            }
        }

        /// <summary>
        /// Returns all bound <see cref="DataName"/>'s regardless of whether they are checked.
        /// </summary>
        /// <param name="element">The <see cref="Element"/> to get the <see cref="DataName"/>'s for.</param>
        /// <returns>Returns all bound <see cref="DataName"/>'s regardless of whether they are checked.</returns>
        private static IEnumerable<DataName> GetDataNames(Element element)
        {
            // For a group, the bindings of all elements found by ElementFinder are checked
            // together.
            if (element is Group group)
            {
                return ElementFinder.FindAll(group,
                                              true,
                                              true,
                                              false)
                                     .SelectMany(
                                      e => e.DataBinding.CheckedDataNames);
            }

            return element.DataBinding.CheckedDataNames;
        }

        /// <summary>
        /// Inside a report we have calculations that are bound to a charactertistic and a part of this charactertistic that is also bound to the same calculation.
        /// In piWeb, we have the same issue but if a value for a missing charactertistic in the piWeb database is entered,
        /// the part is directly bound to the calculations (but in a "tree bound form" -> a piWeb charactertistic it represents with its parent path. (it is not bound to a measurement point itself))
        /// I.e. we have two entries in piWeb that calculate the very same thing -> but this is something you do not like to have
        /// Therefore, we remove these duplicated bindings for the parts here where necessary
        /// So we have the measurement part binding still, but the one to the charactertistic is just removed
        /// </summary>
        private static void RemoveDuplicatesForMeasurementPoints(
            DataBindingStatusFlag dataBindingState,
            MultiDictionary<PathInformation, string> infos)
        {
            // Only warning results carry attribute-change messages that can be duplicated.
            if (dataBindingState != DataBindingStatusFlag.Warning)
            {
                return;
            }

            // Each distinct message text is grouped with all the paths that produced it.
            foreach (
            IGrouping<string, PathInformation> lGroup in
            infos.GroupBy(
                     kv => kv.Value,
                     kv => kv.Key)
                 .Where(sv => sv.Any())
                 .ToArray())
            {
                PathInformation[] lInspectionPlanEntityPaths = lGroup.Select(dn => dn.ParentPath)
                                                                     .FilterNull()
                                                                     .Where(
                                                                      pDn =>
                                                                       pDn.Type
                                                                                   == InspectionPlanEntity.MeasurementPoint)
                                                                     .Distinct()
                                                                     .ToArray();

                // Removal only happens when exactly one measurement point is the parent of the
                // paths and that measurement point itself carries the same message.
                if (lInspectionPlanEntityPaths.Length != 1 || !lGroup.Contains(lInspectionPlanEntityPaths[0]))
                {
                    continue;
                }

                // Iterating over a copy allows removal from infos inside the loop.
                foreach (KeyValuePair<PathInformation, string> infoPath in infos.ToArray())
                {
                    if (infoPath.Key != lInspectionPlanEntityPaths[0] && infoPath.Value == lGroup.Key)
                    {
                        infos.Remove(infoPath);
                    }
                }
            }
        }

        #endregion
    }
}
