using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Data;
using Zenlelio.WELVIREL.NGPS.Data.Assets;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element.ConnectionPoints;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.ViewModels;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.PiWeb.UI.Util;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;
using IRawDataService = Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService.IRawDataService;
using MeshModelFileFormat = Zenlelio.WELVIREL.PiWeb.Meshmodels.ModelFileFormat;
using ModelLoader = Zenlelio.WELVIREL.PiWeb.Meshmodels.ModelLoader;
using DrawingImage = System.Windows.Media.DrawingImage;
using Image = System.Windows.Controls.Image;
using Media3D = System.Windows.Media.Media3D;
using Math = System.Math;
using XmlTextReader = System.Xml.XmlTextReader;

namespace Zenlelio.WELVIREL.NGPS.Element
{
    /// <summary>An element that displays an image, a SELRITRA image or a rendered CAD model.</summary>
    [Icon(typeof(ImageElement))]
    [ToolboxVisible(true)]
    [Floaty(typeof(ImageElementFloatyView), typeof(ImageElementFloatyViewModel))]
    [I18NTooltip("Tooltip", typeof( ImageElement))]
    [I18NDescription("Description", typeof( ImageElement))]
    [PopupMenu(typeof(ImagePopupMenu), false, Position = 90)]
    [DataBindingCondition(MultiCharacteristic.MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics, true)]
    [TooltipHandler(typeof(ImageElementTooltipProvider))]
    [HandleDataTag(HandleDataTagMode.PreferCreateElements)]
    public class ImageElement : Element, ISelritraInfoProvider, IImageElement, ICadElement
    {
        #region fields

        /// <summary>The default value for the <see cref="TrimmingRect"/>.</summary>
        public static readonly Rect DefaultTrimmingRect = new Rect(0, 0, 1, 1);

        private readonly Lazy<ImageSource> _NormalFileImageSource = new Lazy<ImageSource>(() => Globals.ImageHelper.ConvertImage(Icons32.picture, true));

        private readonly Lazy<ImageSource> _CadFileImageSource = new Lazy<ImageSource>(() => Globals.ImageHelper.ConvertImage(Icons32.picture_attach, true));

        private Rect _TrimmingRect = DefaultTrimmingRect;
        private readonly IRawDataService _RawDataService;
        private readonly ICadDataProvider _CadDataProvider;
        private ImageSource _ImageSource;
        private MemoryEfficientImage _Image;
        private ElementCadData _CadData;
        private bool _KeepAspectRatio;
        private bool _KeepSize;
        private ImageAutoRotation _AutoRotation = ImageAutoRotation.None;
        private Rect? _DestinationRect;
        private CadViewConfiguration _CadViewConfiguration;
        bool mirroredImage;
        bool adjustSizeAndLocation;

        #endregion

        #region constructor

        /// <summary>
        /// Creates a new ImageElement.
        /// </summary>
        public ImageElement(IRawDataService rawDataService, ICadDataProvider cadDataProvider )
            : base(new UnitSize(30, 30, PageUnit.Mm), AllowedTransformation.Location | AllowedTransformation.Size | AllowedTransformation.Rotation | AllowedTransformation.Mirror)
        {
            this._RawDataService = rawDataService ?? throw new ArgumentNullException(nameof(rawDataService));
            this._CadDataProvider = cadDataProvider ?? throw new ArgumentNullException(nameof(cadDataProvider));
            // Connection point updates from SELRITRA images are on by default.
            UpdateSelritraConnectionPoints = true;
            // Each change to the connection points raises a change on the element.
            ConnectionPoints.Changed += ConnectionPoints_Changed;
        }

        #endregion

        #region properties

        /// <summary>
        /// Gets the description for this image,
        /// which is the name of the current image or an empty string
        /// if no image has been choosen yet.
        /// </summary>
        public override string Description
        {
            get
            {
                // The CAD model name takes precedence over the image name.
                if( CadData.HasCadData )
                    return this.CadData.MemoryEfficientCadData.Name;
                return this.Image != null ? this.Image.Name : "";
            }
        }

