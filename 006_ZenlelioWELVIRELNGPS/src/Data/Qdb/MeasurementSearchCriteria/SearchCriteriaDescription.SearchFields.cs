/*
 * Holds the field part of a measurement search description: nullable scalars, forty-five string
 * lists, two Guid lists, one ushort list, a date and an AMS sub-description, a specific selection
 * object and a free list of condition descriptions. InitializeSearchFields wires every list's
 * CollectionChanged to RaiseChanged with that list's property name, so editing a list, clearing it
 * or loading into it all report a change. SerializeSearchFields writes only what is set, one
 * container per non-empty list. DeserializeSearchFields handles one element per call, appending
 * values or creating conditions, and returns false for names it does not know. Clear puts most
 * fields back to their initial empty values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Reflection;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public partial class SearchCriteriaDescription : ChangeRaiser, IEnumerable
    {
        #region Fields
        /// <summary>
        /// Untyped list of conditions in insertion order. AddSearchCondition and
        /// DeserializeSearchFields add only ConditionDescription objects to it, and the indexer,
        /// GetConditions, GetConditionCount and SerializeSearchFields all cast entries back to that
        /// type, so anything else placed here would make those casts fail.
        /// </summary>
        private readonly ArrayList _ConditionDescriptions = new ArrayList();

        /// <summary>
        /// Null means no master page is chosen; SerializeSearchFields writes the element only when
        /// a value is set.
        /// </summary>
        private Guid? _MasterPageUuid;
        /// <summary>
        /// MaxPartCount and MinPartCount stay null until assigned. Null is never written, and on
        /// load an empty element is skipped, so an unset count stays unset after a round trip.
        /// </summary>
        private decimal? _MaxPartCount;
        /// <summary>
        /// Each list starts empty and its property exposes it without a setter, so the handlers
        /// attached in InitializeSearchFields stay on the same instance for as long as the field
        /// keeps it.
        /// </summary>
        private ObservableCollection<string> _Code = new ObservableCollection<string>();
        private ObservableCollection<string> _PartId = new ObservableCollection<string>();
        private ObservableCollection<string> _PartName = new ObservableCollection<string>();
        private ObservableCollection<string> _PartSerial = new ObservableCollection<string>();
        private ObservableCollection<string> _PartRevision = new ObservableCollection<string>();
        private ObservableCollection<string> _Characteristic = new ObservableCollection<string>();
        private ObservableCollection<string> _MethodName = new ObservableCollection<string>();
        private ObservableCollection<string> _Machine = new ObservableCollection<string>();
        private ObservableCollection<string> _Order = new ObservableCollection<string>();
        private ObservableCollection<string> _Program = new ObservableCollection<string>();
        private ObservableCollection<string> _Operator = new ObservableCollection<string>();
        private ObservableCollection<string> _Cavity = new ObservableCollection<string>();
        private ObservableCollection<string> _Location = new ObservableCollection<string>();
        private ObservableCollection<string> _Batch = new ObservableCollection<string>();
        private ObservableCollection<string> _Shift = new ObservableCollection<string>();
        private ObservableCollection<string> _Mask = new ObservableCollection<string>();
        private ObservableCollection<string> _Plant = new ObservableCollection<string>();
        private ObservableCollection<string> _Workcenter = new ObservableCollection<string>();
        private ObservableCollection<string> _Sensor = new ObservableCollection<string>();
        private ObservableCollection<string> _StyleMeasurementTask = new ObservableCollection<string>();
        private ObservableCollection<string> _ManufacturingArea = new ObservableCollection<string>();
        private ObservableCollection<string> _Operation = new ObservableCollection<string>();
        private ObservableCollection<string> _OperationRevision = new ObservableCollection<string>();
        private ObservableCollection<string> _Permission = new ObservableCollection<string>();
        private ObservableCollection<string> _ProcessingStatus = new ObservableCollection<string>();
        private ObservableCollection<string> _Tool = new ObservableCollection<string>();
        private ObservableCollection<string> _Order2 = new ObservableCollection<string>();
        private ObservableCollection<string> _Client = new ObservableCollection<string>();
        private ObservableCollection<string> _Department = new ObservableCollection<string>();
        private ObservableCollection<string> _Approver = new ObservableCollection<string>();
        private ObservableCollection<string> _Model = new ObservableCollection<string>();
        private ObservableCollection<string> _PrimaryEntryPrint = new ObservableCollection<string>();
        private ObservableCollection<string> _SecondaryEntryPrint = new ObservableCollection<string>();
        private ObservableCollection<string> _PartColor = new ObservableCollection<string>();
        private ObservableCollection<string> _PartSurface = new ObservableCollection<string>();
        private ObservableCollection<string> _AreaOfGage = new ObservableCollection<string>();
        private ObservableCollection<string> _RawMaterialOrSupplier = new ObservableCollection<string>();
        private ObservableCollection<string> _SecondaryOperation = new ObservableCollection<string>();
        private ObservableCollection<string> _SinceProcessingStep = new ObservableCollection<string>();
        private ObservableCollection<string> _UntilProcessingStep = new ObservableCollection<string>();
        private ObservableCollection<string> _StyleMeasuringSystem = new ObservableCollection<string>();
        private ObservableCollection<string> _StyleFixture = new ObservableCollection<string>();
        private ObservableCollection<string> _StyleGage = new ObservableCollection<string>();
        private ObservableCollection<string> _SequenceOfOperation = new ObservableCollection<string>();
        /// <summary>
        /// The two Guid lists are written with WriteGuidElement and read with ReadGuidElement;
        /// otherwise they follow the same container shape as the string lists.
        /// </summary>
        private ObservableCollection<Guid> _MasterCharacteristicUuids = new ObservableCollection<Guid>();
        private ObservableCollection<Guid> _MasterCharacteristicCalculatedUuids = new ObservableCollection<Guid>();
        /// <summary>
        /// Labels and LabelStates use fixed inner element names, "String" and "UnsignedInt16",
        /// instead of repeating the list name, and on load their cases walk the container's
        /// children themselves.
        /// </summary>
        private ObservableCollection<string> _Labels = new ObservableCollection<string>();
        private ObservableCollection<ushort> _LabelStates = new ObservableCollection<ushort>();
        /// <summary>
        /// Starts as an empty string, which SerializeSearchFields treats like null and omits.
        /// </summary>
        private string _InclusionSearch = string.Empty;
        private decimal? _MinPartCount;
        /// <summary>
        /// All is the initial value and also the value SerializeSearchFields leaves out, so a
        /// stored description without an Evaluation element loads with whatever the field already
        /// holds, which after construction or Clear is All.
        /// </summary>
        private MeasurementSearchEvaluation _Evaluation = MeasurementSearchEvaluation.All;
        /// <summary>
        /// Stays null until AmsSearchCriteria is first read or assigned; the property then supplies
        /// an empty description.
        /// </summary>
        private AmsSearchCriteriaDescription _AmsSearchCriteria;
        /// <summary>
        /// Created together with the object and readonly. Its Changed event is subscribed in
        /// InitializeSearchFields, and SerializeSearchFields asks it to write its own elements.
        /// </summary>
        private readonly SpecificSelectionCriteria _SpecificSelectionCriteria = new SpecificSelectionCriteria();
        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchCriteriaDescription" /> class.
        /// </summary>
        private void InitializeSearchFields()
        {
            // Each handler ignores the event details and reports only the owning property's name,
            // so adds, removals, replacements, moves and resets all produce the same notification.
            // The method attaches handlers without checking for earlier ones; a second call would
            // attach a second handler to every list and double each notification.
            _Code.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Code ) );
            // The name reported is that of the property PartID, not of the field _PartId, so
            // listeners that compare against property names match it.
            _PartId.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( PartID ) );
            _PartName.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( PartName ) );
            _PartSerial.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( PartSerial ) );
            _PartRevision.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( PartRevision ) );
            _Characteristic.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Characteristic ) );
            _MethodName.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( MethodName ) );
            _Machine.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Machine ) );
            _Order.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Order ) );
            _Program.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Program ) );
            _Operator.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Operator ) );
            _Cavity.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Cavity ) );
            _Location.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Location ) );
            _Batch.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Batch ) );
            _Shift.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Shift ) );
            _Mask.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Mask ) );
            _Plant.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Plant ) );
            _Workcenter.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Workcenter ) );
            _Sensor.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Sensor ) );
            _StyleMeasurementTask.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( StyleMeasurementTask ) );
            _ManufacturingArea.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( ManufacturingArea ) );
            _Operation.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Operation ) );
            _OperationRevision.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( OperationRevision ) );
            _Permission.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Permission ) );
            _ProcessingStatus.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( ProcessingStatus ) );
            _Tool.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Tool ) );
            _Order2.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Order2 ) );
            _Client.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Client ) );
            _Department.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Department ) );
            _Approver.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Approver ) );
            _Model.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Model ) );
            _PrimaryEntryPrint.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( PrimaryEntryPrint ) );
            _SecondaryEntryPrint.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( SecondaryEntryPrint ) );
            _PartColor.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( PartColor ) );
            _PartSurface.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( PartSurface ) );
            _AreaOfGage.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( AreaOfGage ) );
            _RawMaterialOrSupplier.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( RawMaterialOrSupplier ) );
            _SecondaryOperation.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( SecondaryOperation ) );
            _SinceProcessingStep.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( SinceProcessingStep ) );
            _UntilProcessingStep.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( UntilProcessingStep ) );
            _StyleMeasuringSystem.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( StyleMeasuringSystem ) );
            _StyleFixture.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( StyleFixture ) );
            _StyleGage.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( StyleGage ) );
            _SequenceOfOperation.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( SequenceOfOperation ) );
            // The Guid lists report like the string lists; clearing either one raises a single
            // notification through the reset event.
            _MasterCharacteristicUuids.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( MasterCharacteristicUuids ) );
            _MasterCharacteristicCalculatedUuids.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( MasterCharacteristicCalculatedUuids ) );
            _Labels.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( Labels ) );
            // LabelStates is the last of the 48 lists; any list added to the fields needs a
            // matching line here, or its changes go unreported.
            _LabelStates.CollectionChanged += ( sender, args ) => RaiseChanged( nameof( LabelStates ) );

            // Changes made inside the specific selection criteria reach this object through
            // SpecificSelectionOnChanged. SpecificSelectionCriteria raises Changed only when its
            // attribute condition is replaced or changes, not when its UUIDs or its limiting flag
            // are set.
            _SpecificSelectionCriteria.Changed += SpecificSelectionOnChanged;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the date search.
        /// </summary>
        public virtual LastPeriodDateSearchCriteriaDescription DateSearch { get; } = new LastPeriodDateSearchCriteriaDescription();

        /// <summary>
        /// Gets the AMS search.
        /// </summary>
        public virtual AmsSearchCriteriaDescription AmsSearchCriteria
        {
            // The null-coalescing assignment creates and stores an empty description on first
            // read, so this getter never returns null and both serialization methods can call it
            // without a null check.
            get => _AmsSearchCriteria ??= new AmsSearchCriteriaDescription();
            set
            {
                // A null value is replaced by a new empty description, which keeps the getter's
                // never-null rule after any assignment.
                _AmsSearchCriteria = value ?? new AmsSearchCriteriaDescription();
                // Raised on every assignment, including when the same instance is assigned again,
                // and called with no explicit property name, unlike the list handlers.
                RaiseChanged();
            }
        }


        public Guid? MasterPageUuid
        {
            get => _MasterPageUuid;
            set
            {
                // There is no equality check before the notification, so assigning the value
                // already held still raises a change.
                _MasterPageUuid = value;
                RaiseChanged();
            }
        }

        /// <summary>
        /// Gets the code.
        /// </summary>
        public virtual ObservableCollection<string> Code => _Code;

        /// <summary>
        /// Gets the part id.
        /// </summary>
        public virtual ObservableCollection<string> PartID => _PartId;

        /// <summary>
        /// Gets the part name.
        /// </summary>
        public virtual ObservableCollection<string> PartName => _PartName;

        /// <summary>
        /// Gets the part serial.
        /// </summary>
        public virtual ObservableCollection<string> PartSerial => _PartSerial;

        /// <summary>
        /// Gets the part revision.
        /// </summary>
        public virtual ObservableCollection<string> PartRevision => _PartRevision;

        /// <summary>
        /// Gets the characteristic.
        /// </summary>
        public virtual ObservableCollection<string> Characteristic => _Characteristic;

        /// <summary>
        /// Gets the method name.
        /// </summary>
        public virtual ObservableCollection<string> MethodName => _MethodName;

        /// <summary>
        /// Gets the machine.
        /// </summary>
        public virtual ObservableCollection<string> Machine => _Machine;

        /// <summary>
        /// Gets the order.
        /// </summary>
        public virtual ObservableCollection<string> Order => _Order;

        /// <summary>
        /// Gets the program.
        /// </summary>
        public virtual ObservableCollection<string> Program => _Program;

        /// <summary>
        /// Gets the operator.
        /// </summary>
        public virtual ObservableCollection<string> Operator => _Operator;

        /// <summary>
        /// Gets the cavity.
        /// </summary>
        public virtual ObservableCollection<string> Cavity => _Cavity;

        /// <summary>
        /// Gets the location.
        /// </summary>
        public virtual ObservableCollection<string> Location => _Location;

        /// <summary>
        /// Gets the batch.
        /// </summary>
        public virtual ObservableCollection<string> Batch => _Batch;

        /// <summary>
        /// Gets the shift.
        /// </summary>
        public virtual ObservableCollection<string> Shift => _Shift;

        /// <summary>
        /// Gets the mask.
        /// </summary>
        public virtual ObservableCollection<string> Mask => _Mask;

        /// <summary>
        /// Gets the plant.
        /// </summary>
        public virtual ObservableCollection<string> Plant => _Plant;

        /// <summary>
        /// Gets the workcenter.
        /// </summary>
        public virtual ObservableCollection<string> Workcenter => _Workcenter;

        /// <summary>
        /// Gets the sensor.
        /// </summary>
        public virtual ObservableCollection<string> Sensor => _Sensor;

        /// <summary>
        /// Gets the style measurement task.
        /// </summary>
        public virtual ObservableCollection<string> StyleMeasurementTask => _StyleMeasurementTask;

        /// <summary>
        /// Gets the manufacturing area.
        /// </summary>
        public virtual ObservableCollection<string> ManufacturingArea => _ManufacturingArea;

        /// <summary>
        /// Gets the operation.
        /// </summary>
        public virtual ObservableCollection<string> Operation => _Operation;

        /// <summary>
        /// Gets the operation revision.
        /// </summary>
        public virtual ObservableCollection<string> OperationRevision => _OperationRevision;

        /// <summary>
        /// Gets the permission.
        /// </summary>
        public virtual ObservableCollection<string> Permission => _Permission;

        /// <summary>
        /// Gets the processing status.
        /// </summary>
        public virtual ObservableCollection<string> ProcessingStatus => _ProcessingStatus;

        /// <summary>
        /// Gets the tool.
        /// </summary>
        public virtual ObservableCollection<string> Tool => _Tool;

        /// <summary>
        /// Gets the order2.
        /// </summary>
        public virtual ObservableCollection<string> Order2 => _Order2;

        /// <summary>
        /// Gets the client.
        /// </summary>
        public virtual ObservableCollection<string> Client => _Client;

        /// <summary>
        /// Gets the department.
        /// </summary>
        public virtual ObservableCollection<string> Department => _Department;

        /// <summary>
        /// Gets the approver.
        /// </summary>
        public virtual ObservableCollection<string> Approver => _Approver;

        /// <summary>
        /// Gets the model.
        /// </summary>
        public virtual ObservableCollection<string> Model => _Model;

        /// <summary>
        /// Gets the primary entry print.
        /// </summary>
        public virtual ObservableCollection<string> PrimaryEntryPrint => _PrimaryEntryPrint;

        /// <summary>
        /// Gets the secondary entry print.
        /// </summary>
        public virtual ObservableCollection<string> SecondaryEntryPrint => _SecondaryEntryPrint;

        /// <summary>
        /// Gets the part color.
        /// </summary>
        public virtual ObservableCollection<string> PartColor => _PartColor;

        /// <summary>
        /// Gets the part surface.
        /// </summary>
        public virtual ObservableCollection<string> PartSurface => _PartSurface;

        /// <summary>
        /// Gets the area of gage.
        /// </summary>
        public virtual ObservableCollection<string> AreaOfGage => _AreaOfGage;

        /// <summary>
        /// Gets the raw material or supplier.
        /// </summary>
        public virtual ObservableCollection<string> RawMaterialOrSupplier => _RawMaterialOrSupplier;

        /// <summary>
        /// Gets the since processing step.
        /// </summary>
        public virtual ObservableCollection<string> SinceProcessingStep => _SinceProcessingStep;

        /// <summary>
        /// Gets the until processing step.
        /// </summary>
        public virtual ObservableCollection<string> UntilProcessingStep => _UntilProcessingStep;

        /// <summary>
        /// Gets the secondary operation.
        /// </summary>
        public virtual ObservableCollection<string> SecondaryOperation => _SecondaryOperation;

        /// <summary>
        /// Gets the style measuring system.
        /// </summary>
        public virtual ObservableCollection<string> StyleMeasuringSystem => _StyleMeasuringSystem;

        /// <summary>
        /// Gets the style gage.
        /// </summary>
        public virtual ObservableCollection<string> StyleGage => _StyleGage;

        /// <summary>
        /// Gets the sequence of operation.
        /// </summary>
        public virtual ObservableCollection<string> SequenceOfOperation => _SequenceOfOperation;

        /// <summary>
        /// Gets the style fixture.
        /// </summary>
        public virtual ObservableCollection<string> StyleFixture => _StyleFixture;

        /// <summary>
        /// Gets the master characteristic uuids.
        /// </summary>
        public virtual ObservableCollection<Guid> MasterCharacteristicUuids => _MasterCharacteristicUuids;

        /// <summary>
        /// Gets the master characteristic calculated uuids.
        /// </summary>
        public virtual ObservableCollection<Guid> MasterCharacteristicCalculatedUuids => _MasterCharacteristicCalculatedUuids;

        /// <summary>
        /// Labels and LabelStates are not virtual, unlike the other list properties, so a derived
        /// class cannot substitute them.
        /// </summary>
        public ObservableCollection<string> Labels => _Labels;

        public ObservableCollection<ushort> LabelStates => _LabelStates;


        /// <summary>
        /// Gets or sets the type of the masterpage search.
        /// </summary>
        /// <value>The type of the masterpage search.</value>
        public SearchMasterPageType MasterpageSearchType { get; set; }

        /// <summary>
        /// Gets or sets the inclusion search.
        /// </summary>
        /// <value>The inclusion search.</value>
        public string InclusionSearch
        {
            get => _InclusionSearch;
            set
            {
                // Null is stored as given; SerializeSearchFields omits both null and empty text,
                // so neither survives a round trip as a separate value.
                _InclusionSearch = value;
                RaiseChanged( nameof( InclusionSearch ) );
            }
        }

        /// <summary>
        /// Gets the specific selection criteria.
        /// </summary>

        /// <summary>
        /// Gets or sets the min part count.
        /// </summary>
        /// <value>The min part count.</value>
        public decimal? MinPartCount
        {
            get => _MinPartCount;
            set
            {
                // Nothing here keeps MinPartCount at or below MaxPartCount; both counts are stored
                // exactly as given, and negative or fractional values are accepted by the decimal
                // type.
                _MinPartCount = value;
                RaiseChanged( nameof( MinPartCount ) );
            }
        }

        /// <summary>
        /// Gets or sets the max part count.
        /// </summary>
        /// <value>The max part count.</value>
        public decimal? MaxPartCount
        {
            get => _MaxPartCount;
            set
            {
                // As with MinPartCount, the change is raised even when the value does not change.
                _MaxPartCount = value;
                RaiseChanged( nameof( MaxPartCount ) );
            }
        }

        /// <summary>
        /// Gets or sets the evaluation.
        /// </summary>
        /// <value>The evaluation.</value>
        public MeasurementSearchEvaluation Evaluation
        {
            get => _Evaluation;
            set
            {
                // The change is raised with the property name even when the same value is set
                // again.
                _Evaluation = value;
                RaiseChanged( nameof( Evaluation ) );
            }
        }




        /// <summary>
        /// Gets the conditions.
        /// </summary>
        /// <value>The conditions.</value>
        public ICollection ConditionDescriptions => _ConditionDescriptions;
        #endregion

        #region Methods

        /// <summary>
        /// Resets MasterPageUuid, both part counts, all 48 lists, the attribute condition of the
        /// specific selection, InclusionSearch, DateSearch and Evaluation. MasterpageSearchType,
        /// AmsSearchCriteria and the entries of ConditionDescriptions are not touched by this
        /// method.
        /// </summary>
        public void Clear()
        {
            // Each setter and each list Clear below raises its own notification, so listeners
            // receive one change per reset field and list rather than one summary event;
            // ObservableCollection raises its reset event even for a list that is already empty.
            MasterPageUuid = null;
            Code.Clear();

            MinPartCount = null;
            MaxPartCount = null;

            // Clearing a list keeps the same collection instance, so the handlers attached in
            // InitializeSearchFields stay in place after Clear.
            PartID.Clear();
            PartName.Clear();
            PartSerial.Clear();
            PartRevision.Clear();

            Characteristic.Clear();
            MethodName.Clear();
            Machine.Clear();
            Order.Clear();
            Program.Clear();
            Operator.Clear();
            Cavity.Clear();
            Location.Clear();
            Batch.Clear();
            Shift.Clear();
            Mask.Clear();
            Workcenter.Clear();
            Sensor.Clear();
            StyleMeasurementTask.Clear();
            ManufacturingArea.Clear();
            Plant.Clear();
            Operation.Clear();
            OperationRevision.Clear();
            Permission.Clear();
            ProcessingStatus.Clear();
            Tool.Clear();
            Order2.Clear();
            Client.Clear();
            Department.Clear();
            Approver.Clear();
            Model.Clear();
            PrimaryEntryPrint.Clear();
            SecondaryEntryPrint.Clear();
            PartColor.Clear();
            PartSurface.Clear();
            AreaOfGage.Clear();
            RawMaterialOrSupplier.Clear();
            SinceProcessingStep.Clear();
            UntilProcessingStep.Clear();
            SecondaryOperation.Clear();
            StyleMeasuringSystem.Clear();
            StyleFixture.Clear();
            StyleGage.Clear();
            SequenceOfOperation.Clear();
            MasterCharacteristicUuids.Clear();
            MasterCharacteristicCalculatedUuids.Clear();
            Labels.Clear();
            LabelStates.Clear();
            // Of the specific selection, only the attribute condition is reset here.
            SpecificSelection.SpecificAttributeConditionSearch = null;

            // Reset to an empty string rather than null, matching the field's initial value.
            InclusionSearch = string.Empty;

            // DateSearch keeps its instance and is told to clear itself, since the property has no
            // setter.
            DateSearch.Clear();

            // All is both the initial value and the one SerializeSearchFields omits, so a cleared
            // description writes no Evaluation element.
            Evaluation = MeasurementSearchEvaluation.All;
        }


        /// <summary>
        /// Adds an additional search condition like "Retest". Alternatively you can
        /// change the condition too, till the search gets executed.
        /// </summary>
        public void AddSearchCondition( Type conditionType )
        {
            // Creation goes through TryCreateSearchCondition, so an unusable type is ignored
            // without an exception.
            var newCondition = TryCreateSearchCondition( conditionType );
            if( newCondition == null )
            {
                // When creation fails, nothing is added and no change is raised.
                return;
            }

            // Conditions are appended in call order; the same type can be added any number of
            // times, and GetConditionCount then counts each copy.
            _ConditionDescriptions.Add( newCondition );
            RaiseChanged( GetType().GetMemberName( nameof( ConditionDescriptions ), false ) );
        }

        /// <summary>
        /// A new condition of the given type; null where the type is no condition or cannot be created.
        /// </summary>
        private static ConditionDescription TryCreateSearchCondition( Type conditionType )
        {
            // Rejects null, abstract classes and interfaces (both report IsAbstract), and any type
            // not assignable to ConditionDescription before reflection is tried. Example:
            // typeof(string) returns null here, while BoolConditionDescription goes on to
            // construction.
            if( conditionType is null || conditionType.IsAbstract || !typeof( ConditionDescription ).IsAssignableFrom( conditionType ) )
            {
                return null;
            }

            try
            {
                // Activator.CreateInstance needs a public parameterless constructor and throws
                // MissingMethodException without one, which is caught below. An exception thrown
                // inside the constructor arrives wrapped in TargetInvocationException, is not
                // caught, and reaches the caller of AddSearchCondition.
                return (ConditionDescription)Activator.CreateInstance( conditionType );
            }
            catch( MissingMethodException )
            {
                return null;
            }
        }


        /// <summary>
        /// Returns a count of conditions of the specified type that this instance holds.
        /// </summary>
        public int GetConditionCount( Type conditionType )
        {
            // Matching compares exact runtime types, so an instance of a subclass of conditionType
            // is not counted. The ?. operator turns a null entry into a null type, so with a null
            // conditionType it is the null entries that match. An empty result gives 0.
            ConditionDescription[] foundConditions = this.Cast<ConditionDescription>().Where( condition => condition?.GetType() == conditionType ).ToArray();
            return ( foundConditions.Length > 0 ) ? foundConditions.Count() : 0;
        }


        /// <summary>
        /// Returns an array of conditions of the specified type that this instance holds.
        /// </summary>
        public ConditionDescription[] GetConditions( Type conditionType )
        {
            // Uses the same exact-type match as GetConditionCount and returns a new array on each
            // call, in list order; changing the array leaves the stored list alone, but the
            // condition objects in it are the stored ones.
            return this.Cast<ConditionDescription>().Where( condition => condition?.GetType() == conditionType ).ToArray();
        }


        #endregion

        #region zugriff auf condition descriptions

        /// <summary>
        /// Gets the <see cref="ConditionDescription" /> element found at the specified index.
        /// </summary>
        [SuppressMessage( "Microsoft.Design", "CA1043:UseIntegralOrStringArgumentForIndexers", Justification = "Indexers are used in such cases" )]
        public ConditionDescription this[int i] => (ConditionDescription)_ConditionDescriptions[i];


        #endregion

        #region IEnumerable

        /// <summary>
        /// Returns an enumerator that can iterate through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.IEnumerator" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator GetEnumerator()
        {
            // Enumerates the live ArrayList, so adding a condition while enumerating, for example
            // calling AddSearchCondition inside a foreach over this object, makes the enumerator
            // throw InvalidOperationException on its next step.
            return _ConditionDescriptions.GetEnumerator();
        }
        #endregion

        #region ISerializable

        /// <summary>
        /// Serializes the data so that it can be loaded at a later time.
        /// </summary>
        /// <param name="node" />
        public virtual void SerializeSearchFields( IWritableNode node )
        {
            // Elements are written in a fixed order: master page, the lists, Labels and
            // LabelStates, the date and AMS sub-descriptions, part counts, inclusion search,
            // evaluation, master page search type, specific selection and finally the conditions.
            // DeserializeSearchFields selects by element name, so it does not depend on this
            // order.
            if( MasterPageUuid is not null )
            {
                node.WriteGuidElement( nameof( MasterPageUuid ), MasterPageUuid.Value );
            }

            // An empty list writes nothing, not even an empty container. Example: Code holding "A"
            // and "B" produces a Code container with two child elements, each also named Code, one
            // per value in list order.
            if( !Code.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Code ) );
                foreach( var code in Code )
                {
                    node.WriteStringElement( nameof( Code ), code );
                }

                node.PopNode();
            }

            // Element names come from nameof, so renaming a property silently changes the stored
            // element name, and data written under the old name would no longer match its case in
            // DeserializeSearchFields.
            if( !PartID.IsNullOrEmpty() )
            {
                node.PushNode( nameof( PartID ) );
                foreach( var partId in PartID )
                {
                    node.WriteStringElement( nameof( PartID ), partId );
                }

                node.PopNode();
            }

            if( !PartName.IsNullOrEmpty() )
            {
                node.PushNode( nameof( PartName ) );
                foreach( var partName in PartName )
                {
                    node.WriteStringElement( nameof( PartName ), partName );
                }

                node.PopNode();
            }

            if( !PartSerial.IsNullOrEmpty() )
            {
                node.PushNode( nameof( PartSerial ) );
                foreach( var partSerial in PartSerial )
                {
                    node.WriteStringElement( nameof( PartSerial ), partSerial );
                }

                node.PopNode();
            }
            if( !PartRevision.IsNullOrEmpty() )
            {
                node.PushNode( nameof( PartRevision ) );
                foreach( var partRevision in PartRevision )
                {
                    node.WriteStringElement( nameof( PartRevision ), partRevision );
                }

                node.PopNode();
            }

            if( !Characteristic.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Characteristic ) );
                foreach( var characteristic in Characteristic )
                {
                    node.WriteStringElement( nameof( Characteristic ), characteristic );
                }

                node.PopNode();
            }

            if( !MethodName.IsNullOrEmpty() )
            {
                node.PushNode( nameof( MethodName ) );
                foreach( var methodName in MethodName )
                {
                    node.WriteStringElement( nameof( MethodName ), methodName );
                }

                node.PopNode();
            }

            if( !Machine.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Machine ) );
                foreach( var machine in Machine )
                {
                    node.WriteStringElement( nameof( Machine ), machine );
                }

                node.PopNode();
            }

            if( !Order.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Order ) );
                foreach( var order in Order )
                {
                    node.WriteStringElement( nameof( Order ), order );
                }

                node.PopNode();
            }

            if( !Program.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Program ) );
                foreach( var program in Program )
                {
                    node.WriteStringElement( nameof( Program ), program );
                }

                node.PopNode();
            }

            // The loop variable is called operatorValue because operator is a C# keyword; the
            // element name is still Operator.
            if( !Operator.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Operator ) );
                foreach( var operatorValue in Operator )
                {
                    node.WriteStringElement( nameof( Operator ), operatorValue );
                }

                node.PopNode();
            }

            if( !Cavity.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Cavity ) );
                foreach( var cavity in Cavity )
                {
                    node.WriteStringElement( nameof( Cavity ), cavity );
                }

                node.PopNode();
            }

            if( !Location.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Location ) );
                foreach( var location in Location )
                {
                    node.WriteStringElement( nameof( Location ), location );
                }

                node.PopNode();
            }

            if( !Batch.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Batch ) );
                foreach( var batch in Batch )
                {
                    node.WriteStringElement( nameof( Batch ), batch );
                }

                node.PopNode();
            }

            if( !Shift.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Shift ) );
                foreach( var shift in Shift )
                {
                    node.WriteStringElement( nameof( Shift ), shift );
                }

                node.PopNode();
            }

            if( !Mask.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Mask ) );
                foreach( var mask in Mask )
                {
                    node.WriteStringElement( nameof( Mask ), mask );
                }

                node.PopNode();
            }
            if( !Plant.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Plant ) );
                foreach( var plant in Plant )
                {
                    node.WriteStringElement( nameof( Plant ), plant );
                }

                node.PopNode();
            }

            if( !Workcenter.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Workcenter ) );
                foreach( var workcenter in Workcenter )
                {
                    node.WriteStringElement( nameof( Workcenter ), workcenter );
                }

                node.PopNode();
            }

            if( !Sensor.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Sensor ) );
                foreach( var sensor in Sensor )
                {
                    node.WriteStringElement( nameof( Sensor ), sensor );
                }

                node.PopNode();
            }

            if( !StyleMeasurementTask.IsNullOrEmpty() )
            {
                node.PushNode( nameof( StyleMeasurementTask ) );
                foreach( var styleMeasurementTask in StyleMeasurementTask )
                {
                    node.WriteStringElement( nameof( StyleMeasurementTask ), styleMeasurementTask );
                }

                node.PopNode();
            }

            if( !ManufacturingArea.IsNullOrEmpty() )
            {
                node.PushNode( nameof( ManufacturingArea ) );
                foreach( var manufacturingArea in ManufacturingArea )
                {
                    node.WriteStringElement( nameof( ManufacturingArea ), manufacturingArea );
                }

                node.PopNode();
            }

            if( !Operation.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Operation ) );
                foreach( var operation in Operation )
                {
                    node.WriteStringElement( nameof( Operation ), operation );
                }

                node.PopNode();
            }

            if( !OperationRevision.IsNullOrEmpty() )
            {
                node.PushNode( nameof( OperationRevision ) );
                foreach( var operationRevision in OperationRevision )
                {
                    node.WriteStringElement( nameof( OperationRevision ), operationRevision );
                }

                node.PopNode();
            }

            if( !Permission.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Permission ) );
                foreach( var permission in Permission )
                {
                    node.WriteStringElement( nameof( Permission ), permission );
                }

                node.PopNode();
            }

            if( !ProcessingStatus.IsNullOrEmpty() )
            {
                node.PushNode( nameof( ProcessingStatus ) );
                foreach( var processingStatus in ProcessingStatus )
                {
                    node.WriteStringElement( nameof( ProcessingStatus ), processingStatus );
                }

                node.PopNode();
            }

            if( !Tool.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Tool ) );
                foreach( var tool in Tool )
                {
                    node.WriteStringElement( nameof( Tool ), tool );
                }

                node.PopNode();
            }

            // Order2 has its own element name and container, separate from Order, and the two
            // lists are read back independently.
            if( !Order2.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Order2 ) );
                foreach( var order2 in Order2 )
                {
                    node.WriteStringElement( nameof( Order2 ), order2 );
                }

                node.PopNode();
            }

            if( !Client.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Client ) );
                foreach( var client in Client )
                {
                    node.WriteStringElement( nameof( Client ), client );
                }

                node.PopNode();
            }

            if( !Department.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Department ) );
                foreach( var department in Department )
                {
                    node.WriteStringElement( nameof( Department ), department );
                }

                node.PopNode();
            }

            if( !Approver.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Approver ) );
                foreach( var approver in Approver )
                {
                    node.WriteStringElement( nameof( Approver ), approver );
                }

                node.PopNode();
            }

            if( !Model.IsNullOrEmpty() )
            {
                node.PushNode( nameof( Model ) );
                foreach( var model in Model )
                {
                    node.WriteStringElement( nameof( Model ), model );
                }

                node.PopNode();
            }

            if( !PrimaryEntryPrint.IsNullOrEmpty() )
            {
                node.PushNode( nameof( PrimaryEntryPrint ) );
                foreach( var primaryEntryPrint in PrimaryEntryPrint )
                {
                    node.WriteStringElement( nameof( PrimaryEntryPrint ), primaryEntryPrint );
                }

                node.PopNode();
            }

            if( !SecondaryEntryPrint.IsNullOrEmpty() )
            {
                node.PushNode( nameof( SecondaryEntryPrint ) );
                foreach( var secondaryEntryPrint in SecondaryEntryPrint )
                {
                    node.WriteStringElement( nameof( SecondaryEntryPrint ), secondaryEntryPrint );
                }

                node.PopNode();
            }

            if( !PartColor.IsNullOrEmpty() )
            {
                node.PushNode( nameof( PartColor ) );
                foreach( var partColor in PartColor )
                {
                    node.WriteStringElement( nameof( PartColor ), partColor );
                }

                node.PopNode();
            }

            if( !PartSurface.IsNullOrEmpty() )
            {
                node.PushNode( nameof( PartSurface ) );
                foreach( var partSurface in PartSurface )
                {
                    node.WriteStringElement( nameof( PartSurface ), partSurface );
                }

                node.PopNode();
            }

            if( !AreaOfGage.IsNullOrEmpty() )
            {
                node.PushNode( nameof( AreaOfGage ) );
                foreach( var areaOfGage in AreaOfGage )
                {
                    node.WriteStringElement( nameof( AreaOfGage ), areaOfGage );
                }

                node.PopNode();
            }
            if( !RawMaterialOrSupplier.IsNullOrEmpty() )
            {
                node.PushNode( nameof( RawMaterialOrSupplier ) );
                foreach( var rawMaterialOrSupplier in RawMaterialOrSupplier )
                {
                    node.WriteStringElement( nameof( RawMaterialOrSupplier ), rawMaterialOrSupplier );
                }

                node.PopNode();
            }

            if( !SinceProcessingStep.IsNullOrEmpty() )
            {
                node.PushNode( nameof( SinceProcessingStep ) );
                foreach( var sinceProcessingStep in SinceProcessingStep )
                {
                    node.WriteStringElement( nameof( SinceProcessingStep ), sinceProcessingStep );
                }

                node.PopNode();
            }

            if( !UntilProcessingStep.IsNullOrEmpty() )
            {
                node.PushNode( nameof( UntilProcessingStep ) );
                foreach( var untilProcessingStep in UntilProcessingStep )
                {
                    node.WriteStringElement( nameof( UntilProcessingStep ), untilProcessingStep );
                }

                node.PopNode();
            }

            if( !SecondaryOperation.IsNullOrEmpty() )
            {
                node.PushNode( nameof( SecondaryOperation ) );
                foreach( var secondaryOperation in SecondaryOperation )
                {
                    node.WriteStringElement( nameof( SecondaryOperation ), secondaryOperation );
                }

                node.PopNode();
            }

            if( !StyleMeasuringSystem.IsNullOrEmpty() )
            {
                node.PushNode( nameof( StyleMeasuringSystem ) );
                foreach( var styleMeasuringSystem in StyleMeasuringSystem )
                {
                    node.WriteStringElement( nameof( StyleMeasuringSystem ), styleMeasuringSystem );
                }

                node.PopNode();
            }

            // StyleGage is written before SequenceOfOperation and StyleFixture, an order that
            // differs from the property declarations; loading does not depend on it.
            if( !StyleGage.IsNullOrEmpty() )
            {
                node.PushNode( nameof( StyleGage ) );
                foreach( var styleGage in StyleGage )
                {
                    node.WriteStringElement( nameof( StyleGage ), styleGage );
                }

                node.PopNode();
            }

            if( !SequenceOfOperation.IsNullOrEmpty() )
            {
                node.PushNode( nameof( SequenceOfOperation ) );
                foreach( var sequenceOfOperation in SequenceOfOperation )
                {
                    node.WriteStringElement( nameof( SequenceOfOperation ), sequenceOfOperation );
                }

                node.PopNode();
            }

            if( !StyleFixture.IsNullOrEmpty() )
            {
                node.PushNode( nameof( StyleFixture ) );
                foreach( var styleFixture in StyleFixture )
                {
                    node.WriteStringElement( nameof( StyleFixture ), styleFixture );
                }

                node.PopNode();
            }

            // Each Guid child repeats the container's name, the same shape as the string lists,
            // but is written with WriteGuidElement.
            if( !MasterCharacteristicUuids.IsNullOrEmpty() )
            {
                node.PushNode( nameof( MasterCharacteristicUuids ) );
                foreach( var masterCharacteristicUuid in MasterCharacteristicUuids )
                {
                    node.WriteGuidElement( nameof( MasterCharacteristicUuids ), masterCharacteristicUuid );
                }

                node.PopNode();
            }

            if( !MasterCharacteristicCalculatedUuids.IsNullOrEmpty() )
            {
                node.PushNode( nameof( MasterCharacteristicCalculatedUuids ) );
                foreach( var masterCharacteristicCalculatedUuid in MasterCharacteristicCalculatedUuids )
                {
                    node.WriteGuidElement( nameof( MasterCharacteristicCalculatedUuids ), masterCharacteristicCalculatedUuid );
                }

                node.PopNode();
            }

            // Labels uses Any instead of IsNullOrEmpty; the list is created with the object, so an
            // empty list is skipped the same way. Each value becomes a child named "String", which
            // the Labels case in DeserializeSearchFields looks for.
            if( Labels.Any() )
            {
                node.PushNode( nameof( Labels ) );
                foreach( var label in Labels )
                {
                    node.WriteStringElement( "String", label );
                }

                node.PopNode();
            }

            if( LabelStates.Any() )
            {
                node.PushNode( nameof( LabelStates ) );
                foreach( var number in LabelStates )
                {
                    // XmlConvert.ToString writes each number in invariant form; for example,
                    // LabelStates holding 3 and 7 becomes two UnsignedInt16 children with the text
                    // "3" and "7".
                    node.WriteValueElement( "UnsignedInt16", XmlConvert.ToString( number ) );
                }

                node.PopNode();
            }

            // Both sub-descriptions are asked to serialize themselves whatever they hold; reading
            // AmsSearchCriteria here creates an empty description first if the field was still
            // null.
            DateSearch.Serialize( node );
            AmsSearchCriteria.Serialize( node );

            // Part counts are written only when set, and DeserializeSearchFields reads them only
            // from non-empty elements.
            if( MinPartCount.HasValue )
            {
                node.WriteDecimalElement( nameof( MinPartCount ), MinPartCount.Value );
            }

            if( MaxPartCount.HasValue )
            {
                node.WriteDecimalElement( nameof( MaxPartCount ), MaxPartCount.Value );
            }

            // Null and empty text are both left out.
            if( !string.IsNullOrEmpty( InclusionSearch ) )
            {
                node.WriteStringElement( nameof( InclusionSearch ), InclusionSearch );
            }

            // Evaluation is omitted at its default All.
            if( Evaluation != MeasurementSearchEvaluation.All )
            {
                node.WriteEnumerationElement( nameof( Evaluation ), Evaluation );
            }

            // MasterpageSearchType is written unconditionally, even at its default value.
            node.WriteEnumerationElement( nameof( MasterpageSearchType ), MasterpageSearchType );

            // SpecificSelectionCriteria.Serialize writes its elements straight into the current
            // node, without a wrapping element of its own.
            _SpecificSelectionCriteria.Serialize( node );

            foreach( var conditionDescription in _ConditionDescriptions )
            {
                // The cast runs before the null check; a null entry casts to null and is skipped,
                // and every non-null condition serializes itself into the current node in list
                // order.
                var condition = (ConditionDescription)conditionDescription;
                if( condition is null )
                {
                    continue;
                }

                condition.Serialize( node );
            }
        }

        /// <summary>
        /// De-serializes the structure.
        /// </summary>
        /// <param name="node">The current element.</param>
        /// <returns>
        /// <c>True</c> if this element was identified.
        /// </returns>
        public virtual bool DeserializeSearchFields( IReadableNode node )
        {
            // Each list case adds the one value read from this element, so values accumulate on
            // top of what the list already holds; loading into a description that was not cleared
            // first merges old and new entries, duplicates included.
            switch( node.Name )
            {
                case nameof( Code ):
                    // Add raises CollectionChanged, so every value read here triggers its own
                    // change notification for Code.
                    Code.Add( node.ReadStringElement() );
                    break;

                case nameof( MasterPageUuid ):
                    // Assigning through the property raises a change for MasterPageUuid as soon as
                    // it is loaded.
                    MasterPageUuid = node.ReadGuidElement();
                    break;

                case nameof( PartID ):
                    PartID.Add( node.ReadStringElement() );
                    break;

                case nameof( PartName ):
                    PartName.Add( node.ReadStringElement() );
                    break;

                case nameof( PartSerial ):
                    PartSerial.Add( node.ReadStringElement() );
                    break;

                case nameof( PartRevision ):
                    PartRevision.Add( node.ReadStringElement() );
                    break;

                case nameof( Characteristic ):
                    Characteristic.Add( node.ReadStringElement() );
                    break;

                case nameof( MethodName ):
                    MethodName.Add( node.ReadStringElement() );
                    break;

                case nameof( Machine ):
                    Machine.Add( node.ReadStringElement() );
                    break;

                case nameof( Order ):
                    Order.Add( node.ReadStringElement() );
                    break;

                case nameof( Program ):
                    Program.Add( node.ReadStringElement() );
                    break;

                case nameof( Operator ):
                    Operator.Add( node.ReadStringElement() );
                    break;

                case nameof( Cavity ):
                    Cavity.Add( node.ReadStringElement() );
                    break;

                case nameof( Location ):
                    Location.Add( node.ReadStringElement() );
                    break;

                case nameof( Batch ):
                    Batch.Add( node.ReadStringElement() );
                    break;

                case nameof( Shift ):
                    Shift.Add( node.ReadStringElement() );
                    break;

                case nameof( Mask ):
                    Mask.Add( node.ReadStringElement() );
                    break;

                case nameof( Plant ):
                    Plant.Add( node.ReadStringElement() );
                    break;

                case nameof( Workcenter ):
                    Workcenter.Add( node.ReadStringElement() );
                    break;

                case nameof( Sensor ):
                    Sensor.Add( node.ReadStringElement() );
                    break;

                case nameof( StyleMeasurementTask ):
                    StyleMeasurementTask.Add( node.ReadStringElement() );
                    break;

                case nameof( ManufacturingArea ):
                    ManufacturingArea.Add( node.ReadStringElement() );
                    break;

                case nameof( Operation ):
                    Operation.Add( node.ReadStringElement() );
                    break;

                case nameof( OperationRevision ):
                    OperationRevision.Add( node.ReadStringElement() );
                    break;

                case nameof( Permission ):
                    Permission.Add( node.ReadStringElement() );
                    break;

                case nameof( ProcessingStatus ):
                    ProcessingStatus.Add( node.ReadStringElement() );
                    break;

                case nameof( Tool ):
                    Tool.Add( node.ReadStringElement() );
                    break;

                case nameof( Order2 ):
                    Order2.Add( node.ReadStringElement() );
                    break;

                case nameof( Client ):
                    Client.Add( node.ReadStringElement() );
                    break;

                case nameof( Department ):
                    Department.Add( node.ReadStringElement() );
                    break;

                case nameof( Approver ):
                    Approver.Add( node.ReadStringElement() );
                    break;

                case nameof( Model ):
                    Model.Add( node.ReadStringElement() );
                    break;

                case nameof( PrimaryEntryPrint ):
                    PrimaryEntryPrint.Add( node.ReadStringElement() );
                    break;

                case nameof( SecondaryEntryPrint ):
                    SecondaryEntryPrint.Add( node.ReadStringElement() );
                    break;

                case nameof( PartColor ):
                    PartColor.Add( node.ReadStringElement() );
                    break;

                case nameof( PartSurface ):
                    PartSurface.Add( node.ReadStringElement() );
                    break;

                case nameof( AreaOfGage ):
                    AreaOfGage.Add( node.ReadStringElement() );
                    break;

                case nameof( RawMaterialOrSupplier ):
                    RawMaterialOrSupplier.Add( node.ReadStringElement() );
                    break;

                case nameof( SinceProcessingStep ):
                    SinceProcessingStep.Add( node.ReadStringElement() );
                    break;

                case nameof( UntilProcessingStep ):
                    UntilProcessingStep.Add( node.ReadStringElement() );
                    break;

                case nameof( SecondaryOperation ):
                    SecondaryOperation.Add( node.ReadStringElement() );
                    break;

                // DateSearch and AmsSearchCriteria keep their instances and read into them;
                // AmsSearchCriteria is created empty first if it was still null.
                case nameof( DateSearch ):
                    DateSearch.Deserialize( node );
                    break;

                case nameof( AmsSearchCriteria ):
                    AmsSearchCriteria.Deserialize( node );
                    break;

                case nameof( StyleMeasuringSystem ):
                    StyleMeasuringSystem.Add( node.ReadStringElement() );
                    break;

                case nameof( StyleFixture ):
                    StyleFixture.Add( node.ReadStringElement() );
                    break;

                case nameof( StyleGage ):
                    StyleGage.Add( node.ReadStringElement() );
                    break;

                case nameof( SequenceOfOperation ):
                    SequenceOfOperation.Add( node.ReadStringElement() );
                    break;

                case nameof( MasterCharacteristicUuids ):
                    MasterCharacteristicUuids.Add( node.ReadGuidElement() );
                    break;

                case nameof( MasterCharacteristicCalculatedUuids ):
                    MasterCharacteristicCalculatedUuids.Add( node.ReadGuidElement() );
                    break;

                case nameof( Labels ):
                    // Labels reads the container's children here rather than one value per call;
                    // only children named "String" are taken, and children with any other name are
                    // passed over without error.
                    foreach( var subNode in node.ReadNodes() )
                    {
                        switch( subNode.Name )
                        {
                            case "String":
                                Labels.Add( subNode.ReadStringElement() );
                                break;
                        }
                    }

                    break;

                case nameof( LabelStates ):
                    foreach( var subNode in node.ReadNodes() )
                    {
                        switch( subNode.Name )
                        {
                            case "UnsignedInt16":
                                // Convert.ToUInt16 throws for text outside 0 to 65535, for example
                                // "70000" raises OverflowException, and the exception ends this
                                // call with the values read so far already added.
                                LabelStates.Add( Convert.ToUInt16( subNode.ReadValueElement() ) );
                                break;
                        }
                    }

                    break;

                case nameof( MinPartCount ):
                    // An empty element leaves the current count in place rather than setting it to
                    // null.
                    if( !node.IsEmpty )
                    {
                        MinPartCount = node.ReadDecimalElement();
                    }

                    break;

                case nameof( MaxPartCount ):
                    if( !node.IsEmpty )
                    {
                        MaxPartCount = node.ReadDecimalElement();
                    }

                    break;

                case nameof( InclusionSearch ):
                    InclusionSearch = node.ReadStringElement();
                    break;

                case nameof( Evaluation ):
                    Evaluation = node.ReadEnumerationElement<MeasurementSearchEvaluation>();
                    break;

                case nameof( MasterpageSearchType ):
                    MasterpageSearchType = node.ReadEnumerationElement<SearchMasterPageType>();
                    break;

                case nameof( SpecificSelection ):
                    // node.Deserialize hands this element to the SpecificSelection object to read.
                    node.Deserialize( SpecificSelection );
                    break;

                // Each condition type is matched by a literal class name. The new instance is put
                // in the list before its content is read, so it stays in the list even if reading
                // it throws partway.
                case "BoolConditionDescription":
                    var boolConditionDescription = new BoolConditionDescription();
                    _ConditionDescriptions.Add( boolConditionDescription );
                    // Bool conditions are read without the ConvertTo56 call that the other five
                    // condition types get.
                    node.Deserialize( boolConditionDescription );
                    break;

                case "DateConditionDescription":
                    var dateConditionDescription = new DateConditionDescription();
                    _ConditionDescriptions.Add( dateConditionDescription );
                    node.Deserialize( dateConditionDescription );
                    // ConvertTo56 runs after the content is read and receives the stored node's
                    // version, so it works on the loaded values.
                    dateConditionDescription.ConvertTo56( node.Version );
                    break;

                case "NumberConditionDescription":
                    var valueConditionDescription = new NumberConditionDescription();
                    _ConditionDescriptions.Add( valueConditionDescription );
                    node.Deserialize( valueConditionDescription );
                    valueConditionDescription.ConvertTo56( node.Version );
                    break;

                case "MultiStateConditionDescription":
                    var multiStateDescription = new MultiStateConditionDescription();
                    _ConditionDescriptions.Add( multiStateDescription );
                    node.Deserialize( multiStateDescription );
                    multiStateDescription.ConvertTo56( node.Version );
                    break;

                case "StringConditionDescription":
                    var stringConditionDescription = new StringConditionDescription();
                    _ConditionDescriptions.Add( stringConditionDescription );
                    node.Deserialize( stringConditionDescription );
                    stringConditionDescription.ConvertTo56( node.Version );
                    break;

                case "GenericConditionDescription":
                    var genericConditionDescription = new GenericConditionDescription();
                    _ConditionDescriptions.Add( genericConditionDescription );
                    node.Deserialize( genericConditionDescription );
                    genericConditionDescription.ConvertTo56( node.Version );
                    break;

                default:
                    // Any element name not listed above, including a condition type other than
                    // these six, ends up here.
                    return false;
            }

            return true;
        }
        #endregion
    }

}
