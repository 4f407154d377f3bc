/*
 * Builds the built-in sets of page status images from PNG files embedded in this assembly. Each
 * set pairs a localized set name with four images, for the none, OK, warning and error states.
 * Every set property builds a new StatusImages object on each call. The buffer behind each
 * resource name is created only once, on the first request, and is then kept in a static
 * dictionary for the rest of the process. AllImages calls each set getter in turn, so its first
 * use creates buffers for all eleven sets.
 */
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.IO;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	public static class DefaultStatusImages
	{
		#region Members

		/// <summary>
		/// Cache keyed by the full embedded resource name, holding one buffer per PNG. Every set
		/// getter fills and reads it through GetImage, and nothing here ever removes entries, so
		/// later requests for the same resource reuse the same buffer.
		/// </summary>
		private static Dictionary<string, HashedMemoryBuffer> _Images;

		#endregion


		#region Constructors

		static DefaultStatusImages() {
			// The capacity of 10 is only an initial size hint. The eleven sets name 44 resources
			// between them, so the dictionary grows as they are loaded.
			_Images = new Dictionary<string, HashedMemoryBuffer>(10);
		}

		#endregion


		#region Properties

		/// <summary>
		/// Returns a new array with freshly built sets on every access, so entries from two calls
		/// are different objects even when they describe the same set. The order of this list is
		/// the order callers see.
		/// </summary>
		public static StatusImages[] AllImages {
			get {
				return
					new[] {
						Bullets,
						Squares,
						Triangles,
						ArrowsColor,
						ArrowsBW,
						ArrowsSolidBW,
						Flags,
						Facelift,
						Signs,
						Smileys,
						SignsValvivia
					};
			}
		}

		/// <summary>
		/// Every set getter follows this pattern: the set name comes from this class's localized
		/// resources under the property's own key, and each state label comes from the StatusImages
		/// resources. Arguments go in the order name, None, OK, Warning, Error; if the set name
		/// resolves to "A" and the OK label to "B", the OK image is named "A - B".
		/// </summary>
		public static StatusImages ArrowsBW {
			get {
				string name = ResourceHelper.Get(typeof( DefaultStatusImages ), "ArrowsBW");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.ArrowsBW.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.ArrowsBW.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.ArrowsBW.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.ArrowsBW.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		/// <summary>
		/// Same pattern as ArrowsBW, reading the four ArrowsColor PNGs under
		/// Resources.PageStatusImages.
		/// </summary>
		public static StatusImages ArrowsColor {
			get {
				string name = ResourceHelper.Get(typeof(DefaultStatusImages), "ArrowsColor");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.ArrowsColor.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.ArrowsColor.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.ArrowsColor.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.ArrowsColor.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		/// <summary>
		/// Same pattern, using the ArrowsSolidBW resource names and localization key.
		/// </summary>
		public static StatusImages ArrowsSolidBW {
			get {
				string name = ResourceHelper.Get(typeof(DefaultStatusImages), "ArrowsSolidBW");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.ArrowsSolidBW.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.ArrowsSolidBW.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.ArrowsSolidBW.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.ArrowsSolidBW.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		/// <summary>
		/// Same pattern for the Bullets set; AllImages lists it first.
		/// </summary>
		public static StatusImages Bullets {
			get {
				string name = ResourceHelper.Get(typeof(DefaultStatusImages), "Bullets");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.Bullets.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.Bullets.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.Bullets.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.Bullets.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		/// <summary>
		/// Same pattern for the Flags set; its resource names differ from the others only in the
		/// folder segment.
		/// </summary>
		public static StatusImages Flags {
			get {
				string name = ResourceHelper.Get(typeof(DefaultStatusImages), "Flags");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.Flags.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.Flags.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.Flags.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.Flags.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		/// <summary>
		/// Same pattern for the Facelift set, built from its own four embedded PNGs.
		/// </summary>
		public static StatusImages Facelift {
			get {
				string name = ResourceHelper.Get(typeof(DefaultStatusImages), "Facelift");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.Facelift.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.Facelift.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.Facelift.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.Facelift.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		/// <summary>
		/// Same pattern for the Signs set; SignsValvivia below uses separate resources and a
		/// separate localization key.
		/// </summary>
		public static StatusImages Signs {
			get {
				string name = ResourceHelper.Get(typeof(DefaultStatusImages), "Signs");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.Signs.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.Signs.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.Signs.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.Signs.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		/// <summary>
		/// Same pattern for the Smileys set, built from its own four embedded PNGs.
		/// </summary>
		public static StatusImages Smileys {
			get {
				string name = ResourceHelper.Get(typeof(DefaultStatusImages), "Smileys");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.Smileys.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.Smileys.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.Smileys.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.Smileys.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		/// <summary>
		/// Same pattern for the Squares set; AllImages lists it second.
		/// </summary>
		public static StatusImages Squares {
			get {
				string name = ResourceHelper.Get(typeof(DefaultStatusImages), "Squares");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.Squares.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.Squares.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.Squares.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.Squares.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		/// <summary>
		/// Same pattern for the Triangles set, built from its own four embedded PNGs.
		/// </summary>
		public static StatusImages Triangles {
			get {
				string name = ResourceHelper.Get(typeof(DefaultStatusImages), "Triangles");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.Triangles.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.Triangles.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.Triangles.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.Triangles.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		/// <summary>
		/// Same pattern for the SignsValvivia set, which AllImages lists last.
		/// </summary>
		public static StatusImages SignsValvivia {
			get {
				string name = ResourceHelper.Get(typeof (DefaultStatusImages), "SignsValvivia");
				return
					new StatusImages(
						name,
						GetImage("Resources.PageStatusImages.SignsValvivia.None.png", name + " - " + ResourceHelper.Get<StatusImages>("None")),
						GetImage("Resources.PageStatusImages.SignsValvivia.OK.png", name + " - " + ResourceHelper.Get<StatusImages>("OK")),
						GetImage("Resources.PageStatusImages.SignsValvivia.Warning.png", name + " - " + ResourceHelper.Get<StatusImages>("Warning")),
						GetImage("Resources.PageStatusImages.SignsValvivia.Error.png", name + " - " + ResourceHelper.Get<StatusImages>("Error")));
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// fullName is the manifest resource name inside this assembly and also the cache key; name
		/// is only the display name given to the returned image. The buffer is created once per
		/// fullName, and a new image is requested on every call.
		/// </summary>
		private static MemoryEfficientImage GetImage(string fullName, string name)
		{
			HashedMemoryBuffer resource = null;

			// On a hit, the buffer stored by an earlier call is reused and no stream is opened.
			if(_Images.ContainsKey(fullName)) {
				resource = _Images[fullName];
			}
			else
			{
				// On a miss, the embedded resource stream from this assembly is wrapped first in a
				// ChunkedMemoryBuffer and then in a HashedMemoryBuffer.
				resource =
					new HashedMemoryBuffer(
						new ChunkedMemoryBuffer(
							ResourceHelper.GetEmbeddedResourceStream(typeof(DefaultStatusImages).Assembly, fullName)));
				
				// Storing the buffer before building the image means the next call with this
				// fullName, from any set getter, takes the hit path above.
				_Images[fullName] = resource;
			}


			// The cached buffer and the caller's display name are passed to CreateInterned, which
			// produces the image that the set constructor receives.
			if( resource != null)
				return MemoryEfficientImage.CreateInterned(resource, name);

			return null;
		}

		#endregion
	}
}
