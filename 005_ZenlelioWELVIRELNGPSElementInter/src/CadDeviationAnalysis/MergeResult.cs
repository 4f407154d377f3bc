/*
 * Holds a merge outcome: the combined mesh part plus the record that maps each of its value lists
 * back to the mesh model it came from.
 */
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using System.CodeDom.Compiler;

namespace Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.CadDeviationAnalysis
{
    public class MergeResult
    {
        public MergeResult(MeshModelPart part, ExtractionRecord<MeshValueList, MeshModel> extractionRecord)
        {
            Part = part;
            this.ExtractionRecord = extractionRecord;
        }

        public MeshModelPart Part { get; }

        public ExtractionRecord<MeshValueList, MeshModel> ExtractionRecord { get; }
    }
}
