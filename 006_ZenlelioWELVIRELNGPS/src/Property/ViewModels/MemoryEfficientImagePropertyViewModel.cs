/*
 * Edits an image-valued property through a pick list made of default images, loaded once from a
 * StatusImages folder, followed by images added during the session, which a static store shares
 * across all instances. The constructor builds the list, registers a weakly held change callback
 * and refreshes. Selecting an entry writes its image to the model. Refresh reads the model back
 * and either selects the matching entry or adds an unknown image. Adding from a file dialog puts
 * the image in the shared store while suppressing this instance's own callback, because it already
 * updates its own list.
 */
namespace Zenlelio.WELVIREL.NGPS.Property.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Input;
	using System.Windows.Media;

	using GalaSoft.MvvmLight.CommandWpf;

	using Zenlelio.WELVIREL.Globals;
	using Zenlelio.WELVIREL.NGPS.Element;
	using Zenlelio.WELVIREL.PiWeb.Common;
	using Zenlelio.WELVIREL.PiWeb.Common.Collections;
	using Zenlelio.WELVIREL.PiWeb.Common.IO;
	using Zenlelio.WELVIREL.PiWeb.Common.Localization;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Connector;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.Metadata;
	using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
	using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

	public class MemoryEfficientImagePropertyViewModel : PropertyViewModelBase<MemoryEfficientImage>, ICollectionViewModel, IPreviewable
	{
		/// <summary>
		/// Shared by every instance. Listeners are held weakly, so a view model that is no longer
		/// referenced is dropped without unregistering.
		/// </summary>
		private static readonly SessionImageStore SessionImages = new SessionImageStore();

		/// <summary>
		/// Set while this instance adds to SessionImages itself, so SessionImagesChanged does not
		/// resync a list that is already being updated.
		/// </summary>
		private bool _IgnoreChangeCallback;

		/// <summary>
		/// Loading starts on the thread pool when the type is initialized. MakeItems blocks on
		/// Result until it finishes.
		/// </summary>
		private static readonly Task<IReadOnlyCollection<MemoryEfficientImage>> DefaultImages = Task.Run(LoadDefaultImages);

		public MemoryEfficientImagePropertyViewModel(IPropertyConnector<MemoryEfficientImage> model, IPropertyMetadata metadata = null)
			: base(model, metadata)
		{
			InsertCommand = new RelayCommand(LoadExternalImage);
			Items = new ObservableCollection<object>(MakeItems());

			// The store keeps only a weak reference to this instance, so registering does not keep
			// it alive.
			SessionImages.AddChangedCallback(SessionImagesChanged);
			Refresh();
		}

		public ICommand InsertCommand { get; }
		/// <summary>
		/// Returns null, so no remove command is offered.
		/// </summary>
		public ICommand RemoveCommand { get { return null; } }

		private void OnItemReordered(int from, int to)
		{
			Items.Move(from, to);
		}

		private static IEnumerable<MemoryEfficientImagePreviewModel> MakeItems()
		{
			// Default images come first, then session images in set enumeration order.
			return DefaultImages.Result.Concat(SessionImages).Select(MakePreviewItem);
		}

		private static MemoryEfficientImagePreviewModel MakePreviewItem(MemoryEfficientImage image)
		{
			return new MemoryEfficientImagePreviewModel(image, image.Name);
		}

		private void SessionImagesChanged()
		{
			if (_IgnoreChangeCallback) return;
			// Runs when any instance adds a session image. It rebuilds the full list and makes
			// Items match it exactly.
			Items.SyncWithExact(MakeItems().Cast<object>().ToList());
		}

		private static IReadOnlyCollection<MemoryEfficientImage> LoadDefaultImages()
		{
			var images = new List<MemoryEfficientImage>();
			string defaultLocation = Path.Combine(PiWeb.Common.Environment.Directories.PiWebGlobalSettingsDir, "StatusImages");
			List<string> files = new List<string>();
			// One search pattern per image or vector extension. A missing folder throws, and the
			// catch leaves the file list empty.
			foreach (var extension in FileExtensionFilter.Create((FileExtensionFilter.CommonFilter)(FileExtensionFilter.CommonFilter.Image | FileExtensionFilter.CommonFilter.Vector)).Extensions)
			{
				try
				{
					files.AddRange(Directory.GetFiles(defaultLocation, extension).AllowNull());
				}
				catch (Exception)
				{
					//does not exist, ignore
				}
			}
			foreach (string filename in files)
			{
				try
				{
					string displayName = Path.GetFileName(filename);
					using (var stream = File.OpenRead(filename))
					{
						// Zero length files caused PQDIF writing to break
						if (!stream.CanSeek || stream.Length == 0) continue;
						var memoryEfficientImage = MemoryEfficientImage.Create(new ChunkedMemoryBuffer(stream), displayName);
						images.Add(memoryEfficientImage);
					}
				}
				catch
				{
					// ignoring images which couldn't be loaded. They are just not listed.
				}
			}
			return images.AsReadOnly();
		}

		private class SessionImageStore : IEnumerable<MemoryEfficientImage>
		{
			private readonly IList<WeakCallback> _Listeners = new List<WeakCallback>();
			private readonly ISet<MemoryEfficientImage> _Images = new HashSet<MemoryEfficientImage>();

			public bool AddIfNotExists(MemoryEfficientImage image)
			{
				// HashSet.Add returns false for an image already present, so duplicates raise no
				// notification.
				if (!_Images.Add(image)) return false;
				RaiseChange();
				return true;
			}

			private void RaiseChange()
			{
				// A false result from Invoke means the listener is dead and is removed in place.
				// The i-- keeps the index on the next entry: with [A, dead B, C], B is removed at
				// i=1, i returns to 0, and the loop then reaches C at 1.
				for (int i = 0; i < _Listeners.Count; ++i)
				{
					if (!_Listeners[i].Invoke())
					{
						_Listeners.RemoveAt(i--);
					}
				}
			}

			public void AddChangedCallback(Action action)
			{
				// Prunes dead listeners before adding, so the list does not grow as instances come
				// and go.
				for (int i = 0; i < _Listeners.Count; ++i)
				{
					if (!_Listeners[i].IsAlive)
					{
						_Listeners.RemoveAt(i--);
					}
				}
				_Listeners.Add(new WeakCallback(action));
			}

			private class WeakCallback
			{
				public WeakCallback(Action action)
				{
					// Only the target is referenced weakly. The method is kept for a reflection
					// call. For a static method the target is null, so the callback counts as dead
					// at once.
					_Reference = new WeakReference(action.Target);
					_MethodInfo = action.GetMethodInfo();
				}

				public bool IsAlive
				{
					get
					{
						// Once found dead, both fields are cleared, so it stays dead.
						if (_Reference == null || !_Reference.IsAlive)
						{
							_Reference = null;
							_MethodInfo = null;
							return false;
						}
						return true;
					}
				}

				public bool Invoke()
				{
					if (IsAlive)
					{
						object target = _Reference.Target;
						// The target is read again because it can be collected between the IsAlive
						// check and this line.
						if (target != null)
						{
							// Called with no arguments, so callbacks must be parameterless
							// instance methods.
							_MethodInfo.Invoke(target, new object[0]);
							return true;
						}
					}
					_Reference = null;
					_MethodInfo = null;
					return false;
				}

				private WeakReference _Reference;
				private System.Reflection.MethodInfo _MethodInfo;
			}

			public IEnumerator<MemoryEfficientImage> GetEnumerator()
			{
				return _Images.GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		private IPreviewModel _Preview;
		public IPreviewModel Preview
		{
			get => _Preview;
			private set => Set(ref _Preview, value);
		}

		private object _SelectedItem;
		public object SelectedItem
		{
			get => _SelectedItem;
			set
			{
				if (!Update(ref _SelectedItem, value)) return;
				// Null or a non-preview value changes the selection but leaves the model
				// untouched.
				if (!(value is MemoryEfficientImagePreviewModel memPreviewModel)) return;
				Model.Value = memPreviewModel.Model;
			}
		}

		public bool SupportsSelection => true;
		public Action<int, int> ReorderingCallback => OnItemReordered;
		public ObservableCollection<object> Items { get; }
		public object ItemToAdd => null;

		public static ImageSource MakeImage(MemoryEfficientImage memImage, Size size)
		{
			// Draws the image scaled into a rectangle of the given size at the origin. The frozen
			// result can be shared across threads.
			DrawingGroup drawingGroup = new DrawingGroup();
			using (DrawingContext dc = drawingGroup.Open())
			{
				dc.DrawImage(memImage.GetImageSource(UnitSize.Zero, ReportRenderOptions.Display), new Rect(size));
			}

			return (ImageSource)new DrawingImage(drawingGroup).GetAsFrozen();
		}

		private void LoadExternalImage()

		{
			// The dialog is requested through the messenger, and its result arrives in
			// ImageOpenCallback.
			OpenFileDialogMessage message = new OpenFileDialogMessage(this, ImageOpenCallback)
			{
				Title = ResourceHelper.Get<ImageElement>("OpenImageFile"),
				MultiSelect = false,
				Filters = OpenFileDialogMessage.ToFileExtensionFilters(ResourceHelper.Get<ImageElement>("ImageFilesFilter"), true)
			};
			Messenger.Send(message);
		}

		private void ImageOpenCallback(bool? successful, string[] files)
		{
			// A cancelled (false) or undetermined (null) result does nothing. Only one file can be
			// chosen.
			if (successful != true) return;
			string filePath = files.First();
			string displayName = Path.GetFileName(filePath);
			MemoryEfficientImage image = MemoryEfficientImage.CreateInterned(new HashedMemoryBuffer(ChunkedMemoryBuffer.ReadAllBytes(filePath)), displayName);
			_IgnoreChangeCallback = true;
			if (SessionImages.AddIfNotExists(image))
			{
				MemoryEfficientImagePreviewModel itemToAdd = new MemoryEfficientImagePreviewModel(image, image.Name);
				Items.Add(itemToAdd);
				SelectedItem = itemToAdd;
			}
			else
			{
				// If the store already held the image, the existing entry with the same name is
				// selected. If no entry has that name, the selection becomes null.
				SelectedItem = Items.FirstOrDefault(i => ((MemoryEfficientImagePreviewModel)i).Model.Name == image.Name);
			}

			_IgnoreChangeCallback = false;
		}

		protected override void RefreshRequested()
		{
			// True when the edited objects hold more than one distinct image.
			HasDifferentValues = Model.Values.HasOneDistinctValue(out MemoryEfficientImage firstValue) == false;
			// if there are different values the preview can't be generated because the path is missing, therefore show some replacement preview view with three dots on it
			if (HasDifferentValues)
			{
				Preview = new DifferentValuesPreviewModel();
				SelectedItem = null;
				return;
			}
			// A null image shows the "None" placeholder with nothing selected.
			if (firstValue == null)
			{
				Preview = new PreviewModel(ResourceHelper.Get<MemoryEfficientImagePropertyViewModel>("None"));
				SelectedItem = null;
				return;
			}
			Preview = new MemoryEfficientImagePreviewModel(firstValue, firstValue.Name);
			var image = Items.FirstOrDefault(item => Equals(firstValue, ((MemoryEfficientImagePreviewModel)item).Model));
			// An image that is neither listed nor among the default status images is added to this
			// list and to the shared store, so other instances pick it up through their callbacks.
			if (image == null && !IsKnownImage(firstValue))
			{
				Items.Add(Preview);
				_IgnoreChangeCallback = true;
				SessionImages.AddIfNotExists(firstValue);
				_IgnoreChangeCallback = false;
				SelectedItem = Preview;
				return;
			}
			// A known image that is not in the list leaves image null, which clears the selection.
			SelectedItem = image;
		}

		private static bool IsKnownImage(MemoryEfficientImage image)
		{
			// An image counts as known only when both its Name and its SerializedImage match a
			// default status image.
			return DefaultStatusImages.AllImages.SelectMany(statusImage => statusImage.AllImages).Any(defaultImage => defaultImage.Name == image.Name && defaultImage.SerializedImage.Equals(image.SerializedImage));
		}

		protected override bool FilteringRequested(string filter) => CheckForFilter(filter, Items) || CheckForFilter(filter, Preview);
	}
}
