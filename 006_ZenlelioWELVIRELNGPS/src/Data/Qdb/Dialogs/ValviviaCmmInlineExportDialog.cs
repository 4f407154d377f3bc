/*
 * Exports measurement results of the given pages to tab-separated text files, one file per
 * measurement, through a modal export dialog. Clicking export proposes a file name from the first
 * page bound to a part and asks for a target path. It then collects measurement and characteristic
 * uuids from the search criteria selectors tied to those pages. Coordinate characteristics are
 * grouped under their parent characteristic by name suffix, and missing axes are completed by path
 * lookup. The groups are sorted, and each measurement file gets a header row plus one row per
 * group that has at least one measured value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Common;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementService;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.Dialogs
{
    /// <summary>
    /// Modal form whose Export button carries DialogResult.OK and whose Cancel button carries
    /// DialogResult.Cancel; the export itself runs inside the Export click handler before the form
    /// closes.
    /// </summary>
    public class ValviviaCmmInlineExportDialog : Form
    {
        /// <summary>
        /// Collects the uuids of one parent characteristic (Group) and of its child
        /// characteristics, keyed by name suffix; a field left at Guid.Empty means no child with
        /// that suffix was found.
        /// </summary>
        private class MeasurementPoint
        {
            /// <summary>
            /// Original-case name of the parent characteristic; it is used both as the sort key and
            /// as the MP column of each row.
            /// </summary>
            public string GroupName;
            public Guid Group;
            /// <summary>
            /// Uuid of the child characteristic whose name ends in ".x"; Y, Z, N, F and B hold the
            /// children ending in ".y", ".z", ".n", ".f" and ".b" in the same way.
            /// </summary>
            public Guid X;
            public Guid Y;
            public Guid Z;
            public Guid N;
            public Guid F;
            public Guid B;
        }

        private readonly IInspectionPlanLookupService _InspectionPlanLookupService;
        private readonly IMeasurementService _MeasurementService;
        /// <summary>
        /// Pages whose IDs select which search criteria selectors of the measurement service
        /// contribute measurements to the export.
        /// </summary>
        private readonly Page[] _PagesToExport;

        private IContainer components;
        private Button _ExportButton;
        private Button _CancelButton;
        private SaveFileDialog _SaveFileDialog;
        private RadioButton _Ident1RadioButton;
        private RadioButton _Ident2RadioButton;

        public ValviviaCmmInlineExportDialog(IInspectionPlanLookupService inspectionPlanLookupService, IMeasurementService measurementService, Page[] pagesToExport)
        {
            // All three dependencies are required, so the export handler never has to check them
            // for null.
            this._InspectionPlanLookupService = inspectionPlanLookupService ?? throw new ArgumentNullException(nameof(inspectionPlanLookupService));
            this._MeasurementService = measurementService ?? throw new ArgumentNullException(nameof(measurementService));
            this._PagesToExport = pagesToExport ?? throw new ArgumentNullException(nameof(pagesToExport));

            this.InitializeComponent();
            // Runs after InitializeComponent so the default font is applied to controls that
            // already exist.
            Zenlelio.WELVIREL.NGPS.Globals.Globals.ApplyDefaultControlFont(this);
        }

        private void ExportButton_Click(object sender, EventArgs args)
        {
            // A file name is proposed only when the save dialog has none yet; after one export the
            // dialog keeps the chosen path, so later clicks start from it instead.
            if (string.IsNullOrEmpty(this._SaveFileDialog.FileName))
            {
                foreach (Page page in this._PagesToExport)
                {
                    PageDataBindingInformation info = page.GetPageDataBindingInformationForAllLayer(RequestDataMode.Update, false);
                    // Pages without a bound parent part are skipped, and the first page that has
                    // one decides the name: root part "H" and part "P" give "H#P".
                    if (info.ParentPartsFromDataBinding.Length > 0)
                    {
                        string part = info.ParentPartsFromDataBinding[0].Name;
                        string header = info.ParentPartsFromDataBinding[0].Path.RootPartPath.Name;
                        this._SaveFileDialog.FileName = header + "#" + part;
                        break;
                    }
                }
            }

            // Cancelling here returns without exporting, while the form's DialogResult keeps the
            // OK value assigned by the Export button.
            if (this._SaveFileDialog.ShowDialog(this) != DialogResult.OK)
            {
                return;
            }

            string directory = System.IO.Path.GetDirectoryName(this._SaveFileDialog.FileName);
            // Splits the chosen path so a counter can be inserted before the extension:
            // "out\Report.txt" gives "out\Report" plus ".txt", and later "out\Report#001.txt".
            string exportFileName = directory + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(this._SaveFileDialog.FileName);
            string extension = System.IO.Path.GetExtension(this._SaveFileDialog.FileName);

            // Sets remove duplicates when several pages or selectors return the same measurements
            // or characteristics, so each measurement gets exactly one file.
            HashSet<Guid> measurementUuids = new HashSet<Guid>();
            HashSet<Guid> characteristicUuids = new HashSet<Guid>();

            foreach (Page page in this._PagesToExport)
            {
                foreach (SearchCriteriaSelector selector in this._MeasurementService.SearchCriteriaSelectors.Where(k => k.PageID == page.ID))
                {
                    IMeasurementViewCollection measurements = this._MeasurementService.GetAllMeasurements(selector);
                    // A selector that yields no collection contributes nothing and is not an
                    // error.
                    if (measurements != null)
                    {
                        measurementUuids.UnionWith(measurements.GetAllMeasurementUuids());
                        characteristicUuids.UnionWith(measurements.GetAllCharacteristicUuids());
                    }
                }
            }

            // Keyed by the parent characteristic's uuid, so every coordinate child of one group
            // merges into the same entry whichever order they arrive in.
            Dictionary<Guid, MeasurementPoint> measurementPoints = new Dictionary<Guid, MeasurementPoint>();
            foreach (Guid characteristicUuid in characteristicUuids)
            {
                IInspectionPlanEntity coordinate = this._InspectionPlanLookupService.GetEntity(characteristicUuid);
                // The parent is looked up only when the coordinate itself was found; otherwise
                // featureGroup stays null and the next check skips this uuid.
                IInspectionPlanEntity featureGroup = coordinate != null ? this._InspectionPlanLookupService.GetEntity(coordinate.Path.ParentPath) : null;
                // Both the coordinate and its parent must be characteristics; a characteristic
                // directly under a part does not form a point.
                if (featureGroup != null && coordinate.Type == InspectionPlanEntity.Characteristic && featureGroup.Type == InspectionPlanEntity.Characteristic)
                {
                    // Lowercasing makes the prefix and suffix matching case-insensitive, while the
                    // original-case name is still stored in GroupName.
                    string coordinateName = coordinate.Path.Name.ToLowerInvariant();
                    string featureGroupName = featureGroup.Path.Name.ToLowerInvariant();

                    // The name must be the group name plus exactly two characters: group "pt1" (3)
                    // with child "pt1.x" (5) passes, but "pt1.xy" (6) or "pt1x" (4) fails.
                    if (coordinateName.StartsWith(featureGroupName) && coordinateName.Length == featureGroupName.Length + 2)
                    {
                        // Only these six suffixes create or extend a point; any other
                        // two-character suffix such as ".d" is ignored.
                        if (coordinateName.EndsWith(".x") || coordinateName.EndsWith(".y") || coordinateName.EndsWith(".z") || coordinateName.EndsWith(".n") || coordinateName.EndsWith(".f") || coordinateName.EndsWith(".b")) // koordinate
                        {
                            MeasurementPoint measurementPoint;
                            if (!measurementPoints.TryGetValue(featureGroup.Uuid, out measurementPoint))
                            {
                                measurementPoint = new MeasurementPoint();
                                measurementPoints[featureGroup.Uuid] = measurementPoint;
                            }

                            if (coordinateName.EndsWith(".x"))
                            {
                                // Group and GroupName are set in every branch, so they are filled
                                // in no matter which suffix of a group is seen first.
                                measurementPoint.GroupName = featureGroup.Path.Name;
                                measurementPoint.Group = featureGroup.Uuid;
                                measurementPoint.X = coordinate.Uuid;
                            }
                            else if (coordinateName.EndsWith(".y"))
                            {
                                measurementPoint.GroupName = featureGroup.Path.Name;
                                measurementPoint.Group = featureGroup.Uuid;
                                measurementPoint.Y = coordinate.Uuid;
                            }
                            else if (coordinateName.EndsWith(".z"))
                            {
                                measurementPoint.GroupName = featureGroup.Path.Name;
                                measurementPoint.Group = featureGroup.Uuid;
                                measurementPoint.Z = coordinate.Uuid;
                            }
                            else if (coordinateName.EndsWith(".n"))
                            {
                                measurementPoint.GroupName = featureGroup.Path.Name;
                                measurementPoint.Group = featureGroup.Uuid;
                                measurementPoint.N = coordinate.Uuid;
                            }
                            else if (coordinateName.EndsWith(".f"))
                            {
                                measurementPoint.GroupName = featureGroup.Path.Name;
                                measurementPoint.Group = featureGroup.Uuid;
                                measurementPoint.F = coordinate.Uuid;
                            }
                            else if (coordinateName.EndsWith(".b"))
                            {
                                measurementPoint.GroupName = featureGroup.Path.Name;
                                measurementPoint.Group = featureGroup.Uuid;
                                measurementPoint.B = coordinate.Uuid;
                            }
                        }
                    }
                }
            }


            // Fills axes that were not among the measured characteristics by looking for a child
            // named "<group>.X" (and so on) under the group's path, so desired values and
            // tolerances can still be written for them.
            foreach (MeasurementPoint measurementPoint in measurementPoints.Values)
            {
                if (measurementPoint.X == Guid.Empty)
                {
                    IInspectionPlanEntity group = this._InspectionPlanLookupService.GetEntity(measurementPoint.Group);
                    PathInformation path = PathInformation.Combine(group.Path, new PathElement(InspectionPlanEntity.Characteristic, group.Path.Name + ".X"));
                    // When no child with that name exists the field stays Guid.Empty, and the
                    // writer later leaves those columns empty.
                    IInspectionPlanEntity characteristic = this._InspectionPlanLookupService.GetEntity(path);
                    if (characteristic != null)
                    {
                        measurementPoint.X = characteristic.Uuid;
                    }
                }

                if (measurementPoint.Y == Guid.Empty)
                {
                    IInspectionPlanEntity group = this._InspectionPlanLookupService.GetEntity(measurementPoint.Group);
                    PathInformation path = PathInformation.Combine(group.Path, new PathElement(InspectionPlanEntity.Characteristic, group.Path.Name + ".Y"));
                    IInspectionPlanEntity characteristic = this._InspectionPlanLookupService.GetEntity(path);
                    if (characteristic != null)
                    {
                        measurementPoint.Y = characteristic.Uuid;
                    }
                }

                if (measurementPoint.Z == Guid.Empty)
                {
                    IInspectionPlanEntity group = this._InspectionPlanLookupService.GetEntity(measurementPoint.Group);
                    PathInformation path = PathInformation.Combine(group.Path, new PathElement(InspectionPlanEntity.Characteristic, group.Path.Name + ".Z"));
                    IInspectionPlanEntity characteristic = this._InspectionPlanLookupService.GetEntity(path);
                    if (characteristic != null)
                    {
                        measurementPoint.Z = characteristic.Uuid;
                    }
                }

                if (measurementPoint.N == Guid.Empty)
                {
                    IInspectionPlanEntity group = this._InspectionPlanLookupService.GetEntity(measurementPoint.Group);
                    PathInformation path = PathInformation.Combine(group.Path, new PathElement(InspectionPlanEntity.Characteristic, group.Path.Name + ".N"));
                    IInspectionPlanEntity characteristic = this._InspectionPlanLookupService.GetEntity(path);
                    if (characteristic != null)
                    {
                        measurementPoint.N = characteristic.Uuid;
                    }
                }

                if (measurementPoint.F == Guid.Empty)
                {
                    IInspectionPlanEntity group = this._InspectionPlanLookupService.GetEntity(measurementPoint.Group);
                    PathInformation path = PathInformation.Combine(group.Path, new PathElement(InspectionPlanEntity.Characteristic, group.Path.Name + ".F"));
                    IInspectionPlanEntity characteristic = this._InspectionPlanLookupService.GetEntity(path);
                    if (characteristic != null)
                    {
                        measurementPoint.F = characteristic.Uuid;
                    }
                }

                if (measurementPoint.B == Guid.Empty)
                {
                    IInspectionPlanEntity group = this._InspectionPlanLookupService.GetEntity(measurementPoint.Group);
                    PathInformation path = PathInformation.Combine(group.Path, new PathElement(InspectionPlanEntity.Characteristic, group.Path.Name + ".B"));
                    IInspectionPlanEntity characteristic = this._InspectionPlanLookupService.GetEntity(path);
                    if (characteristic != null)
                    {
                        measurementPoint.B = characteristic.Uuid;
                    }
                }
            }

            List<MeasurementPoint> sortedMeasurementPoints = new List<MeasurementPoint>();
            sortedMeasurementPoints.AddRange(measurementPoints.Values);
            // Sorts the points by GroupName with StringLogicalComparer; this order is the row
            // order inside every exported file.
            sortedMeasurementPoints.Sort((x, y) => StringLogicalComparer.Default.Compare(x.GroupName, y.GroupName));

            try
            {
                // Numbers the files in the set's enumeration order: the third measurement is
                // written to "<name>#003<ext>", and "000" grows to four digits from the thousandth
                // file on.
                int counter = 0;
                foreach (Guid measurementUuid in measurementUuids)
                {
                    counter++;
                    // The append flag false overwrites an existing file of the same name, and the
                    // text is written in Encoding.Default.
                    using (StreamWriter dest = new StreamWriter(exportFileName + "#" + counter.ToString("000", CultureInfo.InvariantCulture) + extension, false, Encoding.Default))
                    {
                        // 29 columns: part, line, date, time and point, then six measured values,
                        // six desired values and six lower/upper tolerance pairs, matching the
                        // order used by the row builder below.
                        dest.WriteLine("Teil\tLinie\tDatum\tZeit\tMP\tXabw\tYabw\tZabw\tDabw\tFabw\tBabw\tXsoll\tYsoll\tZsoll\tDsoll\tFSoll\tBSoll\tXuPT\tXoPT\tYuPT\tYoPT\tZuPT\tZoPT\tDuPT\tDoPT\tFuPT\tFoPT\tBuPT\tBoPT");

                        Measurement measurement = this._MeasurementService[measurementUuid];

                        // With the first ident option, the part comes from PartID and the line
                        // from the description attribute of the ManufacturingOrderID catalog
                        // entry, or stays empty when either is missing.
                        string part = measurement.GetString((ushort)MeasurementValueID.PartID);
                        string line = "";
                        CatalogEntry ce = measurement.GetValue((ushort)MeasurementValueID.ManufacturingOrderID) as CatalogEntry;
                        if (ce != null)
                        {
                            string attr = ce.GetAttributeValue((ushort)SystemAttributeKeyID.Description);
                            if (!string.IsNullOrEmpty(attr))
                            {
                                line = attr;
                            }
                        }
                        // The second ident option replaces both values: part from PartIDFromDMIS,
                        // and line from the MachineDescriptionID catalog entry, which is used only
                        // when its key is non-zero.
                        if (this._Ident2RadioButton.Checked)
                        {
                            // Überschreiben
                            part = measurement.GetString((ushort)MeasurementValueID.PartIDFromDMIS);
                            line = "";
                            ce = measurement.GetValue((ushort)MeasurementValueID.MachineDescriptionID) as CatalogEntry;
                            if (ce != null && ce.Key != 0)
                            {
                                string attr = ce.GetAttributeValue((ushort)SystemAttributeKeyID.Description);
                                if (!string.IsNullOrEmpty(attr))
                                {
                                    line = attr;
                                }
                            }
                        }


                        // Without a date both the date and time columns stay empty; otherwise the
                        // format is two-digit day, month and year plus a 24-hour time.
                        DateTime? date = measurement.GetDate((ushort)MeasurementValueID.Date);
                        string strDate = "";
                        string strTime = "";
                        if (date != null)
                        {
                            strDate = date.Value.ToString("dd.MM.yy", CultureInfo.InvariantCulture);
                            strTime = date.Value.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
                        }

                        // Prefix shared by every row of this measurement; it already ends in a
                        // tab, so the point name follows directly.
                        string stContinue = part + "\t" + line + "\t" + strDate + "\t" + strTime + "\t";

                        foreach (MeasurementPoint measurementPoint in sortedMeasurementPoints)
                        {
                            // Axes left at Guid.Empty are still looked up; whenever a lookup
                            // returns null, the four columns of that axis stay null and are
                            // appended as empty text.
                            IInspectionPlanEntity feat = this._InspectionPlanLookupService.GetEntity(measurementPoint.Group);
                            IInspectionPlanEntity x = this._InspectionPlanLookupService.GetEntity(measurementPoint.X);
                            IInspectionPlanEntity y = this._InspectionPlanLookupService.GetEntity(measurementPoint.Y);
                            IInspectionPlanEntity z = this._InspectionPlanLookupService.GetEntity(measurementPoint.Z);
                            IInspectionPlanEntity n = this._InspectionPlanLookupService.GetEntity(measurementPoint.N);
                            IInspectionPlanEntity f = this._InspectionPlanLookupService.GetEntity(measurementPoint.F);
                            IInspectionPlanEntity b = this._InspectionPlanLookupService.GetEntity(measurementPoint.B);

                            // The group entity is dereferenced without a null check, so this
                            // relies on the group still resolving through the lookup service.
                            string point = feat.Path.Name;
                            string resultX = null, desiredX = null, toleranceLowerX = null, toleranceUpperX = null;
                            if (x != null)
                            {
                                // A characteristic may exist without a value in this measurement;
                                // then the result stays empty, but the desired value and
                                // tolerances are still filled.
                                MeasurementValue mvRes = measurement[measurementPoint.X];
                                if (mvRes != null)
                                {
                                    resultX = GetDoubleAsString(mvRes.Value);
                                }
                                // Desired value and both tolerance limits come from the inspection
                                // plan characteristic and are the same for every measurement file.
                                desiredX = GetDoubleAsString(x.GetDesired());
                                Tolerance tol = x.GetTolerances();
                                toleranceLowerX = GetDoubleAsString(tol.LowerTol);
                                toleranceUpperX = GetDoubleAsString(tol.UpperTol);
                            }
                            string resultY = null, desiredY = null, toleranceLowerY = null, toleranceUpperY = null;
                            if (y != null)
                            {
                                MeasurementValue mvRes = measurement[measurementPoint.Y];
                                if (mvRes != null)
                                {
                                    resultY = GetDoubleAsString(mvRes.Value);
                                }
                                desiredY = GetDoubleAsString(y.GetDesired());
                                Tolerance tol = y.GetTolerances();
                                toleranceLowerY = GetDoubleAsString(tol.LowerTol);
                                toleranceUpperY = GetDoubleAsString(tol.UpperTol);
                            }
                            string resultZ = null, desiredZ = null, toleranceLowerZ = null, toleranceUpperZ = null;
                            if (z != null)
                            {
                                MeasurementValue mvRes = measurement[measurementPoint.Z];
                                if (mvRes != null)
                                {
                                    resultZ = GetDoubleAsString(mvRes.Value);
                                }
                                desiredZ = GetDoubleAsString(z.GetDesired());
                                Tolerance tol = z.GetTolerances();
                                toleranceLowerZ = GetDoubleAsString(tol.LowerTol);
                                toleranceUpperZ = GetDoubleAsString(tol.UpperTol);
                            }
                            string resultN = null, desiredN = null, toleranceLowerN = null, toleranceUpperN = null;
                            if (n != null)
                            {
                                MeasurementValue mvRes = measurement[measurementPoint.N];
                                if (mvRes != null)
                                {
                                    resultN = GetDoubleAsString(mvRes.Value);
                                }
                                desiredN = GetDoubleAsString(n.GetDesired());
                                Tolerance tol = n.GetTolerances();
                                toleranceLowerN = GetDoubleAsString(tol.LowerTol);
                                toleranceUpperN = GetDoubleAsString(tol.UpperTol);
                            }
                            string resultF = null, desiredF = null, toleranceLowerF = null, toleranceUpperF = null;
                            if (f != null)
                            {
                                MeasurementValue mvRes = measurement[measurementPoint.F];
                                if (mvRes != null)
                                {
                                    resultF = GetDoubleAsString(mvRes.Value);
                                }
                                desiredF = GetDoubleAsString(f.GetDesired());
                                Tolerance tol = f.GetTolerances();
                                toleranceLowerF = GetDoubleAsString(tol.LowerTol);
                                toleranceUpperF = GetDoubleAsString(tol.UpperTol);
                            }
                            string resultB = null, desiredB = null, toleranceLowerB = null, toleranceUpperB = null;
                            if (b != null)
                            {
                                MeasurementValue mvRes = measurement[measurementPoint.B];
                                if (mvRes != null)
                                {
                                    resultB = GetDoubleAsString(mvRes.Value);
                                }
                                desiredB = GetDoubleAsString(b.GetDesired());
                                Tolerance tol = b.GetTolerances();
                                toleranceLowerB = GetDoubleAsString(tol.LowerTol);
                                toleranceUpperB = GetDoubleAsString(tol.UpperTol);
                            }
                            // A row is written only when at least one axis has a measured value,
                            // so groups with no results in this measurement are left out of its
                            // file.
                            if (!string.IsNullOrEmpty(resultX) || !string.IsNullOrEmpty(resultY) || !string.IsNullOrEmpty(resultZ) || !string.IsNullOrEmpty(resultN) || !string.IsNullOrEmpty(resultF) || !string.IsNullOrEmpty(resultB))
                            {
                                // Starts from the shared prefix with room for 120 characters; the
                                // builder grows as needed if the row gets longer.
                                StringBuilder stBuilder = new StringBuilder(stContinue, 120);
                                stBuilder.Append(point);
                                // Appends all six results first, then all six desired values, then
                                // lower and upper tolerances per axis, with null values becoming
                                // empty columns.
                                stBuilder.Append('\t').Append(resultX);
                                stBuilder.Append('\t').Append(resultY);
                                stBuilder.Append('\t').Append(resultZ);
                                stBuilder.Append('\t').Append(resultN);
                                stBuilder.Append('\t').Append(resultF);
                                stBuilder.Append('\t').Append(resultB);
                                stBuilder.Append('\t').Append(desiredX);
                                stBuilder.Append('\t').Append(desiredY);
                                stBuilder.Append('\t').Append(desiredZ);
                                stBuilder.Append('\t').Append(desiredN);
                                stBuilder.Append('\t').Append(desiredF);
                                stBuilder.Append('\t').Append(desiredB);
                                stBuilder.Append('\t').Append(toleranceLowerX);
                                stBuilder.Append('\t').Append(toleranceUpperX);
                                stBuilder.Append('\t').Append(toleranceLowerY);
                                stBuilder.Append('\t').Append(toleranceUpperY);
                                stBuilder.Append('\t').Append(toleranceLowerZ);
                                stBuilder.Append('\t').Append(toleranceUpperZ);
                                stBuilder.Append('\t').Append(toleranceLowerN);
                                stBuilder.Append('\t').Append(toleranceUpperN);
                                stBuilder.Append('\t').Append(toleranceLowerF);
                                stBuilder.Append('\t').Append(toleranceUpperF);
                                stBuilder.Append('\t').Append(toleranceLowerB);
                                stBuilder.Append('\t').Append(toleranceUpperB);

                                dest.WriteLine(stBuilder.ToString());
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the export at the current file, leaves earlier files on disk,
                // and reports only the exception message.
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Resetting the DialogResult that the Export button set to OK keeps the modal form
                // open after an error, so the user can try again.
                this.DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// Returns an empty string for null; otherwise three decimals with grouping in the current
        /// UI culture, so 1234.5 gives "1,234.500" under en-US and "1.234,500" under de-DE.
        /// </summary>
        private static string GetDoubleAsString(double? value)
        {
            string result = "";
            if (value != null)
            {
                result = value.Value.ToString("###,##0.000", CultureInfo.CurrentUICulture);
            }
            return result;
        }

        /// <summary>
        /// Disposes the designer component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup: texts and layout come from the form's resources, the first ident option
        /// starts checked, and only the Export button is wired to a handler.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ValviviaCmmInlineExportDialog));
            Label label1 = new Label();
            this._ExportButton = new Button();
            this._CancelButton = new Button();
            this._SaveFileDialog = new SaveFileDialog();
            this._Ident1RadioButton = new RadioButton();
            this._Ident2RadioButton = new RadioButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // _ExportButton
            // 
            resources.ApplyResources(this._ExportButton, "_ExportButton");
            this._ExportButton.DialogResult = DialogResult.OK;
            this._ExportButton.Name = "_ExportButton";
            this._ExportButton.UseVisualStyleBackColor = true;
            this._ExportButton.Click += new EventHandler(this.ExportButton_Click);
            // 
            // _CancelButton
            // 
            resources.ApplyResources(this._CancelButton, "_CancelButton");
            this._CancelButton.DialogResult = DialogResult.Cancel;
            this._CancelButton.Name = "_CancelButton";
            this._CancelButton.UseVisualStyleBackColor = true;
            // 
            // _SaveFileDialog
            // 
            resources.ApplyResources(this._SaveFileDialog, "_SaveFileDialog");
            // 
            // _Ident1RadioButton
            // 
            resources.ApplyResources(this._Ident1RadioButton, "_Ident1RadioButton");
            this._Ident1RadioButton.Checked = true;
            this._Ident1RadioButton.Name = "_Ident1RadioButton";
            this._Ident1RadioButton.TabStop = true;
            this._Ident1RadioButton.UseVisualStyleBackColor = true;
            // 
            // _Ident2RadioButton
            // 
            resources.ApplyResources(this._Ident2RadioButton, "_Ident2RadioButton");
            this._Ident2RadioButton.Name = "_Ident2RadioButton";
            this._Ident2RadioButton.UseVisualStyleBackColor = true;
            // 
            // ValviviaCmmInlineExportDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.Controls.Add(this._Ident2RadioButton);
            this.Controls.Add(this._Ident1RadioButton);
            this.Controls.Add(label1);
            this.Controls.Add(this._CancelButton);
            this.Controls.Add(this._ExportButton);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Name = "ValviviaCmmInlineExportDialog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
