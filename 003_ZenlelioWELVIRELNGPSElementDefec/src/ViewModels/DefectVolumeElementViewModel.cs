/*
 * Drives an interactive slice viewer for a volume with a defect overlay. It shows one slice of
 * Model.Volume along the current direction as a Gray8 bitmap and paints the defects of that slice
 * into a second Bgra32 bitmap, colored by the model's color provider. Defects are grouped into
 * DefectSlice buckets by their center plane and sorted, which lets the commands jump to the
 * nearest slice holding defects and lets UpdateDefects count defects on either side. Model changes
 * and slice changes are observed only between NavigateTo and NavigateFrom. The constructor first
 * fits the view (which may move SliceIndex), then builds the buckets, then creates and draws the
 * bitmaps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.NGPS.Element.InteractiveElements.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.UI.Commanding;
using Zenlelio.WELVIREL.PiWeb.Volume;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;
using Media3D = System.Windows.Media.Media3D;
using ICommand = Zenlelio.WELVIREL.PiWeb.UI.Commanding.ICommand;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect.ViewModels
{
   internal class DefectVolumeElementViewModel : InteractiveElementViewModelBase<DefectVolumeElement>
   {
      private WriteableBitmap _SliceImage;
      private ushort _MaxSliceIndex;
      private WriteableBitmap _DefectImage;
      private int _DefectsBefore;
      private int _DefectsAfter;
      /// <summary>
      /// Stays Rect.Empty until UpdateFittingRect finds defect bounds to fit.
      /// </summary>
      private Rect _FittingRect = Rect.Empty;
      /// <summary>
      /// One entry per plane, sorted ascending by SliceIndex; null while the model has no defect
      /// list.
      /// </summary>
      private List<DefectSlice> _DefectSlices;
      private bool _CanNavigateDefects;
      private IDisposable _ModelChangedSubscription;
      private IDisposable _SliceIndexSubscription;
      /// <summary>
      /// Serializes every WritePixels call on the two bitmaps.
      /// </summary>
      private readonly object _WriteLock = new object();

      public DefectVolumeElementViewModel(DefectVolumeElement model) : base(model)
      {
         UpdateFittingRect();
         CreateDefects();
         CreateImages();
      }

      public ICommand NextSliceCommand
      {
         // The sum is computed as int and clamped before the cast, so the index never passes
         // MaxSliceIndex.
         get { return new Command(() => SliceIndex = (ushort)Math.Min(SliceIndex + 1, MaxSliceIndex), () => SliceIndex < MaxSliceIndex); }
      }

      public ICommand NextDefectCommand
      {
         get { return new Command(ExecuteNextDefect, () => CanNavigateDefects && DefectsAfter > 0); }
      }

      public ICommand PreviousSliceCommand
      {
         // SliceIndex - 1 is an int, so at 0 it gives -1, Math.Max turns that into 0, and the cast
         // never wraps to 65535.
         get { return new Command(() => SliceIndex = (ushort)Math.Max(SliceIndex - 1, 0), () => SliceIndex > 0); }
      }

      public ICommand PreviousDefectCommand
      {
         get { return new Command(ExecutePreviousDefect, () => CanNavigateDefects && DefectsBefore > 0); }
      }

      public bool IsInteractive
      {
         get { return Model.Enabled; }
      }

      public bool Invert
      {
         get { return Model.Invert; }
      }

      public WriteableBitmap SliceImage
      {
         get { return _SliceImage; }
         set { Set(ref _SliceImage, value); }
      }

      public WriteableBitmap DefectImage
      {
         get { return _DefectImage; }
         set { Set(ref _DefectImage, value); }
      }

      public string ErrorMessage
      {
         get { return Model.Volume?.LoadError; }
      }

      public Direction Direction
      {
         get { return Model.SelectedDirection; }
         set { Model.SelectedDirection = value; }
      }

      public bool CanChangeDirection
      {
         get { return Model.Direction == DefectVolumeDirection.Dynamic; }
      }

      public ushort SliceIndex
      {
         get { return Model.SelectedSliceIndex; }
         set
         {
            // Skipping equal values avoids a PropertyChanged that would trigger the sampled redraw
            // in NavigateTo for nothing.
            if (Model.SelectedSliceIndex == value)
               return;
            Model.SelectedSliceIndex = value;
            RaisePropertyChanged();
         }
      }

      public double Zoom
      {
         get { return Model.Zoom; }
         set
         {
            if (Model.Zoom.IsEqualTo(value, 1e-12))
               return;
            Model.Zoom = value;
            RaisePropertyChanged();
         }
      }

      public double X
      {
         get { return Model.X; }

         set
         {
            if (Model.X.IsEqualTo(value, 1e-12))
               return;
            Model.X = value;
            RaisePropertyChanged();
         }
      }

      public double Y
      {
         get { return Model.Y; }

         set
         {
            if (Model.Y.IsEqualTo(value, 1e-12))
               return;
            Model.Y = value;
            RaisePropertyChanged();
         }
      }

      public ushort MaxSliceIndex
      {
         get { return _MaxSliceIndex; }
         private set { Set(ref _MaxSliceIndex, value); }
      }

      public int DefectsBefore
      {
         get { return _DefectsBefore; }
         private set { Set(ref _DefectsBefore, value); }
      }

      public int DefectsAfter
      {
         get { return _DefectsAfter; }
         private set { Set(ref _DefectsAfter, value); }
      }

      /// <summary>
      /// An error message wins over a loaded volume; with no volume and no error the state is
      /// Empty.
      /// </summary>
      public VolumeElementState State => ErrorMessage != null ? VolumeElementState.Error : Model.Volume != null ? VolumeElementState.Loaded : VolumeElementState.Empty;

      public Rect FittingRect
      {
         get { return _FittingRect; }
         private set { Set(ref _FittingRect, value); }
      }

      public bool CanNavigateDefects
      {
         get { return _CanNavigateDefects; }
         set { Set(ref _CanNavigateDefects, value); }
      }

      private void ExecuteNextDefect()
      {
         // Because the buckets are sorted ascending, the first one above the current slice is the
         // nearest; nothing happens when none lies above.
         for (int i = 0; i < _DefectSlices.Count; i++)
         {
            DefectSlice defect = _DefectSlices[i];
            if (defect.SliceIndex > SliceIndex)
            {
               SliceIndex = defect.SliceIndex;
               return;
            }
         }
      }

      private void ExecutePreviousDefect()
      {
         // Walking from the end finds the nearest bucket below the current slice.
         for (int i = _DefectSlices.Count - 1; i >= 0; i--)
         {
            DefectSlice defect = _DefectSlices[i];
            if (defect.SliceIndex < SliceIndex)
            {
               SliceIndex = defect.SliceIndex;
               return;
            }
         }
      }

      private void UpdateDefects()
      {
         // With fewer than two defects navigation is switched off, and DefectsBefore and
         // DefectsAfter keep their previous values.
         if (_DefectSlices == null || Model.Defects == null || Model.Defects.Count < 2)
         {
            CanNavigateDefects = false;
            return;
         }

         int defectsBefore = 0;
         int defectsAfter = 0;

         foreach (DefectSlice defect in _DefectSlices)
         {
            // Defects on the current slice count on neither side. Example: buckets at 10 (2
            // defects), 20 (1) and 30 (3) with SliceIndex 20 give 2 before and 3 after.
            if (defect.SliceIndex > SliceIndex)
               defectsAfter += defect.Defects.Length;
            else if (defect.SliceIndex < SliceIndex)
               defectsBefore += defect.Defects.Length;
         }

         DefectsBefore = defectsBefore;
         DefectsAfter = defectsAfter;
         CanNavigateDefects = true;
      }

      [SuppressMessage("ReSharper", "CompareOfFloatsByEqualityOperator")]
      private void UpdateFittingRect()
      {
         // In the designer, without defects or volume, or when FitDefects is off, FittingRect and
         // SliceIndex are left as they were.
         if (IsInDesignMode || Model.Defects == null || Model.Defects.Count == 0 || Model.Volume == null)
            return;

         if (!Model.FitDefects)
            return;

         // The union starts from Rect3D.Empty, so the first defect's bounds become the box, and
         // later defects widen it.
         Media3D.Rect3D bounds = Media3D.Rect3D.Empty;
         foreach (DefectItem defect in Model.Defects)
            bounds.Union(defect.Defect.GetBounds());

         // The box stays empty only if every defect returned empty bounds; then there is nothing
         // to fit.
         if (bounds == Media3D.Rect3D.Empty)
            return;

         ushort sliceHeight = Model.Volume.GetSliceSize(Direction).height;
         ushort slices = Model.Volume.GetSize(Direction);

         switch (Direction)
         {
            case Direction.LeftRight:
               // The view is twice the box size and centered on it, with the vertical axis flipped
               // from sliceHeight. Example: sliceHeight 100, Z 40, SizeZ 10 gives top 45 and
               // height 20, i.e. rows 45 to 65 around the flipped box at 50 to 60.
               FittingRect = new Rect(bounds.Y - 0.5 * bounds.SizeY, sliceHeight - bounds.Z - 1.5 * bounds.SizeZ, 2 * bounds.SizeY, 2 * bounds.SizeZ);
               // The slice is the box center on the viewing axis, clamped to 0 to slices - 1; X 30
               // with SizeX 10 gives slice 35.
               SliceIndex = (ushort)Math.Max(0, Math.Min(bounds.X + 0.5 * bounds.SizeX, slices > 0 ? slices - 1 : 0));
               break;

            case Direction.FrontBack:
               FittingRect = new Rect(bounds.X - 0.5 * bounds.SizeX, sliceHeight - bounds.Z - 1.5 * bounds.SizeZ, 2 * bounds.SizeX, 2 * bounds.SizeZ);
               SliceIndex = (ushort)Math.Max(0, Math.Min(bounds.Y + 0.5 * bounds.SizeY, slices > 0 ? slices - 1 : 0));
               break;

            case Direction.AboveBelow:
               FittingRect = new Rect(bounds.X - 0.5 * bounds.SizeX, sliceHeight - bounds.Y - 1.5 * bounds.SizeY, 2 * bounds.SizeX, 2 * bounds.SizeY);
               SliceIndex = (ushort)Math.Max(0, Math.Min(bounds.Z + 0.5 * bounds.SizeZ, slices > 0 ? slices - 1 : 0));
               break;
         }
      }

      private void UpdateImages()
      {
         if (Model.Volume == null)
            return;

         (ushort width, ushort height) = Model.Volume.GetSliceSize(Direction);
         // Clamped again so an index above MaxSliceIndex cannot reach GetSlice.
         ushort sliceIndex = (ushort)Math.Min(MaxSliceIndex, SliceIndex);
         VolumeSlice slice = Model.Volume?.GetSlice(sliceIndex, Direction);
         if (slice == null)
            return;

         lock (_WriteLock)
         {
            // ReSharper disable once PossibleNullReferenceException
            SliceImage.WritePixels(new Int32Rect(0, 0, width, height), slice.Data, width, 0);
         }

         IReadOnlyCollection<DefectItem> defects = Model.Defects;
         if (defects == null || !defects.Any())
         {
            lock (_WriteLock)
            {
               // A zeroed Bgra32 buffer (4 bytes per pixel, stride width * 4) clears the overlay
               // to fully transparent.
               DefectImage.WritePixels(new Int32Rect(0, 0, width, height), new byte[width * height * 4], width * 4, 0);
            }
            return;
         }

         int wi = width;
         int he = height;
         var rect = new Int32Rect(0, 0, wi, he);

         lock (_WriteLock)
         {
            // A provider returning no color for a defect leaves it transparent.
            DefectHelper.WriteDetailImage(DefectImage, defects, Direction, sliceIndex, wi, he, rect,
               defect => Model.DefectColorProvider.GetColor(defect, Model) ?? Colors.Transparent);
         }
      }

      private void UpdateVolume()
      {
         RaisePropertyChanged(nameof(ErrorMessage));
         RaisePropertyChanged(nameof(State));
      }

      private void ModelOnChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
      {
         switch (propertyChangedEventArgs.PropertyName)
         {
            // The literal "Enabled" refreshes error and state; IsInteractive is covered by the
            // all-properties notification at the end.
            case "Enabled":
               UpdateVolume();
               break;

            // The bitmaps are reused here because the volume and direction are unchanged; only the
            // fit, the buckets and the overlay are redone.
            case nameof(Model.Defects):
               UpdateFittingRect();
               CreateDefects();
               UpdateImages();
               break;

            case nameof(Model.Volume):
               UpdateVolume();
               CreateImages();
               break;

            case nameof(Model.Direction):
               RaisePropertyChanged(nameof(CanChangeDirection));
               break;

            // A new direction changes slice sizes and defect planes, so the buckets and the
            // bitmaps are rebuilt.
            case nameof(Model.SelectedDirection):
               CreateDefects();
               CreateImages();
               break;

            case nameof(Model.DefectColorProvider):
               UpdateImages();
               break;
         }

         // An empty property name tells bindings that every property may have changed; it is
         // raised for every Changed event, including names not handled above.
         RaisePropertyChanged(string.Empty);
      }

      private ushort GetPlane(DefectItem defect)
      {
         switch (Direction)
         {
            // The plane is the defect's center on the viewing axis, truncated by the ushort cast;
            // center 12.9 falls on slice 12.
            case Direction.LeftRight:   return (ushort)(defect.Defect.Position.X + 0.5 * defect.Defect.Size.X);
            case Direction.FrontBack:   return (ushort)(defect.Defect.Position.Y + 0.5 * defect.Defect.Size.Y);
            case Direction.AboveBelow:  return (ushort)(defect.Defect.Position.Z + 0.5 * defect.Defect.Size.Z);
            // Any direction other than the three axes throws, which also makes CreateDefects
            // throw.
            default: throw new ArgumentOutOfRangeException();
         }
      }

      private void CreateDefects()
      {
         if (Model.Defects == null)
         {
            _DefectSlices = null;
            DefectsBefore = 0;
            DefectsAfter = 0;
            CanNavigateDefects = false;
            return;
         }

         // Groups defects by center plane so several defects in one slice share a bucket.
         _DefectSlices = Model.Defects.GroupBy(GetPlane).Select(g => new DefectSlice(g.Key, g.ToArray())).ToList();
         // Sort uses DefectSlice.CompareTo, so the buckets end up ascending by slice index, as the
         // navigation loops require.
         _DefectSlices.Sort();
         UpdateDefects();
      }

      private void CreateImages()
      {
         if (Model.Volume == null)
         {
            SliceImage = null;
            DefectImage = null;
            return;
         }

         (ushort width, ushort height) = Model.Volume.GetSliceSize(Direction);

         // Both bitmaps match the slice size at 96 dpi and must exist before UpdateImages writes
         // into them.
         SliceImage = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Gray8, BitmapPalettes.Gray256);
         DefectImage = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);

         ushort numberOfSlices = Model.Volume.GetSize(Direction);
         // A volume with zero slices still gives MaxSliceIndex 0 rather than wrapping to 65535.
         MaxSliceIndex = (ushort)(numberOfSlices > 0 ? numberOfSlices - 1 : 0);
         // Keeps the current slice when it still fits the new volume or direction, otherwise moves
         // it to the last slice.
         SliceIndex = Math.Min(MaxSliceIndex, SliceIndex);

         UpdateImages();
      }

      public override bool NavigateTo()
      {
         // The model's Changed events and the slice changes are only observed while this element is
         // shown; NavigateFrom disposes both subscriptions.
         _ModelChangedSubscription = Observable.FromEventPattern<PropertyChangedEventArgs>(Model, "Changed").ObserveOnDispatcher().Subscribe(e => ModelOnChanged(e.Sender, e.EventArgs));
         // Sample passes on at most the latest SliceIndex change per 25 ms, so fast stepping
         // redraws at a bounded rate on the dispatcher.
         _SliceIndexSubscription = ObservePropertyChanged("SliceIndex")
            .Sample(TimeSpan.FromMilliseconds(25))
            .ObserveOnDispatcher()
            .Subscribe(s =>
            {
               UpdateDefects();
               UpdateImages();
            });
         return true;
      }

      public override bool NavigateFrom(bool closing)
      {
         // The null checks let NavigateFrom run even if NavigateTo was never called.
         _ModelChangedSubscription?.Dispose();
         _SliceIndexSubscription?.Dispose();
         return true;
      }

      private class DefectSlice : IComparable<DefectSlice>
      {
         public DefectSlice(ushort sliceIndex, DefectItem[] defects)
         {
            SliceIndex = sliceIndex;
            Defects = defects;
         }

         public ushort SliceIndex { get; }
         public DefectItem[] Defects { get; }

         /// <summary>
         /// A null other sorts before any instance; otherwise the order is by slice index.
         /// </summary>
         public int CompareTo(DefectSlice other)
         {
            if (ReferenceEquals(this, other))
               return 0;
            if (other == null)
               return 1;

            return SliceIndex.CompareTo(other.SliceIndex);
         }
      }
   }
}