        /// <summary>Gets or sets whether to keep the aspect ratio.</summary>
        [I18NName("Prop.KeepAspectRatio", typeof( ImageElement))]
        [I18NDescription("KeepAspectRatio", typeof( ImageElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [System.ComponentModel.Browsable(false)]
        public virtual bool KeepAspectRatio
        {
            get
            {
                return this._KeepAspectRatio;
            }
            set
            {
                if (this.Set(ref this._KeepAspectRatio, value))
                {
                    // KeepAspectRatio and KeepSize affect the destination rectangle, so the cache
                    // is cleared on change.
                    this._DestinationRect = null;
                }
            }
        }

        /// <summary>Gets or sets whether to keep the size.</summary>
        [I18NName("Prop.KeepSize", typeof( ImageElement))]
        [I18NDescription("KeepSize", typeof( ImageElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [System.ComponentModel.Browsable(false)]
        public virtual bool KeepSize
        {
            get
            {
                return this._KeepSize;
            }
            set
            {
                if (this.Set(ref this._KeepSize, value))
                {
                    this._DestinationRect = null;
                }
            }
        }

        /// <summary>Gets or sets the automatic rotating if the image is rendered.</summary>
        [I18NName("Prop.AutoRotation", typeof( ImageElement))]
        [I18NDescription("AutoRotation", typeof( ImageElement))]
        [I18NCategory("Appearance", typeof(WellKnownCategories))]
        [System.ComponentModel.Browsable(false)]
        public virtual ImageAutoRotation AutoRotation
        {
            get
            {
                return this._AutoRotation;
            }
            set
            {
                if (this.Set(ref this._AutoRotation, value))
                {
                    this._DestinationRect = null;
                }
            }
        }

        /// <summary>Gets or sets whether to update connection points when they are modified in SELRITRA images.</summary>
        [I18NName("Prop.UpdateSelritraConnectionPoints", typeof( ImageElement))]
        [I18NDescription("UpdateSelritraConnectionPoints", typeof( ImageElement))]
        public bool UpdateSelritraConnectionPoints { get; set; }

        /// <summary>Gets or sets the properties for rendering the CAD screenshot.</summary>
        /// <remarks>
        /// In contrast to <see cref="CadViewConfiguration"/> these properties set the runtime behavior of the
        /// element, not the initial state. As a result, these properties cannot have their default values.
        /// If the properties are changed, the screenshot is updated accordingly.
        /// </remarks>
        [System.ComponentModel.Browsable( false)]
        public SceneViewConfiguration CadViewProperties { get; set; }

        /// <summary>Gets or sets the initial properties for rendering the CAD screenshot.</summary>
        /// <remarks>
        /// These properties can be initially set through the element assistant dialog and can then be changed
        /// programmatically through the user interface (e.g. switching the view coordinate system visibility).
        /// The user interface then changes the <see cref="CadViewProperties"/> which are initialized from
        /// the container's <see cref="CadViewConfiguration"/> as soon as a property is changed.
        /// </remarks>
        [System.ComponentModel.Browsable( false)]
        public CadViewConfiguration CadViewConfiguration
        {
            get
            {
                return _CadViewConfiguration ?? CadViewConfiguration.Default;
            }
            set
            {
                _CadViewConfiguration = value;
            }
        }

        /// <summary>Gets or sets a value indicating whether the view coordinate system is visible.</summary>
        [System.ComponentModel.Browsable( false)]
        public bool IsViewCoordinateSystemVisible
        {
            get
            {
                return ( CadViewProperties ?? SceneViewConfiguration.Default).IsViewCoordinateSystemVisible;
            }
            set
            {
                // No change means no re-render.
                if( value == IsViewCoordinateSystemVisible)
                    return;
                var p = CadViewProperties ?? SceneViewConfiguration.Default;
                CadViewProperties = new SceneViewConfiguration( p.AntialiasingActivated, p.IsCoordinateSystemVisible, value,
                    p.IsRotationCenterVisible);
                // Default settings are stored as null so they are not serialized.
                if( CadViewProperties == SceneViewConfiguration.Default) // Reset it to null, so it won't be serialized.
                    CadViewProperties = null;
                // As written, the SELRITRA image is re-rendered only when there is no CAD data, and
                // UpdateSelritraImage returns at once in that case.
                if( !CadData.HasCadData) // Don't recreate mesh selritra image.
                    UpdateSelritraImage( false, false);
            }
        }

        /// <summary>Gets or sets the screenshot camera state.</summary>
        [System.ComponentModel.Browsable( false)]
        internal CameraState CadCameraState { get; set; }

        /// <summary>Gets or sets the initial camera state for the screenshot.</summary>
        [System.ComponentModel.Browsable( false)]
        internal CameraState CadHomeCameraState { get; set; }

        /// <summary>Gets or sets the initial rotation center for the screenshot.</summary>
        [System.ComponentModel.Browsable( false)]
        internal Position3? CadHomeRotationCenter { get; set; }

        /// <summary>Gets or sets the screenshot rotation center.</summary>
        [System.ComponentModel.Browsable( false)]
        internal Position3? CadRotationCenter { get; set; }

        [System.ComponentModel.Browsable( false)]
        public UnitPoint UntrimmedLocation
        {
            get
            {
                // The untrimmed rectangle ignores mirroring, unlike ResetTrim.
                var r = UntrimRectangle( new Rect( Transform.Location.AsMm, Transform.Size.AsMm), TrimmingRect, false, false);
                return new UnitPoint( r.Location, PageUnit.Mm);
            }
        }

        [System.ComponentModel.Browsable( false)]
        public UnitSize UntrimmedSize
        {
            get
            {
                var r = UntrimRectangle( new Rect( Transform.Location.AsMm, Transform.Size.AsMm), TrimmingRect, false, false);
                return new UnitSize( r.Size, PageUnit.Mm);
            }
        }

        /// <summary>
        /// Gets the image location as it should be saved to XML if the input is an SELRITRA image.
        /// This location is always displayed in the property grid.
        /// </summary>
        [System.ComponentModel.Browsable( false)]
        public UnitPoint SelritraLocation
        {
            get
            {
                // Without trimming the position is where the image is actually drawn, which
                // differs from the element when aspect ratio or rotation shrink it; with trimming
                // it is the full untrimmed image.
                return TrimmingRect == DefaultTrimmingRect ?
                    new UnitPoint( DestinationRect.Left + Transform.Location.AsMm.X, DestinationRect.Top + Transform.Location.AsMm.Y, PageUnit.Mm) :
                    UntrimmedLocation;
            }
        }

        /// <summary>
        /// Gets the image size as it should be saved to XML if the input is an SELRITRA image.
        /// This size is always displayed in the property grid.
        /// </summary>
        [System.ComponentModel.Browsable( false)]
        public UnitSize SelritraSize
        {
            get
            {
                return TrimmingRect == DefaultTrimmingRect ? new UnitSize( DestinationRect.Size, PageUnit.Mm) :
                    UntrimmedSize;
            }
        }

        /// <summary>Gets the rectangle where the image is drawn.</summary>
        /// <remarks>
        /// The trimmed image is always drawn to fill the destination rectangle completely.
        /// </remarks>
        [System.ComponentModel.Browsable( false)]
        public Rect DestinationRect
        {
            get
            {
                // The destination rectangle is computed lazily and cached; every setter that
                // affects it resets the cache to null.
                if( _DestinationRect == null)
                    _DestinationRect = CalcDestinationRect();
                return _DestinationRect.Value;
            }
        }

        /// <summary>Gets or sets the trimming rectangle.</summary>
        /// <remarks>
        /// The trimming rectangle is provided in ratio to the image size. That means that it is independent
        /// of the image resolution.
        /// </remarks>
        [System.ComponentModel.Browsable( false)]
        [System.ComponentModel.TypeConverter( typeof( RectangleFConverter))]
        public Rect TrimmingRect
        {
            get
            {
                return _TrimmingRect;
            }
            set
            {
                // Invalid rectangles are clamped into image bounds before storing.
                value = ValidateTrimmingRect( value);
                if( Set( ref _TrimmingRect, value))
                {
                    _DestinationRect = null;
                }
            }
        }

        /// <summary>The source of the image.</summary>
        [I18NName("Prop.ImageSourceType", typeof( ImageElement))]
        [I18NDescription("ImageSourceType", typeof( ImageElement))]
        [I18NCategory("General", typeof(WellKnownCategories))]
        [EditorProperty(PresenterType=typeof(ReadonlyPropertyViewModel))]
        [EnumPropertyMetadata(ResourceType = typeof(ImageSourceType))]
        public ImageSourceType ImageSourceType
        {
            get
            {
                // CAD data wins over SELRITRA data, since a CAD render is itself a SELRITRA image.
                var result = ImageSourceType.Image;
                if (this.CadData.HasCadData)
                {
                    result = ImageSourceType.CadModel;
                }
                else if (this.HasSelritraInfo)
                {
                    result = ImageSourceType.SelritraImage;
                }
                return result;
            }
        }

		#endregion

		#region serialization properties

		/// <summary>
		/// Whether the image shall be serialized with the document or not.
		/// </summary>
		[System.ComponentModel.Browsable( false)]
        protected virtual bool ImageSerializationEnabled
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region ISelritraInfoProvider Member

	    /// <summary>
	    /// Gets the selritra meta info.
	    /// </summary>
	    public SELRITRA SelritraInfo => this.Image?.Selritra;

	    #endregion end ISelritraInfoProvider Member

        #region properties 4 ImageConfigurator
        /// <summary>The image data.</summary>
        /// <remarks>
        /// This property is deprecated. Use Image instead.
        /// </remarks>
        public ImageSource ImageSource
        {
            get
            {
                return _ImageSource;
            }
            set
            {
                // Assigning the deprecated ImageSource clears Image, and unless KeepSize is set
                // resets crop and mirroring and restores the aspect ratio.
                if (Equals(value, _ImageSource))
            		return;
                _ImageSource = value;
                _Image = null;
                _DestinationRect = null;
                if( !KeepSize)
                {
                    _TrimmingRect = DefaultTrimmingRect;
                    Transform.MirrorH = Transform.MirrorV = false;
                    RestoreOriginalAspectRatio();
                }
                OnChanged();
            }
        }

        /// <summary>
        /// Calculates the aspect ratio of the current image.
        /// </summary>
        public double OriginalAspectRatio
        {
            get
            {
                // Without an image the ratio is 1; an image of zero height gives 0.
                if( Image == null && ImageSource == null)
                    return 1;
                var image = ImageSource ?? this.Image.GetImageSource( Transform.Size, ReportRenderOptions.Display);
                return image.Height > 0 ? image.Width / image.Height : 0;  // BMP-TIFF-ImageSource: We do not know the rendering resolution
            }
        }
        #endregion 

		#region overrides

		/// <summary>
		/// Returns whether the object has no subobjects.
		/// </summary>
		public override bool NeedBorder
		{
			// A border is needed only while nothing is shown.
			get { return base.NeedBorder && Image == null && ImageSource == null; } 
		}

		public void LoadImage(string filename, Notifier notifier = null)
		{
			// Loading a plain image discards any CAD data.
			Image = ImageCompressor.GetCompressedImage(filename);
			SetCadData( null);
			SelritraHelper.SetSelritraLineTarget( this);
		}

        /// <summary>
        /// Load an image or a CAD file.
        /// </summary>
        /// <param name="filename">Path to image or CAD file.</param>
        /// <param name="notifier">Notification object for a progress bar or null.</param>
        public void LoadFile(string filename, Notifier notifier = null)
        {
            // Files whose format ModelLoader does not recognise are treated as images.
            if (ModelLoader.GetModelFileFormat( filename) == MeshModelFileFormat.Unknown)
            {
                LoadImage(filename, notifier);
                return;
            }
            try
            {
                var meshModel = ModelLoader.LoadModel( filename, notifier, true);
                var metaDataName = Path.ChangeExtension( Path.GetFileName(filename), ".meshModel");
                if (meshModel != null)
                    SetCadData( MemoryEfficientCadData.Create( meshModel, metaDataName));
                else
                    _Log.WarnFormat("Error loading cad model '{0}'", filename);
            }
            catch (Exception e)
            {
                _Log.Error("Error loading cad model '" + filename + "'", e);
            }
            SelritraHelper.SetSelritraLineTarget( this);
        }

        /// <summary>
        /// Reset the trim rectangle to the default and resize the image so that it seems completely unchanged 
        /// (untrim image).
        /// </summary>
        public void ResetTrim()
        {
            // Mirroring is honoured so the restored rectangle surrounds the visible crop
            // correctly.
            var untrimmedRect = UntrimRectangle( new Rect( Transform.Location.AsMm, Transform.Size.AsMm), TrimmingRect, Transform.MirrorH, Transform.MirrorV);
            _TrimmingRect = DefaultTrimmingRect;
            Transform.Size = new UnitSize( untrimmedRect.Size, PageUnit.Mm);
            Transform.Location = new UnitPoint(untrimmedRect.Location, PageUnit.Mm);
            // The field is set directly, bypassing validation and the notification of the
            // property, hence the explicit change event.
            OnChanged("TrimmingRect");
        }

        /// <summary>
        /// Calculates the rectangle of the image having the original aspect ratio
        /// which is less or equal to the current element size.
        /// </summary>
        /// <returns>The calculated rectangle having the original aspect ratio or the current element size.</returns>
        public UnitSize CalcSizeForOriginalAspectRatio()
        {
            if (Image == null && ImageSource == null)
                return Transform.Size;

            var image = ImageSource ?? this.Image.GetImageSource( Transform.Size, ReportRenderOptions.Display);  // BMP-TIFF-ImageSource: We do not know the rendering resolution

            // Uses the trimmed image ratio, so a cropped image keeps the crop's proportions.
            var trimmedRect = TrimRectangle( new Rect( 0, 0, image.Width, image.Height), TrimmingRect);
            if (trimmedRect.Width.IsEqualTo(0) || trimmedRect.Height.IsEqualTo(0))
                return Transform.Size;

            var aspectRatio = trimmedRect.Width / trimmedRect.Height;
            // Both sides are at least MinElementSize before fitting.
            var newWidth    = Math.Max(MinElementSize.AsMm, this.Transform.Size.AsMm.Width);
            var newHeight   = Math.Max(MinElementSize.AsMm, this.Transform.Size.AsMm.Height);

            // The element is wider than the image: width is shrunk to match the height unless that
            // would fall below the minimum, in which case height grows instead. Example: 100 x 50
            // at ratio 1 gives 50 x 50.
            if (newWidth / newHeight > aspectRatio)
            {
                var widthOfHeight = newHeight * aspectRatio;
                if (widthOfHeight >= MinElementSize.AsMm)
                    newWidth = widthOfHeight;
                else
                    newHeight = newWidth / aspectRatio;
            }
            else
            {
                var heightOfWidth = newWidth / aspectRatio;
                if (heightOfWidth >= MinElementSize.AsMm)
                    newHeight = heightOfWidth;
                else
                    newWidth = newHeight * aspectRatio;
            }

            return new UnitSize( newWidth, newHeight, PageUnit.Mm);
        }

        /// <summary>
        /// Resize the image element to the size having the original aspect ratio.
        /// That means that the image is not stretched. It is resized until width
        /// or height of the image have matched the element size.
        /// </summary>
        public void RestoreOriginalAspectRatio()
        {
            var newSize = CalcSizeForOriginalAspectRatio();
            // No change event when the size already fits.
            if (newSize == this.Transform.Size)
                return;
            this.Transform.Size = newSize;
            OnChanged("");
        }
        #endregion

        #region event handlers

        private void ConnectionPoints_Changed(object sender, EventArgs e)
        {
            OnChanged("ConnectionPoints");
        }

        #endregion

        /// <inheritdoc/>
        protected override void DoUpdateData()
		{
			base.DoUpdateData();

			// SELRITRA lines are refreshed on data updates only in design mode; Prepare refreshes them
			// always.
			if (DesignMode)
			{
				SelritraHelper.UpdateSelritraLines( this, _CadDataProvider);
			} 
		}

        public override void Prepare()
        {
            base.Prepare();

            SelritraHelper.UpdateSelritraLines( this, _CadDataProvider );
        }

        /// <summary>
        /// Converts a world point to UV in 0..1 image ratios. The SELRITRA matrix yields -1..1 with Y
        /// pointing up, so Y is negated and the range shifted: r=(-1,1) gives UV (0,0), top left.
        /// </summary>
        public Point XYZToUV( Media3D.Point3D val)
        {
            // Both mirror flags negate Y, so with both set they cancel each other out.
            if( Transform.MirrorH)
                val.Y = -val.Y;
            if( Transform.MirrorV)
                val.Y = -val.Y;
            var r = val * SelritraMatrix;
            r.Y = -r.Y;
            return new Point( .5 * ( r.X + 1), .5 * ( r.Y + 1));
        }

        #region cad methods

        /// <summary>Calculates the image location that corresponds to the given 3d point, if located visible.</summary>
        UnitPoint? SelritraTransform( Media3D.Point3D position, Point transformLocation, Point selritraLocation, Size selritraSize, bool ignoreVisibilityCheck)
        {
            return SelritraTransform( position, null, transformLocation, selritraLocation, selritraSize, ignoreVisibilityCheck).Item1;
        }

        /// <summary>Calculates the image location and direction that corresponds to the given 3d point
        /// and direction, if located visiblewithin the trimming rect.</summary>
        /// <remarks>
        /// The point transformation is only performed if the result is visible. The location is
        /// the corresponding image location and - if necessary - a modified location to account
        /// for <see cref="Location"/>, <see cref="Size"/> and <see cref="SelritraLocation"/>.
        /// The direction does not depend on the image size and does not require any modifications.
        /// If there is no visibility check (<paramref name="ignoreVisibilityCheck"/>), then the
        /// the image point shall be located left of the viewport (left of the image).
        /// </remarks>
        /// <param name="position">The 3D point for transformation. Can be null.</param>
        /// <param name="direction">The 3D direction for transformation. Can be null.</param>
        /// <param name="transformLocation">The <see cref="Transform.Location"/></param>
        /// <param name="selritraLocation">The <see cref="SelritraLocation"/></param>
        /// <param name="selritraSize">The <see cref="SelritraSize"/></param>
        /// <param name="ignoreVisibilityCheck">If point shall be checked if it is visible within element size.</param>
        Tuple<UnitPoint?, Vector?> SelritraTransform( Media3D.Point3D? position, Media3D.Vector3D? direction,
            Point transformLocation, Point selritraLocation, Size selritraSize, bool ignoreVisibilityCheck)
        {
            // Nothing to transform yields two nulls.
            if( !position.HasValue && !direction.HasValue)
                return new Tuple<UnitPoint?, Vector?>( null, null);
            Media3D.Matrix3D matrix = SelritraMatrix;
            // An identity matrix means there is no image or no SELRITRA transform, so no mapping is
            // possible.
            if (matrix.IsIdentity)
                return new Tuple<UnitPoint?, Vector?>( null, null);

            // Was: Only mirroring Vertical, not horizontal
            // After 7.2: Now also mirroring horizontal
            // UV-Position
            UnitPoint? imagePosition = null;
            Vector? imageDirection = null;

            if( direction.HasValue)
            {
                var unalignedDirection = direction.Value;

                if( Transform.MirrorH) // Mirror horizontal
                    unalignedDirection.Y = -unalignedDirection.Y;
                if( Transform.MirrorV) // Mirror vertical
                    unalignedDirection.Y = -unalignedDirection.Y;

                var uvDirection = unalignedDirection * matrix;
                uvDirection.Y = -uvDirection.Y; // direction.Y in selritra screenshots are inversed (-1 -> 0 -> 1 ==> top -> middle -> bottom)

                // A direction spans half the image per matrix unit because the -1..1 range covers
                // the full width; no location offset applies to directions.
                var x = uvDirection.X * 0.5 * selritraSize.Width;
                var y = uvDirection.Y * 0.5 * selritraSize.Height;

                imageDirection = new Vector( x, y);
            }

            if( position.HasValue)
            {
                var uvPosition = XYZToUV( position.Value);

                // Without the visibility check points outside the crop are still mapped, landing
                // outside the element.
                if( ignoreVisibilityCheck || TrimmingRect.Contains( uvPosition))
                    imagePosition = new UnitPoint( uvPosition.X * selritraSize.Width + selritraLocation.X - transformLocation.X,
                        uvPosition.Y * selritraSize.Height + selritraLocation.Y - transformLocation.Y, PageUnit.Mm);
            }

            return new Tuple<UnitPoint?, Vector?>( imagePosition, imageDirection);
        }

        /// <summary>Update mesh selritra image with partially modified cad data.</summary>
        /// <param name="isUpdate">If current image and camera state shall be used.</param>
        /// <param name="fitScene">If image shall be sized in order to fit the scene.</param>
        void UpdateSelritraImage( bool isUpdate, bool fitScene)
        {
            // Rendering needs both CAD data and a render service; without either the current image
            // is left as is.
            if( !CadData.HasCadData || RenderServiceProvider.Provider.RenderService == null)
                return;
            var memory = new ChunkedMemoryStream();
            var cameraState = CreateSelritraImage( CadData.MemoryEfficientCadData.GetMeshModel(),
                SelritraTools.GetScreenShotSize(OriginalAspectRatio), memory, isUpdate, fitScene);
            var image = MemoryEfficientImage.CreateInterned( new HashedMemoryBuffer( memory.ToBuffer()),
                Path.ChangeExtension( CadData.MemoryEfficientCadData.Name, ".png"));
            // Only a fitted scene produces a new camera state worth storing; an update reuses the
            // existing one.
            if( fitScene)
                CadCameraState = cameraState;
            Image = image;
        }

        /// <summary>Creates mesh model selritra image with given cad data.</summary>
        CameraState CreateSelritraImage( Zenlelio.WELVIREL.PiWeb.MeshModel.MeshModel meshModel, System.Drawing.Size imageSize,
            System.IO.Stream imageStream, bool isUpdate, bool fitScene)
        {
            var renderService = RenderServiceProvider.Provider.RenderService;
            // Using dispose to make sure, the view model is correctly unregistered.
            using (var meshModelRepository = new MeshModelRepository( renderService, false))
            {
                using (var sceneView = new SceneViewModel( renderService))
                {
                    sceneView.RegisterSceneBranches( meshModelRepository.SceneNodes);

                    var models = meshModelRepository.AddModels( meshModel.Parts, CadData.CadModelProperties, true).ToArray();
                    // Per-model colours are applied directly only in the simple case of one stored
                    // property entry and one loaded model.
                    if( isUpdate && CadData.CadModelProperties != null && CadData.CadModelProperties.Count == 1 &&
                        models.Length == 1)
                    {
                        var modelViewModel = models[ 0];
                        var properties = CadData.CadModelProperties.First().Value;
                        modelViewModel.Color = properties.Color;
                        modelViewModel.AppearanceOpacity = properties.Opacity;
                        modelViewModel.EdgeColor = properties.EdgeColor;
                    }

                    var cameraState = sceneView.ApplyViewConfiguration( CadCameraState, CadRotationCenter, fitScene,
                        CadViewProperties, SimpleXTools.Convert( Colors.Transparent));
                    meshModelRepository.ApplyCadViewConfiguration( CadViewConfiguration);
                    // Antialiasing is enabled only for an opaque scene.
                    sceneView.AntialiasingActivated = sceneView.IsOpaque();
                    SelritraTools.CreatePngSelritraImage( renderService, sceneView, imageStream, imageSize, SelritraType.Screenshot);
                    return cameraState;
                }
            }
        }

        #endregion

        /// <inheritdoc/>
        protected override void OnChanged([CallerMemberName] string propertyName = null)
        {
            // A size change invalidates the cached destination rectangle, since it depends on the
            // element size.
            if (propertyName == "Size")
            {
                _DestinationRect = null;
            }
            base.OnChanged(propertyName);
        }

        /// <inheritdoc/>
        protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
        {
            if (Image == null && ImageSource == null)
            {
                if (this.DesignMode)
                {
                    this.RenderIcon( dc, this.CadData.HasCadData ? this._CadFileImageSource.Value : this._NormalFileImageSource.Value);
                }

                return;
            }

            // ImageSource takes precedence over Image when both could be present.
            var image = ImageSource ?? this.Image.GetImageSource( Transform.Size, renderOptions);

            double trimmedRatio;
            // Bitmaps use pixel dimensions; other sources are converted from device-independent
            // units to millimetres with the horizontal DPI for both axes. Only the ratio is used,
            // so the unit does not matter as long as both axes share it.
            if( image is BitmapSource)
            {
                var bitmapSource = (BitmapSource) image;
                var trimmedRect = TrimRectangle( new Rect(new Size(bitmapSource.PixelWidth, bitmapSource.PixelHeight)), TrimmingRect);
                trimmedRatio = trimmedRect.Width / trimmedRect.Height;
            }
            else
            {
                var trimmedRect = TrimRectangle( new Rect(new Size(image.Width / Globals.Globals.DpiX * 25.4, image.Height / Globals.Globals.DpiX * 25.4)), TrimmingRect);
                trimmedRatio = trimmedRect.Width / trimmedRect.Height;
            }

            var transformGroup = new TransformGroup();
            var sizeRatio      = Transform.Size.Width / Transform.Size.Height;

            // Auto-rotation applies only when image and element differ in orientation, one
            // landscape and one portrait; a square on either side never rotates. This must match
            // the same test in CalcDestinationRect.
            if (AutoRotation != ImageAutoRotation.None)
            {
                if ((trimmedRatio > 1 && sizeRatio < 1) ||
                    (trimmedRatio < 1 && sizeRatio > 1))
                {
                    if (AutoRotation == ImageAutoRotation.Left)
                    {
                        // Rotation is about the element centre; Left is 270 degrees, Right 90.
                        transformGroup.Children.Add(new RotateTransform(270, Transform.Size.AsMm.Width / 2,
                                                                        Transform.Size.AsMm.Height / 2));
                    }
                    else if (AutoRotation == ImageAutoRotation.Right)
                    {
                        transformGroup.Children.Add(new RotateTransform(90, Transform.Size.AsMm.Width / 2,
                                                                        Transform.Size.AsMm.Height / 2));
                    }
                }
            }

            dc.PushTransform(transformGroup);

            // Untrimmed vector drawings are drawn as drawings scaled from their own bounds, which
            // can differ from the image size; other sources are simply stretched into the
            // rectangle.
            if (TrimmingRect == DefaultTrimmingRect)
            {
                var drawingImage = image as DrawingImage;
                if (drawingImage != null)
                {
                    var drawing = drawingImage.Drawing;
                    var drawingBounds = drawing.Bounds;
                    var matrix = Matrix.Identity;
                    matrix.Translate(-drawingBounds.X, -drawingBounds.Y);
                    matrix.Scale(DestinationRect.Width / drawingBounds.Width, DestinationRect.Height / drawingBounds.Height);
                    dc.PushTransform(new MatrixTransform(matrix));
                    dc.DrawDrawing(drawing);
                    dc.Pop();
                }
                else
                {
                    dc.DrawImage(image, DestinationRect);
                }
            }
            else
            {
                // Cropping: clip to the destination, scale by 1/trim size and shift by the trim
                // origin. Example: trim X=0.25, Width=0.5 on a 40 mm rectangle draws the image 80
                // mm wide starting at -20 mm, showing its middle half.
                dc.PushClip(new RectangleGeometry(this.DestinationRect));
                dc.PushTransform(new ScaleTransform(1 / TrimmingRect.Width, 1 / TrimmingRect.Height));
                dc.DrawImage(image, new Rect(-this.DestinationRect.Width * TrimmingRect.X,
                                             -this.DestinationRect.Height * TrimmingRect.Y,
                                             this.DestinationRect.Width,
                                             this.DestinationRect.Height));
                // Pops the scale and clip; the final Pop removes the rotation group pushed
                // unconditionally above.
                dc.Pop();
                dc.Pop();
            }

            dc.Pop();
        }

        protected override ModificationHelper InitializeModificationHelper()
        {
            // The modification helper receives a mesh provider bound to this element's page.
            var meshModelDataModifier = new QdbMeshModelProvider( this._RawDataService, this.Page);
            return new ImageModificationHelper( this, this._CadDataProvider, meshModelDataModifier);
        }

        #region methods to support calculations

        /// <summary>
        /// Without an image the destination is empty. The result is relative to the element origin,
        /// in millimetres.
        /// </summary>
        Rect CalcDestinationRect()
        {
            if( Image == null && ImageSource == null)
                return new Rect();

            var elementRect = new Rect( Transform.Size.AsMm);
            var elementRatio = elementRect.Width / elementRect.Height;

            var image = ImageSource ?? this.Image.GetImageSource( Transform.Size, ReportRenderOptions.Display);  // BMP-TIFF-ImageSource: We do not know the rendering resolution

            double trimmedRatio;
            if( image is BitmapSource)
            {
                var bitmapSource = (BitmapSource) image;
                var trimmedRect = TrimRectangle( new Rect(new Size(bitmapSource.PixelWidth, bitmapSource.PixelHeight)), TrimmingRect);
                trimmedRatio = trimmedRect.Width / trimmedRect.Height;
            }
            else
            {
                var trimmedRect = TrimRectangle( new Rect(new Size(image.Width / Globals.Globals.DpiX * 25.4, image.Height / Globals.Globals.DpiX * 25.4)), TrimmingRect);
                trimmedRatio = trimmedRect.Width / trimmedRect.Height;
            }

            var transformGroup = new TransformGroup();
            var rotationApplied = false;

            if (AutoRotation != ImageAutoRotation.None)
            {
                if ((trimmedRatio > 1 && elementRatio < 1) ||
                    (trimmedRatio < 1 && elementRatio > 1))
                {
                    if (AutoRotation == ImageAutoRotation.Left)
                    {
                        transformGroup.Children.Add(new RotateTransform(270, Transform.Size.AsMm.Width / 2,
                                                                        Transform.Size.AsMm.Height / 2));
                    }
                    else if (AutoRotation == ImageAutoRotation.Right)
                    {
                        transformGroup.Children.Add(new RotateTransform(90, Transform.Size.AsMm.Width / 2,
                                                                        Transform.Size.AsMm.Height / 2));
                    }

                    // After rotation the corners swap, so the rotated rectangle is rebuilt from
                    // the two transformed corners, giving width and height exchanged.
                    var rotated = new [] { transformGroup.Transform( elementRect.Location), transformGroup.Transform(new Point(elementRect.Right, elementRect.Bottom))};
                    if (AutoRotation == ImageAutoRotation.Left)
                    {
                        elementRect = new Rect(rotated[0].X, rotated[1].Y, rotated[1].X - rotated[0].X, rotated[0].Y - rotated[1].Y);
                    }
                    else if (AutoRotation == ImageAutoRotation.Right)
                    {
                        elementRect = new Rect(rotated[1].X, rotated[0].Y, rotated[0].X - rotated[1].X, rotated[1].Y - rotated[0].Y);
                    }
                    rotationApplied = true;
                }
            }

            if( KeepAspectRatio)
                elementRect = AdjustRectangle( elementRect, trimmedRatio, rotationApplied);

            return elementRect;
        }

        /// <summary>Adjusts the dimensions of a given rectangle to the specified aspect ratio.</summary>
        public static Rect AdjustRectangle( Rect rect, double aspectRatio, bool rotated=false)
        {
            // Fits the largest rectangle of the given ratio into rect, centred. Example: 100 x 50
            // with ratio 1 gives 50 x 50 at (25, 0). The location ignores rect's own origin.
            var targetSize = rect.Width / rect.Height > aspectRatio ?
                new Size( rect.Height * aspectRatio, rect.Height) :
                new Size( rect.Width, rect.Width / aspectRatio);
            var location = !rotated ?
                new Point( (rect.Width - targetSize.Width) / 2, (rect.Height - targetSize.Height) / 2) :
                new Point( (rect.Height - targetSize.Width) / 2, (rect.Width - targetSize.Height) / 2);
            return new Rect( location, targetSize);
        }

        /// <summary>Forces trimming rectangle to be inside image bounds.</summary>
        public static Rect ValidateTrimmingRect( Rect trimmingRect)
        {
            // Clamps each edge into 0..1 and keeps right >= left and bottom >= top, so the result
            // may have zero width or height but never negative.
            var left   = Math.Max(  0, Math.Min( 1,     trimmingRect.Left));
            var top    = Math.Max(  0, Math.Min( 1,     trimmingRect.Top));
            var right  = Math.Min( 1,  Math.Max( left,  trimmingRect.Right));
            var bottom = Math.Min( 1,  Math.Max( top,   trimmingRect.Bottom));
            return new Rect( left, top, right - left, bottom - top);
        }

        /// <summary>Applies trimming rectangle to the image source rectangle.</summary>
        public static Rect TrimRectangle( Rect srcRect, Rect trimmingRect)
        {
            // Example: a 200 x 100 source with trim (0.1,0.2,0.5,0.5) gives (20,20,100,50).
            var trimmedLeft   = srcRect.Left + srcRect.Width  * trimmingRect.Left;
            var trimmedTop    = srcRect.Top  + srcRect.Height * trimmingRect.Top;
            var trimmedRight  = srcRect.Left + srcRect.Width  * trimmingRect.Right;
            var trimmedBottom = srcRect.Top  + srcRect.Height * trimmingRect.Bottom;
            return new Rect( trimmedLeft, trimmedTop, trimmedRight - trimmedLeft, trimmedBottom - trimmedTop);
        }

        /// <summary>Given element and trim rectangle, calculates untrimmed rectangle.</summary>
        public static Rect UntrimRectangle( Rect destRect, Rect trimmingRect, bool mirrorH=false, bool mirrorV=false)
        {
            trimmingRect = MirrorTrimmingRectangle( trimmingRect, mirrorH, mirrorV);
            // Inverse of TrimRectangle; a zero-sized trim yields a zero size instead of dividing
            // by zero.
            var width  = trimmingRect.Width  > 0 ? destRect.Width  / trimmingRect.Width  : 0;
            var height = trimmingRect.Height > 0 ? destRect.Height / trimmingRect.Height : 0;
            var x = destRect.X - width  * trimmingRect.X;
            var y = destRect.Y - height * trimmingRect.Y;
            return new Rect( x, y, width, height);
        }

        /// <summary>Reverses trimming rectangle, e.g. left-top corner becomes right-bottom corner.</summary>
        public static Rect MirrorTrimmingRectangle( Rect trimmingRect, bool mirrorH, bool mirrorV)
        {
            if( mirrorH)
                trimmingRect = new Rect( 1 - trimmingRect.Right, trimmingRect.Y, trimmingRect.Width, trimmingRect.Height);
            if( mirrorV)
                trimmingRect = new Rect( trimmingRect.X, 1 - trimmingRect.Bottom, trimmingRect.Width, trimmingRect.Height);
            return trimmingRect;
        }
        #endregion

        #region serialization

        /// <inheritdoc/>
        public override void AdjustProperties( DescriptorCollection<PropertyDescriptor> propertyDescriptors)
        {
            base.AdjustProperties( propertyDescriptors);
            // The source type is placed first in the property grid and the raw image descriptor is
            // hidden.
            propertyDescriptors[ "ImageSourceType"].EditorProperties.Position = 1;
            propertyDescriptors.Remove( "Image");

            // Image Element does not allow changing type; PropertyGrid UI now allows changing type for the expression editor and command editor
            if (this.GetType() != typeof(ImageElement))
            {
                propertyDescriptors.Remove("ImageSourceType");
            }
        }

        /// <inheritdoc/>
        public override void Serialize( IWritableNode node)
        {
            base.Serialize( node);

            // Written first so that a reader applying the trim later finds it regardless of the
            // order of image and CAD nodes.
            node.WriteStringElement("TrimmingRect", new RectangleFConverter().ConvertToInvariantString(TrimmingRect.ConvertRect()));
            node.WriteBooleanElement( "KeepAspectRatio", KeepAspectRatio);
            node.WriteBooleanElement( "KeepSize", KeepSize);
            node.WriteEnumElement("AutoRotation", AutoRotation);

            if( ImageSerializationEnabled && Image != null)
            {
                node.PushNode( "Image");
                // The image is recompressed before writing and the compressed result replaces the
                // current image, so saving can change the stored image.
                Image = ImageCompressor.GetCompressedImage(Image);
                node.WriteRawData( Image, Image.Name, true, delegate( Stream s, MemoryEfficientImage i) { i.SerializedImage.WriteToStream( s); } ,
                    true, Image.MD5, true, Image.Length);
                node.PopNode();
            }

            // CAD data is always written, even when empty; the CAD state nodes below are written
            // only when set, so a missing node means null on load.
            node.PushNode( "ElementCadData");
            CadData.Serialize( node);
            node.PopNode();

            if( CadCameraState != null)
            {
                node.PushNode( "CadCameraState");
                SerializationHelpers.Serialize( node, CadCameraState);
                node.PopNode();
            }

            if( CadRotationCenter != null)
            {
                node.PushNode( "CadRotationCenter");
                SerializationHelpers.Serialize( node, CadRotationCenter.Value);
                node.PopNode();
            }

            if( CadHomeCameraState != null)
            {
                node.PushNode( "CadHomeCameraState");
                SerializationHelpers.Serialize( node, CadHomeCameraState);
                node.PopNode();
            }

            if( CadHomeRotationCenter != null)
            {
                node.PushNode( "CadHomeRotationCenter");
                SerializationHelpers.Serialize( node, CadHomeRotationCenter.Value);
                node.PopNode();
            }

            if( CadViewProperties != null)
            {
                node.PushNode( "CadViewProperties");
                SerializationHelpers.Serialize( node, CadViewProperties);
                node.PopNode();
            }

            // The backing field is tested rather than the property, because the property falls
            // back to the default configuration and would always be written.
            if( _CadViewConfiguration != null)
            {
                node.PushNode( "CadViewConfiguration");
                SerializationHelpers.Serialize( node, _CadViewConfiguration);
                node.PopNode();
            }

            node.WriteBooleanElement( "IsSelritraLineTarget", IsSelritraLineTarget);
        }

        /// <inheritdoc/>
        public override bool Deserialize( IReadableNode node)
        {
            // Only major, minor and build are compared; a missing build (-1) is clamped to 0 so
            // that e.g. 2.6 counts as 2.6.0 and falls inside the 2.6.1..2.8.0 window check below
            // only when the build is at least 1.
            var version = new Version( node.Version.Major, node.Version.Minor, Math.Max(0, node.Version.Build));

            // Files written by versions from 2.6.1 up to but not including 2.8.0 stored the
            // untrimmed size and location, so EndDeserialization shrinks them to the trimmed
            // rectangle. The flag is only ever raised here, never lowered, because this method
            // runs once per child node.
            if( !adjustSizeAndLocation && version >= new Version( 2, 6, 1) && version < new Version( 2, 8, 0))
                adjustSizeAndLocation = true;

            if (base.Deserialize(node))
                return true;

            bool result = true;
            switch (node.Name)
            {
                case "KeepAspectRatio":
                    this._KeepAspectRatio = node.ReadBooleanElement();
                    break;
                case "KeepSize":
                    this._KeepSize = node.ReadBooleanElement();
                    break;

                case "AutoRotation":
                    this._AutoRotation = node.ReadEnumElement<ImageAutoRotation>();
                    break;

                case "TrimmingRect":
                    // Read straight into the field, so ValidateTrimmingRect is not applied to
                    // stored values.
                    _TrimmingRect = node.ReadStringElement().ParseRect();
                    break;

                case "SelritraMirror":
                    mirroredImage = true;
                    // Records that the image pixels themselves must be flipped in
                    // EndDeserialization, in addition to setting the transform mirror.
                    Transform.MirrorH = node.ReadBooleanElement();
                    break;
                case "MirrorHorizontal":
                    Transform.MirrorH = node.ReadBooleanElement();
                    break;
                case "MirrorVertical":
                    Transform.MirrorV = node.ReadBooleanElement();
                    break;
                case "UpdateSelritraConnectionPoints":
                    UpdateSelritraConnectionPoints = node.ReadBooleanElement();
                    break;

                case "RawImage": // dead XML node, still there for backwards compatibility
                case "Image":
                    // "RawImage" and "Image" share one reader. The image is assigned to the field,
                    // not the property, so size, trimming and SELRITRA notifications are not triggered
                    // while loading.
                    _Image = node.ReadRawData<MemoryEfficientImage>(e => MemoryEfficientImage.CreateInterned( e.GetSerializedObjectBuffer(), e.Name));
                    break;

                case "CadMesh":
                    // The legacy CAD nodes each require UpdateLegacyProperties after assignment to
                    // keep ElementCadData consistent.
                    CadData.MemoryEfficientCadData = MemoryEfficientCadData.Deserialize( node);
                    CadData.UpdateLegacyProperties();
                    break;

                case "CadModelProperties":
                    CadData.CadModelProperties = SerializationHelpers.Deserialize<Dictionary<Guid,MeshModelProperties>>(node);
                    CadData.UpdateLegacyProperties();
                    break;

                case "ElementCadData": // The ElementCadData node supersedes all Cad... nodes of former release versions.
                    CadData.Deserialize( node);
                    break;

                case "CadCameraState":
                    CadCameraState = SerializationHelpers.Deserialize<CameraState>( node);
                    break;
                case "CadHomeCameraState":
                    CadHomeCameraState = SerializationHelpers.Deserialize<CameraState>( node);
                    break;
                case "CadHomeRotationCenter":
                    CadHomeRotationCenter = SerializationHelpers.Deserialize<Position3>( node);
                    break;
                case "CadRotationCenter":
                    CadRotationCenter = SerializationHelpers.Deserialize<Position3>( node);
                    break;
                case "CadViewProperties":
                    CadViewProperties = SerializationHelpers.Deserialize<SceneViewConfiguration>( node);
                    break;
                case "CadViewConfiguration":
                    _CadViewConfiguration = SerializationHelpers.Deserialize<CadViewConfiguration>( node);
                    break;

                case "ConnectionPoints3D":
                {
                    foreach( var pointNode in node.ReadNodes( "ConnectionPoint"))
                    {
                        var id = 0;
                        var vector = new Media3D.Point3D();
                        foreach( var itemNode in pointNode.ReadNodes())
                        {
                            switch (itemNode.Name)
                            {
                                case "ID":
                                    id = itemNode.ReadIntegerElement();
                                    break;
                                case "Vector":
                                    vector = WpfTools.ParsePoint3D(itemNode.ReadStringElement());
                                    break;
                            }
                        }
                        // An ID or Vector child that is missing leaves 0 or the origin, so a
                        // connection point is always added per node.
                        ConnectionPoints.Add( new SelritraConnectionPoint( vector, id));
                    }

                    break;
                }
                case "IsSelritraLineTarget":
                    IsSelritraLineTarget = node.ReadBooleanElement();
                    break;

                // The code is equal to the pre-5.2 header
                case "Cad":
                    CadData.MemoryEfficientCadData = node.ReadRawData<MemoryEfficientCadData>( e => MemoryEfficientCadData.Create( e.GetSerializedObjectBuffer(), e.Name));
                    CadData.UpdateLegacyProperties();
                    break;

                case "CadData":
                {
                    var rawData = node.ReadRawData();
                    // Read XAML without CoreWave object mapping
                    var xamlNode = LoadMediaXaml( new System.Xaml.XamlXmlReader( rawData.GetSerializedObjectStream(), XamlReader.GetWpfSchemaContext()));
                    // Legacy XAML holds either a bare mesh or a full model; anything else fails
                    // the cast to Model3D and throws.
                    CadData.MemoryEfficientCadData = xamlNode is MeshGeometry3D ? new MemoryEfficientCadData( (MeshGeometry3D) xamlNode, rawData.Name) :
                        new MemoryEfficientCadData( (Model3D) xamlNode, rawData.Name);
                    CadData.UpdateLegacyProperties();
                    break;
                }
                case "SerializedStlViewerCamera":
                    var camera = LoadMediaXaml( new System.Xaml.XamlXmlReader( new XmlTextReader( new StringReader( node.ReadStringElement())), XamlReader.GetWpfSchemaContext())) as OrthographicCamera;
                    if( camera != null)
                        CadCameraState = SerializationHelpers.Convert( camera);
                    break;

                case "CadMaterialColor":
                    // Old files stored one material colour for the whole model; it is kept under
                    // Guid.Empty and remapped to the real part in EndDeserialization.
                    CadData.CadModelProperties = new Dictionary<Guid,MeshModelProperties> { { Guid.Empty, new MeshModelProperties(
                        true, node.ReadColorElement(), null, Colors.Black)} };
                    break;
                // "CadViewState" and "CadHomeViewState" are older names for the camera state nodes
                // and are read into the same properties.
                case "CadViewState":
                    CadCameraState = SerializationHelpers.Deserialize<CameraState>( node);
                    break;
                case "CadHomeViewState":
                    CadHomeCameraState = SerializationHelpers.Deserialize<CameraState>( node);
                    break;

                default:
                    // Returning false reports the node as not handled by this element.
                    result = false;
                    break;
            }
            return result;
        }

        /// <summary>Reads legacy XAML that consists of WPF media objects (meshes, models, cameras) only.</summary>
        private static object LoadMediaXaml( System.Xaml.XamlXmlReader reader)
        {
            // Both reader and writer are disposed even when a disallowed type aborts the load.
            using( reader)
            using( var writer = new System.Xaml.XamlObjectWriter( reader.SchemaContext))
            {
                while( reader.Read())
                {
                    if( reader.NodeType == System.Xaml.XamlNodeType.StartObject)
                    {
                        var type = reader.Type?.UnderlyingType;
                        // Only types from the WPF 3D media assembly (plus the {x:Null} markup
                        // extension) may be instantiated; any other object type in the legacy XAML
                        // throws a XamlParseException before the writer can create it.
                        if( type == null || ( type.Assembly != typeof( Model3D).Assembly && type != typeof( NullExtension)))
                            throw new XamlParseException( "Unexpected type in XAML: " + reader.Type);
                    }
                    writer.WriteNode( reader);
                }
                return writer.Result;
            }
        }

        /// <inheritdoc/>
        public override void BeginDeserialization(Version version)
        {
            // All CAD state and flags are cleared first because Deserialize only assigns the nodes
            // it actually finds; anything not in the file must end up at its default.
            base.BeginDeserialization(version);
            // Remove notification to avoid multiple recreations of the NotificationCollections connection points.
            ConnectionPoints.Changed -= ConnectionPoints_Changed;
            CadCameraState = null;
            CadRotationCenter = null;
            CadHomeCameraState = null;
            CadHomeRotationCenter = null;
            CadViewProperties = null;
            _CadViewConfiguration = null;
            adjustSizeAndLocation = false;
            // Clearing the backing field makes the CadData getter create a fresh ElementCadData on
            // next access.
            _CadData = null;
            _Image = null;
            mirroredImage = false;
        }

        /// <inheritdoc/>
        public override void EndDeserialization(Version version)
        {
            base.EndDeserialization(version);
            // Re-attached here so the connection points added by the "ConnectionPoints3D" node
            // during load fire no change notifications.
            ConnectionPoints.Changed += ConnectionPoints_Changed;

            // A "SelritraMirror" node means the stored pixels must be flipped once on load;
            // Transform.MirrorH was set from the same node. Image is dereferenced without a null
            // check, so this relies on an Image node being present whenever SelritraMirror was
            // written.
            if( mirroredImage && Image.SerializedImage != null)
            {
                var memory = new ChunkedMemoryStream();
                using (var image = System.Drawing.Image.FromStream( Image.SerializedImage.ToStream()))
                {
                    // The flip is done by re-encoding as JPEG with the horizontal flip
                    // transformation, so the stored image becomes a JPEG regardless of its earlier
                    // format.
                    image.Save( memory, MemoryEfficientImage.GetCodec( System.Drawing.Imaging.ImageFormat.Jpeg), new System.Drawing.Imaging.EncoderParameters { Param = new[] { new System.Drawing.Imaging.EncoderParameter( System.Drawing.Imaging.Encoder.Transformation, (long) System.Drawing.Imaging.EncoderValue.TransformFlipHorizontal)}});
                }
                // The flipped image replaces the field directly, bypassing the Image setter so
                // that trimming, size and SELRITRA notifications are not triggered during load.
                _Image = MemoryEfficientImage.CreateInterned( new HashedMemoryBuffer( memory.ToBuffer()), "");
                // The trimming rectangle is in 0..1 image ratios, so mirroring it horizontally
                // maps left edge L to 1 - Right. Example: X=0.1, Width=0.3 becomes X=0.6,
                // Width=0.3.
                if( TrimmingRect != DefaultTrimmingRect)
                {
                    TrimmingRect = new Rect( 1 - TrimmingRect.Right, TrimmingRect.Top, TrimmingRect.Width, TrimmingRect.Height);
                }
            }
            if( adjustSizeAndLocation)
            {
                // Example: location (10,10), size (100,50) with trim (0.1,0.2,0.5,0.5) yields
                // location (20,20) and size (50,25).
                var trimmedRect = TrimRectangle( new Rect( Transform.Location.AsMm, Transform.Size.AsMm), TrimmingRect);
                Transform.Size = new UnitSize( trimmedRect.Size, PageUnit.Mm);
                Transform.Location = new UnitPoint( trimmedRect.Location, PageUnit.Mm);
            }

            // Size, trim and rotation may all have changed during load, so the cached rectangle is
            // discarded and recomputed on next access.
            _DestinationRect = null;

            // Guid.Empty is the key used for old single-material data (see "CadMaterialColor"). It
            // is moved to the real part Guid only when the model has exactly one part; otherwise
            // it is dropped, and an empty dictionary is normalised to null.
            if( CadData.CadModelProperties != null && CadData.CadModelProperties.ContainsKey( Guid.Empty))
            {
                // Importing old 3mf cad models causes the wrong model guids.
                if( CadData.HasCadData && CadData.MemoryEfficientCadData.Metadata.PartCount == 1)
                    CadData.CadModelProperties.Add( CadData.MemoryEfficientCadData.Metadata.Guid, CadData.CadModelProperties[ Guid.Empty]);
                CadData.CadModelProperties.Remove( Guid.Empty);
                if( CadData.CadModelProperties.Count == 0)
                    CadData.CadModelProperties = null;
            }

            var thisVersion = new Version(version.Major, version.Minor, Math.Max(0, version.Build));
            // Camera states saved before 4.4.0 had a view volume tied to the old image aspect
            // ratio, so the height is recomputed from the width and the untrimmed element
            // proportions, keeping the volume centred on the view axis.
            if( CadCameraState != null && thisVersion < new Version(4,4,0))
            {
                // Saved render configuration depends on image aspect ratio. Since, we need the old image pixel ratio, we now
                // calculate the rounded ratio of the old image without trimming.
                var untrimmedRect = UntrimRectangle( new Rect( Transform.Location.AsMm, Transform.Size.AsMm), TrimmingRect, Transform.MirrorH, Transform.MirrorV);
                var width = CadCameraState.ViewVolume.WidthX;
                // Example: view width 200 with an untrimmed rectangle of 100 x 50 mm gives a
                // height of 100, i.e. a volume of -100..100 by -50..50.
                var height = (float)( width * untrimmedRect.Height / untrimmedRect.Width);
                var near = CadCameraState.ViewVolume.MinZ;
                var far = CadCameraState.ViewVolume.MaxZ;
                var views = new ViewVolume( -0.5f * width, 0.5f * width, -0.5f * height, 0.5f * height, near, far);
                CadCameraState = CameraState.Create().SetPosition( CadCameraState.Position).SetTarget(
                    CadCameraState.Target).SetVerticalDirection( CadCameraState.VerticalDirection).SetViewVolume( views).ToCameraState();
            }

            OnChanged("");
        }
        /// <summary>Gets the element cad data.</summary>
        public ElementCadData CadData => _CadData ?? (_CadData = new ElementCadData());

        /// <summary>Updates cad model properties and calculates a new selritra image.</summary>
        public void UpdateCadModelProperties( Dictionary<Guid, MeshModelProperties> properties)
        {
            // Existing entries are overwritten and new keys added; CadModelProperties must be
            // non-null here or the indexer throws.
            foreach( var property in properties)
                CadData.CadModelProperties[ property.Key] = property.Value;
            // Rendering with isUpdate=true keeps the current camera and applies the single-model
            // colours directly.
            UpdateSelritraImage( true, false);

            OnChanged( "UpdateCadModelProperties");
        }

        /// <summary>Replace cad data with the given mesh geometry, and remove all or per part model properties
        /// in case the new mesh geometry has more parts.</summary>
        /// <remarks>
        /// While the method is careful in removing the old (part) properties, it is not able to merge or associate old
        /// and new properties, since there is not enough information. When this information is there (because it is
        /// generated from the same cad original), the user must (learn to) call <see cref="UpdateCadModelProperties"/>
        /// as well.
        /// </remarks>
        public void SetCadData( MemoryEfficientCadData cadData, bool keepCameraState = false, bool keepDisplayedImage= false)
        {
            // Previous state is captured before any change so that an exception during rendering
            // restores data, image and properties and is then rethrown.
            var prevCadData = CadData.MemoryEfficientCadData;
            var prevImage = _Image;
            var prevProperties = CadData.CadModelProperties;
            try
            {
                // Reference equality; passing the current data again changes nothing and raises no
                // notification.
                if( CadData.MemoryEfficientCadData == cadData)
                    return;
                // Despite its name, this is true when there was no CAD data before the call, i.e.
                // this is the first import.
                var hadCadData = !CadData.HasCadData;
                // If the caller did not ask to keep the camera, it is still kept when the new
                // model only updates the parts of the old one, so re-imports of the same model
                // keep their view.
                if( !keepCameraState)
                    keepCameraState = CadData.HasCadData && cadData != null && MeshModelUpdateStatusHelper.AreModelsOnlyUpdated(
                        CadData.MemoryEfficientCadData.GetMeshModel().Parts.ToArray(), cadData.GetMeshModel().Parts.ToArray());
                CadData.MemoryEfficientCadData = cadData;
                if( CadData.HasCadData)
                {
                    if( hadCadData)
                        CadData.CadModelProperties = null; // No properties on first import.
                    if( !keepDisplayedImage) // Renders active selritra image with previous camera settings on current image resolution, not needed until save.
                        UpdateSelritraImage( keepCameraState, !keepCameraState);
                }
                else if( !keepDisplayedImage)
                    Image = null;

                OnChanged( "SetCadData");
            }
            catch( Exception)
            {
                CadData.MemoryEfficientCadData = prevCadData;
                _Image = prevImage;
                CadData.CadModelProperties = prevProperties;
                throw;
            }
        }

        #endregion

        /// <summary>The embedded image data.</summary>
        /// <remarks>
        /// This MemoryEfficientImage can contain all BitmapSource and DrawingImage subclasses.
        /// This is no restriction, since data can always be converted to these formats.
        /// </remarks>
        [I18NName("Prop.Image", typeof( ImageElement))]
        [I18NDescription("Image", typeof( ImageElement))]
        [I18NCategory("Appearance", typeof( WellKnownCategories))]
        [EditorProperty]
        public MemoryEfficientImage Image
        {
            get
            {
                return _Image;
            }
            set
            {
                // isNew captures the state before the assignment: only a first image resets
                // trimming and aspect ratio, while replacing an image keeps the user's crop and
                // size.
                bool isNew = _Image == null;
                // Reference comparison; assigning the same image raises no notifications.
                if( value == _Image)
            		return;
                _Image = value;
                // Image and ImageSource are mutually exclusive; setting one clears the other.
                _ImageSource = null;
                _DestinationRect = null;
                if( isNew && !KeepSize)
                {
                    _TrimmingRect = DefaultTrimmingRect;
                    RestoreOriginalAspectRatio();
                }
                OnChanged("Image");
                if (!HasSelritraInfo)
                {
                    IsSelritraLineTarget = false; // Selritra lines cannot start at a non-selritra image element. Reset if new selritra info is invalid.
                }

                // The page is notified only when the element gained SELRITRA data or lost its image,
                // and never on a disposed page.
                if( Page != null && !Page.IsDisposed)
                {
                    if( HasSelritraInfo || _Image == null)
                        Page.OnSelritraInfoChanged( this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Gets the transformation matrix for Selritra conversion from or to worldspace.</summary>
        [System.ComponentModel.Browsable( false)]
        public Media3D.Matrix3D SelritraMatrix => Image == null ? Media3D.Matrix3D.Identity : Image.SelritraMatrix;

        /// <summary>Gets a value indicating whether the selritra image is a drawing.</summary>
        [System.ComponentModel.Browsable(false)]
        public bool IsDrawing => Image != null && Image.Selritra != null && Image.Selritra.CAD.Type == SelritraType.Drawing;

        /// <summary>Gets a value indicating whether the image has selritra meta data.</summary>
        public bool HasSelritraInfo => this.SelritraInfo != null;

        /// <summary>Whether the ISelritraConnectionPointProvider supports SELRITRA connection points or not.</summary>
        public bool SupportsSelritraConnectionPoints => true;

        /// <summary>Gets or sets whether the element is the target for selritra lines or not.</summary>
        public bool IsSelritraLineTarget { get; set; }

        /// <summary>Returns if the given point is visible w.r.t. trimming rectangle.</summary>
        public bool IsPointVisible( Media3D.Point3D position)
        {
            // Without any image every point counts as visible; otherwise the point must map inside
            // the trimming rectangle, whose 0..1 ratios match UV space.
            return Image == null && ImageSource == null ? true : TrimmingRect.Contains( XYZToUV( position));
        }

        /// <summary>Calculates a new selritra conversion for this element.</summary>
        public UnitPoint? SelritraTransform( Media3D.Point3D position)
        {
            return SelritraTransform( position, false);
        }

        /// <summary>Calculates a new selritra conversion for this element.</summary>
        public UnitPoint? SelritraTransform(Media3D.Point3D position, bool ignoreVisibilityCheck)
        {
            return SelritraTransform(position, Transform.Location.AsMm, SelritraLocation.AsMm, SelritraSize.AsMm, ignoreVisibilityCheck);
        }

        /// <summary>Calculates a change selritra connection point for this element.</summary>
        public UnitPoint? SelritraTransform(Media3D.Point3D position, UnitPoint location, UnitSize size)
        {
            // The given location and size are treated as the trimmed element rectangle; untrimming
            // yields the full image rectangle that UV coordinates refer to.
            var trimmedRect = new Rect(location.AsMm, size.AsMm);
            var dstLocation = UntrimRectangle(trimmedRect, TrimmingRect).Location;
            var dstSize = UntrimRectangle(trimmedRect, TrimmingRect).Size;

            return SelritraTransform(position, trimmedRect.Location, dstLocation, dstSize, false);
        }

        /// <summary>Calculates a new selritra conversion for the given direction in this element.</summary>
        public Vector? SelritraTransform( Media3D.Vector3D direction)
        {
            // Only the direction is transformed, so the position part of the result is always
            // null.
            return SelritraTransform( null, direction, Transform.Location.AsMm, SelritraLocation.AsMm,
                SelritraSize.AsMm, false).Item2;
        }

        /// <summary>Calculates new selritra conversions for position and direction in this element.</summary>
        public Tuple<UnitPoint?, Vector?> SelritraTransform( Media3D.Point3D position, Media3D.Vector3D direction)
        {
            return SelritraTransform( position, direction, Transform.Location.AsMm, SelritraLocation.AsMm, SelritraSize.AsMm,
                false);
        }
    }
}
