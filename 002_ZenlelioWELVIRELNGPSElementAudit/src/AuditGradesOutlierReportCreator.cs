/*
 * Builds outlier reports by loading a source report and reading, for each selected measurement, an
 * outlier list stored as the raw data attachment "Outliers.xml". It restricts the report's global
 * search criteria to the source measurements named in those lists, marks grid plot elements bound
 * to outlier paths with a red border and light gray background, optionally removes unmarked pages,
 * and saves the result. CreateOutlierReport writes either one file for all measurements or one
 * file per measurement, cloning the source report when more than one is selected. The build phase
 * that the audit configuration gives for each measurement's time decides which outliers are
 * selected, through an outlier factor and a list of audit function names.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Audit;
using Zenlelio.WELVIREL.PiWeb.UI.Util;

namespace Zenlelio.WELVIREL.NGPS.Element.Audit
{
    public class AuditGradesOutlierReportCreator
    {
        private readonly AuditConfiguration _AuditConfiguration;
        private readonly IInspectionPlanService _InspectionPlanService;
        private readonly IRawDataService _RawDataService;
        private readonly INotifier _Notifier;

        public AuditGradesOutlierReportCreator(AuditConfiguration auditConfiguration, IInspectionPlanService inspectionPlanService, IRawDataService rawDataService, INotifier notifier)
        {
            _AuditConfiguration = auditConfiguration ?? throw new ArgumentNullException(nameof(auditConfiguration));
            _InspectionPlanService = inspectionPlanService ?? throw new ArgumentNullException(nameof(inspectionPlanService));
            _RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
            // The notifier is optional: when none is given a new Notifier is used, so the progress
            // and message calls below never run on null.
            _Notifier = notifier ?? new Notifier();
        }

        public void CreateOutlierReport(ReportContext reportContext, string sourceFilename, string targetFilename, SimpleMeasurement[] selectedMeasurements, bool createTargetReportPerMeasurement, bool removePagesWithoutOutliers, CancellationToken ct)
        {
            // Missing file names or an empty selection end the call before any report is loaded or
            // any progress is pushed.
            if (string.IsNullOrEmpty(sourceFilename) || string.IsNullOrEmpty(targetFilename) || selectedMeasurements == null || !selectedMeasurements.Any())
                return;

            _Notifier.ProgressMode = ProgressMode.Overall;
            Report sourceReport = null;
            using (_Notifier.PushScope(100))
            {
                using (_Notifier.PushMessage("Quellreport laden..."))
                using (_Notifier.PushScope(30))
                    DispatcherHelper.RunDispatcherAction(() => sourceReport = Report.LoadFrom(reportContext, sourceFilename, _Notifier));

                // Cancellation is only checked between steps, never while a report is loading or
                // saving.
                if (ct.IsCancellationRequested)
                    return;

                using (_Notifier.PushScope(70))
                {
                    // The target directory plus a backslash is the prefix of every output name,
                    // and the original extension is replaced by ".ptx". For example,
                    // "C:\out\audit.xyz" gives "C:\out\" and "audit", so a single combined report
                    // is saved as "C:\out\audit.ptx".
                    var targetPathAndName = Path.GetDirectoryName(targetFilename) + @"\";
                    var targetFilenameWithoutExtension = Path.GetFileNameWithoutExtension(targetFilename);
                    if (createTargetReportPerMeasurement)
                    {
                        var i = 1;
                        foreach (var measurement in selectedMeasurements)
                        {
                            if (ct.IsCancellationRequested)
                                return;

                            using (_Notifier.PushMessage($"Erstelle Zielreport für Messung {i} von {selectedMeasurements.Length}..."))
                            using (_Notifier.PushScope(100 / selectedMeasurements.Length))
                            {
                                // The report must be cloned because the data of the report will be manipulated and this cannot be undone!
                                var currentReport = (selectedMeasurements.Length > 1) ? sourceReport.Clone(new Notifier()) : sourceReport;
                                // The name adds the measurement's part id and characteristic name
                                // attribute values, giving "C:\out\audit - <part id> -
                                // <characteristic name>.ptx".
                                currentReport.FileName = $"{targetPathAndName}{targetFilenameWithoutExtension} - {measurement.GetAttributeValue((ushort)PiwebAttribute.PartId)} - {measurement.GetAttributeValue((ushort)PiwebAttribute.CharacteristicName)}.ptx";
                                FillSaveOutlierReport(currentReport, new[] { measurement }, removePagesWithoutOutliers);
                                // Only clones are disposed here. With a single measurement the
                                // source report itself was filled, and it is disposed at the end.
                                if (!ReferenceEquals(currentReport, sourceReport))
                                    currentReport.Dispose();

                                ++i;
                            }
                        }
                    }
                    else
                    {
                        using (_Notifier.PushMessage("Erstelle Zielreport..."))
                        {
                            // In combined mode the source report is filled directly, because it is
                            // used only once.
                            sourceReport.FileName = targetPathAndName + targetFilenameWithoutExtension + ".ptx";
                            FillSaveOutlierReport(sourceReport, selectedMeasurements, removePagesWithoutOutliers);
                        }
                    }
                }
            }
            // The null check covers a load that never assigned sourceReport.
            sourceReport?.Dispose();
        }

        /// <summary>
        /// Fills one report for the given measurements and saves it under report.FileName, which
        /// the caller must set first. Nothing is saved when no measurement has an outlier list or
        /// when every page was removed.
        /// </summary>
        private void FillSaveOutlierReport(Report report, SimpleMeasurement[] measurements, bool removePagesWithoutOutliers)
        {
            if (report == null || measurements == null || !measurements.Any())
                return;

            using (_Notifier.PushScope(100))
            {
                report.SetPageThumbnailTracking(false);

                List<Tuple<SimpleMeasurement, OutlierList>> measurementsOutliers;
                using (_Notifier.PushMessage("Ausreißerliste lesen..."))
                    measurementsOutliers = measurements.Select(meas => new Tuple<SimpleMeasurement, OutlierList>(meas, FetchOutliers(meas.Uuid).Result)).Where(tuple => tuple.Item2 != null).ToList();

                _Notifier.SetProgress(30);
                if (measurementsOutliers.Any())
                {
                    // The specific selection is the union of the source measurements from all
                    // outlier lists, so the report's data is limited to exactly those
                    // measurements.
                    var srcMeasurementSearchCriteria = new Data.Qdb.MeasurementSearchCriteria.SearchCriteriaDescription
                    {
                        SearchStrategy = Data.Qdb.MeasurementSearchCriteria.MeasurementSearchStrategy.Specific,
                        SpecificSelection = new Data.Qdb.MeasurementSearchCriteria.SpecificSelectionCriteria(measurementsOutliers.SelectMany(list => list.Item2.SrcMeasurements))
                    };
                    report.DataProvider.SearchCriteriaManager.SetGlobalSearchCriteria(srcMeasurementSearchCriteria);
                    // Send a reconnect request to load the in-memory part information of the target report
                    _InspectionPlanService.Connection.RootPart = null;
                    // The report's own inspection plan model is connected with this creator's
                    // service connection, whose RootPart has just been cleared.
                    report.InspectionPlanService.InspectionPlanModel.Connect(_InspectionPlanService.Connection, null);

                    _Notifier.SetProgress(40);
                    // OutlierPathComparer merges paths across measurements, so a path reported
                    // twice, or in a different letter case, appears once in the set.
                    var outlierPaths = new HashSet<PathInformation>(measurementsOutliers.SelectMany(tuple => ExtractOutlierPaths(tuple.Item2, tuple.Item1.TimeOrMinDate, _AuditConfiguration)), new OutlierPathComparer());

                    using (_Notifier.PushMessage("Ausreißer im Zielreport markieren..."))
                    using (_Notifier.PushScope(30))
                        HighlightOutliers(report, new ReadOnlySetView<PathInformation>(outlierPaths), removePagesWithoutOutliers);

                    // HighlightOutliers may have removed every page; an empty report is not saved,
                    // and only a message is sent.
                    if (report.Pages.Count > 0)
                        using (_Notifier.PushMessage("Zielreport speichern..."))
                        using (_Notifier.PushScope(30))
                            report.Save(report.FileName, _Notifier);
                    else
                        _Notifier.SendMessage("Speichern übersprungen: Zielreport enthielt keine Seiten.");
                }
            }
        }

        /// <summary>
        /// Returns the outlier list from the first attachment of the measurement whose file name is
        /// exactly "Outliers.xml", compared with case. It returns null when no such attachment
        /// exists or when its data comes back null.
        /// </summary>
        private async Task<OutlierList> FetchOutliers(Guid measUuid)
        {
            OutlierList outliers = null;
            var rawDataInfos = await _RawDataService.GetRawDataInfo(RawDataTargetEntity.CreateForMeasurement(measUuid)).ConfigureAwait(false);
            foreach (var rawDataInfo in rawDataInfos)
            {
                if (rawDataInfo.FileName == "Outliers.xml")
                {
                    var rawData = await _RawDataService.GetRawData(rawDataInfo).ConfigureAwait(false);
                    if (rawData == null)
                        break;

                    // The attachment bytes are deserialized from memory into an OutlierList.
                    outliers = SerializationHelper.GetObject<OutlierList>(new MemoryStream(rawData.Data));
                    break;
                }
            }

            return outliers;
        }

        /// <summary>
        /// Returns an empty set when there is no configuration. When no build phase matches the
        /// measurement time, factor 1 and an empty list of function names are passed to
        /// GetOutliers.
        /// </summary>
        private static HashSet<PathInformation> ExtractOutlierPaths(OutlierList outliers, DateTime measTime, AuditConfiguration auditConfiguration)
        {
            var result = new HashSet<PathInformation>(new OutlierPathComparer());

            if (auditConfiguration != null)
            {
                var buildPhase = auditConfiguration.GetBuildPhase(measTime);

                var outlierFactor = buildPhase?.OutlierFactor ?? 1d;
                var auditFunctions = buildPhase?.GetWeightedAuditFunctions(AuditFunctionSortType.Custom).Select(f => f.Name).ToArray() ?? new string[0];

                foreach (var outlier in outliers.GetOutliers(outlierFactor, auditFunctions))
                {
                    if (!string.IsNullOrEmpty(outlier.OutlierPath))
                    {
                        try
                        {
                            // OutlierPath is parsed as a part path; strings that fail to parse are
                            // skipped without an error.
                            result.Add(PathHelper.String2PartPathInformation(outlier.OutlierPath));
                        }
                        catch
                        {
                            // Just skip element which cannot be parsed!
                        }
                    }
                    else if (!string.IsNullOrEmpty(outlier.OutlierName))
                    {
                        // Without a path, the outlier name alone becomes a one-element
                        // characteristic path. Such paths can only match through the relative
                        // check in HighlightOutliers.
                        result.Add(new PathInformation(new PathElement(InspectionPlanEntity.Characteristic, outlier.OutlierName)));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Clearing PageFilter first lets every page of the report be visited and counted. Matched
        /// elements are restyled in place, and pages to delete are collected first and removed only
        /// after the loop.
        /// </summary>
        private void HighlightOutliers(Report report, ReadOnlySetView<PathInformation> outlierPaths, bool removePagesWithoutOutliers)
        {
            if (report == null)
                return;

            report.Pages.PageFilter = null;
            var pagesToRemove = new List<Page>();
            var pagesWithOutliersInTocToRemove = new List<Page>();
            using (_Notifier.PushScope(100, 0, report.Pages.Count + 1))
            {
                // An empty set marks nothing. If removal is requested, every page is queued, which
                // clears the report below, and FillSaveOutlierReport then skips saving.
                if (outlierPaths == null || outlierPaths.Count <= 0)
                {
                    if (removePagesWithoutOutliers)
                        pagesToRemove.AddRange(report.Pages);
                }
                else
                {
                    foreach (var page in report.Pages)
                    {
                        var outlierOnPage = false;
                        // The element list is copied to an array before any border or background
                        // is changed.
                        foreach (var dataElement in page.FindAll<GridPlotElementBase>().ToArray())
                        {
                            var dataBinding = dataElement.DataBindingToPathInformation();
                            if (dataBinding == null)
                                continue;

                            // The second check compares the binding relative to its own parent
                            // path, which is how a name-only outlier entry can match a bound
                            // element.
                            if (outlierPaths.Contains(dataBinding) || outlierPaths.Contains(dataBinding.RelativeTo(dataBinding.ParentPath)))
                            {
                                dataElement.Border = new BorderStyle(BorderType.All, new PenStyle(Brushes.Red, 0.3));
                                dataElement.BackgroundBrush = new BrushStyle(Colors.LightGray);
                                outlierOnPage = true;
                            }
                        }

                        if (removePagesWithoutOutliers && !outlierOnPage)
                        {
                            if (!page.FindAll<TableOfContentElement>(false).Any())
                                pagesToRemove.Add(page);
                            // Pages containing a table of contents are collected separately and only removed if no other page remains.
                            else
                                pagesWithOutliersInTocToRemove.Add(page);
                        }

                        // Progress advances once per page.
                        _Notifier.SetProgress();
                    }
                }

                if (removePagesWithoutOutliers)
                {
                    // If all pages should be removed, the page list is cleared instead of removing each page.
                    if (pagesToRemove.Count + pagesWithOutliersInTocToRemove.Count == report.Pages.Count)
                        report.Pages.Clear();
                    else
                    {
                        // Example: with 5 pages, 3 are unmarked without a table of contents, 1 is
                        // an unmarked table-of-contents page and 1 is marked. Since 3 + 1 ≠ 5, the
                        // 3 are removed; the 2 remaining pages do not equal the 1
                        // table-of-contents page, so that page is kept.
                        report.Pages.RemoveRange(pagesToRemove);
                        if (report.Pages.Count == pagesWithOutliersInTocToRemove.Count)
                            report.Pages.RemoveRange(pagesWithOutliersInTocToRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Two paths are equal when they have the same number of elements and each element Value
        /// matches case-insensitively; entity types are ignored. The hash XORs the count with each
        /// value's case-insensitive hash, so equal paths always share a hash. For example,
        /// "Part1/Char" equals "part1/CHAR".
        /// </summary>
        private class OutlierPathComparer : IEqualityComparer<PathInformation>
        {
            public bool Equals(PathInformation x, PathInformation y)
            {
                if (ReferenceEquals(x, y))
                    return true;

                if (x == null || y == null)
                    return false;

                var result = x.Count == y.Count;
                for (var i = 0; result && i < x.Count; ++i)
                    result &= string.Equals(x[i].Value, y[i].Value,
                        StringComparison.OrdinalIgnoreCase);

                return result;
            }

            public int GetHashCode(PathInformation path)
            {
                var result = path.Count;
                foreach (var element in path)
                    result ^= StringComparer.OrdinalIgnoreCase.GetHashCode(element.Value);

                return result;
            }
        }
    }
}
