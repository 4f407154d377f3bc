/*
 * Connects a CAD element's mesh data to the CAD editor model. The getter rebuilds an array of
 * parts from the element's compact stored data. The setter writes edited parts back: an empty
 * assignment clears the data, an assignment that matches what is stored does nothing, and any
 * other is merged into one model and stored while a modal status dialog shows progress.
 */
using System.Linq;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.NGPS.Data.Assets;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.Design.ImageInplaceEditor
{
    public abstract class CadEditorAdapterBase<T> : CadEditorModel
        where T : ICadElement
    {
        protected readonly T CadElement;

        protected CadEditorAdapterBase(T element)
        {
            CadElement = element;
        }

        public override MeshModelPart[] CadData
        {
            // Yields null rather than an empty array when the element holds no memory-efficient
            // data.
            get => CadElement.CadData.MemoryEfficientCadData?.GetMeshModel().Parts.ToArray();
            set
            {
                // Null and zero-length arrays both clear the element's CAD data instead of storing
                // an empty model.
                if (value == null || value.Length == 0)
                {
                    CadElement.SetCadData(null, false, false);
                    return;
                }

                // Data is rewritten only when none is stored yet or the comparison returns exactly
                // true; a null comparison result counts as unchanged.
                if (!CadElement.CadData.HasCadData || MeshModelUpdateStatusHelper.AreModelsDifferent(CadElement.CadData.MemoryEfficientCadData, value) == true)
                {
                    string name = value.GenerateModelName();
                    using (var dialog = new StatusDialog { CancelButtonVisible = true })
                    {
                        var notifier = dialog.Notifier;
                        notifier.ProgressMode = ProgressMode.Edit;
                        // The cancel button made visible in the initializer is hidden again here,
                        // so the user cannot cancel while the model is built.
                        dialog.CancelButtonVisible = false;
                        dialog.Initialize((s, ea) =>
                        {
                            using (notifier.PushScope(100))
                            {
                                using (notifier.PushMessage(ResourceHelper.Get(typeof(CadElementPopupMenu), "Optimizing")))
                                {
                                    // All parts are merged into one combined mesh model, then
                                    // compressed and stored under a name derived from the incoming
                                    // parts.
                                    var model = PiWeb.MeshModel.MeshModel.CreateCombined(value.Select(PiWeb.MeshModel.MeshModel.FromMeshModelPart).ToArray());
                                    CadElement.SetCadData(MemoryEfficientCadData.Create(model, name), true, true);
                                    notifier.SetProgress();
                                }
                            }
                        });

                        dialog.ShowDialog();
                    }
                }
            }
        }
    }
}
