/*
 * Builds connection icons for database connections. The main picture is chosen by connection type
 * and size, a certificate badge can go in the top-right quarter, and a warning or error badge can
 * go in the bottom-right quarter. Callers either pass a ready ConnectionImageInfo or let
 * GetImageInfoForConnection derive its state flags from the connection type, authentication mode
 * and connection state. GetImageByInfo composes each distinct info once under a lock and caches
 * the Bitmap in a static dictionary, so equal infos share one instance for the life of the
 * process. The value equality and hash of ConnectionImageInfo are what make that cache lookup
 * work.
 */
using System.Collections.Concurrent;
using System.Drawing;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	public static class ConnectionImages
	{
		private static readonly Image WebConnectionSmallIcon = Icons16.server;
		private static readonly Image WebConnectionIcon = Icons32.server;
		private static readonly Image CloudConnectionSmallIcon = Icons16.cloud;
		private static readonly Image CloudConnectionIcon = Icons32.cloud;
		private static readonly Image FileConnectionSmallIcon = Icons16.save;
		private static readonly Image FileConnectionIcon = Icons32.save;

		private static readonly Image WarningIcon = Icons16.warning;
		private static readonly Image InvalidIcon = Icons16.cancel;
		private static readonly Image CertificateIcon = Icons16.certificate;

		/// <summary>
		/// Cache of composed icons keyed by value-equal ConnectionImageInfo. Entries are never
		/// removed, and all access goes through the lock in GetImageByInfo.
		/// </summary>
		private static readonly System.Collections.Generic.Dictionary<ConnectionImageInfo, Bitmap> ConnectionImageStore
			= new System.Collections.Generic.Dictionary<ConnectionImageInfo, Bitmap>();

		private static Image GetMainImage(ConnectionImageInfo info)
		{
			switch (info.Type)
			{
				case DatabaseConnectionType.File:
					return info.IsSmall ? FileConnectionSmallIcon : FileConnectionIcon;
				case DatabaseConnectionType.Wcf:
					return info.IsSmall ? WebConnectionSmallIcon : WebConnectionIcon;
				case DatabaseConnectionType.Cloud:
					return info.IsSmall ? CloudConnectionSmallIcon : CloudConnectionIcon;
				// Undefined and any other type fall back to the server icon; for Undefined,
				// GetImageInfoForConnection also adds the error badge.
				default:
					return info.IsSmall ? WebConnectionSmallIcon : WebConnectionIcon;
			}
		}

		private static Image GetImageTopRight(ConnectionImageInfo info)
		{
			return !info.States.HasFlag(ConnectionStates.Certificate) ? null : CertificateIcon;
		}

		private static Image GetImageBottomRight(ConnectionImageInfo info)
		{
			// Warning is checked first, so when both Warning and Error are set only the warning
			// badge is drawn.
			return info.States.HasFlag(ConnectionStates.Warning)
					? WarningIcon
					: info.States.HasFlag(ConnectionStates.Error)
						? InvalidIcon
						: null;
		}

		/// <summary>
		/// Returns the same Bitmap instance to every caller with an equal info, so callers should
		/// not dispose or change it. The whole lookup-and-compose runs inside the lock, so two
		/// threads cannot compose and store the same key twice.
		/// </summary>
		public static Bitmap GetImageByInfo(ConnectionImageInfo info)
		{
			lock (ConnectionImageStore)
			{
				if (ConnectionImageStore.TryGetValue(info, out Bitmap resultImage))
				{
					return resultImage;
				}

				Image mainImage = GetMainImage(info);
				int width = mainImage.Width;
				int height = mainImage.Height;

				resultImage = new Bitmap(width, height);

				using (Graphics g = Graphics.FromImage(resultImage))
				{
					g.DrawImage(mainImage, 0, 0);

					Image topRightImage = GetImageTopRight(info);
					if (topRightImage != null)
					{
						// SourceCopy makes the transparent fill replace pixels instead of blending
						// with them, which clears a one-pixel margin around the badge area; under
						// SourceOver a transparent brush would change nothing. For a 32x32 icon
						// the cleared area starts at x=15 and is 18x18 (clipped at the edge), and
						// the badge is drawn scaled to 16x16 at (16,0).
						g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
						g.FillRectangle(Brushes.Transparent, new Rectangle((width / 2) - 1, 0, (width / 2) + 2, (height / 2) + 2));
						// Back to normal blending so the badge's own transparency is kept when it
						// is drawn.
						g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
						g.DrawImage(topRightImage, width / 2, 0, width / 2, height / 2);
					}

					Image bottomRightImage = GetImageBottomRight(info);
					if (bottomRightImage != null)
					{
						g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
						// Same clearing as above for the lower-right quarter; for a 16x16 icon the
						// badge is drawn 8x8 at (8,8).
						g.FillRectangle(Brushes.Transparent, new Rectangle((width / 2) - 1, height / 2, (width / 2) + 2, (height / 2) + 2));
						g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
						g.DrawImage(bottomRightImage, width / 2, height / 2, width / 2, height / 2);
					}

					// Stored only after all drawing is done, while still inside the lock.
					ConnectionImageStore[info] = resultImage;
				}

				return resultImage;
			}
		}

		public static Bitmap GetImage(DatabaseConnection connection, DatabaseConnectionState state, bool small)
		{
			return GetImageByInfo(GetImageInfoForConnection(connection, state, small));
		}

		public static Bitmap GetImage(DatabaseConnectionType type, ClientAuthenticationMode authenticationMode, DatabaseConnectionState state, bool small)
		{
			return GetImageByInfo(GetImageInfoForConnection(type, authenticationMode, state, small));
		}

		public static ConnectionImageInfo GetImageInfoForConnection(DatabaseConnection connection, DatabaseConnectionState state, bool small)
		{
			// A missing connection is shown as an undefined type with the error badge and no
			// certificate badge.
			if (connection == null)
			{
				return new ConnectionImageInfo(DatabaseConnectionType.Undefined, ConnectionStates.Error, small);
			}

			return GetImageInfoForConnection(connection.ConnectionType, connection.ClientAuthenticationMode, state, small);
		}

		public static ConnectionImageInfo GetImageInfoForConnection(DatabaseConnectionType type, ClientAuthenticationMode authenticationMode, DatabaseConnectionState state, bool small)
		{
			ConnectionStates states = ConnectionStates.None;

			#region basic states

			// Only these three conditions raise Error; every other state value leaves the icon
			// built here without a bottom-right badge.
			if (type == DatabaseConnectionType.Undefined
				|| state == DatabaseConnectionState.NotAccessible
				|| state == DatabaseConnectionState.UnsupportedApiVersion)
			{
				states |= ConnectionStates.Error;
			}

			#endregion

			#region client authentication mode

			// Both certificate-based modes get the certificate badge, whether or not the
			// connection is also in error.
			if (authenticationMode == ClientAuthenticationMode.Certificate
				|| authenticationMode == ClientAuthenticationMode.ApiKeyAndCertificate)
			{
				states |= ConnectionStates.Certificate;
			}

			#endregion

			return new ConnectionImageInfo(type, states, small);
		}

		public class ConnectionImageInfo
		{
			public ConnectionImageInfo(DatabaseConnectionType type, ConnectionStates states, bool small)
			{
				Type = type;
				States = states;
				IsSmall = small;
			}

			public DatabaseConnectionType Type { get; }

			public ConnectionStates States { get; }

			public bool IsSmall { get; }

			/// <summary>
			/// Packs the three fields into one int: Type in the low bits, States shifted to bit 24,
			/// and IsSmall as the sign bit. Example: States Certificate|Error (3) gives 0x03000000,
			/// and IsSmall adds 0x80000000.
			/// </summary>
			private int Key
			{
				get
				{
					return ((int)Type)
						| ((int)States << 24)
						| (IsSmall ? int.MinValue : 0);
				}
			}

			public override int GetHashCode()
			{
				return Key;
			}

			/// <summary>
			/// Compares the same three fields that Key uses, so equal infos always produce equal
			/// hashes, as the dictionary requires.
			/// </summary>
			public override bool Equals(object obj)
			{
				return obj is ConnectionImageInfo other
					&& other.IsSmall == IsSmall
					&& other.States == States
					&& other.Type == Type;
			}
		}

		/// <summary>
		/// Each member is a distinct bit so states combine with |, and HasFlag tests each bit
		/// separately.
		/// </summary>
		[System.Flags]
		public enum ConnectionStates
		{
			None = 0x0,
			Certificate = 1 << 0,
			Error = 1 << 1,
			Warning = 1 << 2,
		}
	}
}
