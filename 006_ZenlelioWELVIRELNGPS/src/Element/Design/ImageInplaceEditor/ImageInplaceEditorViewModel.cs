/*
 * Backs the image inplace editor. It wraps the image element in a CAD editor adapter and view
 * model and shows the element's current image mirrored like the element. On commit it renders the
 * CAD scene into a PNG that replaces the element's image, then applies the editor's own changes to
 * the element. Initialize must run before editing, and Cleanup releases the CAD view model.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Controls;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.UI.Controls;
using Zenlelio.WELVIREL.PiWeb.UI.Messaging;
using Zenlelio.WELVIREL.PiWeb.UI.Mvvm;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.NGPS.Element.Design.ImageInplaceEditor
{
    public class ImageInplaceEditorViewModel : ViewModelBase<ImageElement>
    {
        private readonly RenderService _RenderService;
        private Transform _EditorTransform;
        private ImageSource _Image;
        private bool _IsGeneratingSelritraImage;

        public ImageInplaceEditorViewModel(ImageElement element, RenderService renderService, IMeshModelProvider meshModelProvider,
            IReadOnlyList<CadPoint> cadEditorPoints)
            : base(element)
        {
            _RenderService = renderService;
            var meshModelRepository = new MeshModelRepository(renderService, true);
            var cadEditorAdapter = new ImageCadEditorAdapter(Model);

            CadEditorViewModel = new CadEditorViewModel(cadEditorAdapter, renderService, meshModelRepository, meshModelProvider, MessengerInstance)
            {
                Points = cadEditorPoints,
            };
            // Null when the element has no image, which makes HasImageData false.
            Image = Model.Image?.GetImageSource(Model.Transform.Size, ReportRenderOptions.Display);
            int xScale = Model.Transform.MirrorH ? -1 : 1;
            int yScale = Model.Transform.MirrorV ? -1 : 1;
            // Each mirrored axis gets scale -1; for example MirrorH alone gives (-1, 1).
            EditorTransform = new ScaleTransform(xScale, yScale, 0.5, 0.5);
        }

        public IMessenger Messenger => MessengerInstance;

        public bool IsDirty => CadEditorViewModel.IsDirty;

        public ImageSource Image
        {
            get => _Image;
            private set
            {
                // HasImageData is announced only when Image really changes.
                if (Set(ref _Image, value))
                {
                    RaisePropertyChanged(nameof(HasImageData));
                }
            }
        }

        public bool IsGeneratingSelritraImage
        {
            get => _IsGeneratingSelritraImage;
            private set => Set(ref _IsGeneratingSelritraImage, value);
        }

        public bool HasImageData => Image != null;

        public CadEditorViewModel CadEditorViewModel { get; private set; }

        public Transform EditorTransform
        {
            get => _EditorTransform;
            set => Set(ref _EditorTransform, value);
        }

        public void Initialize()
        {
            CadEditorViewModel.Initialize();
        }

        public  void PushSnapshotImageToElement()
        {
            // Does nothing when the page is disposed; an element with no page still gets a
            // snapshot.
            if (Model.Page?.IsDisposed == true)
            {
                return;
            }

            IsGeneratingSelritraImage = true;

            // Location and size are saved before ResetTrim and restored after it, so trimming is
            // cleared without moving or resizing the element.
            UnitPoint location = Model.Transform.Location;
            UnitSize size = Model.Transform.Size;
            Model.ResetTrim();
            Model.Transform.Location = location;
            Model.Transform.Size = size;

            var stream = new ChunkedMemoryStream();
            // CAD points are hidden only while rendering, so they stay out of the PNG, and are
            // shown again afterwards.
            CadEditorViewModel.DisplayCadPoints = false;
            SelritraTools.CreatePngSelritraImage(_RenderService, CadEditorViewModel.SceneViewModel, stream, SelritraType.RasterImage);
            CadEditorViewModel.DisplayCadPoints = true;
            // The rendered PNG bytes become the element's new image.
            Model.Image = MemoryEfficientImage.Create(stream.ToBuffer(), "Image.png");

            // CAD edits are applied to the element after its image has been replaced.
            CadEditorViewModel.ApplyChangesToElement();
            IsGeneratingSelritraImage = false;
        }

        public override void Cleanup()
        {
            // Setting Image to null also announces that HasImageData changed.
            Image = null;

            CadEditorViewModel?.Cleanup();
            CadEditorViewModel = null;

            base.Cleanup();
        }
    }
}
