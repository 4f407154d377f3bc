using System;
using System.Collections.Generic;
using System.IO;
using log4net;
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Volume;

namespace Zenlelio.WELVIREL.NGPS.Element.Defect
{
    /// <summary>
    /// Represents information about a volume plot.
    /// </summary>
    public class VolumeItem
    {
        /// <summary>
        /// A named logger, so load failures go to "VolumeItem" rather than to the type's full name.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("VolumeItem");

        private CompressedVolume _CompressedVolume;
        private UncompressedVolume _UncompressedVolume;
        /// <summary>
        /// Creates a new volume plot item.
        /// </summary>
        /// <param name="md5"></param>
        internal VolumeItem(Guid md5)
        {
            MD5 = md5;
        }

        /// <summary>
        /// Creates a new volume item.
        /// </summary>
        /// <param name="data">The volume plot.</param>
        /// <exception cref="ArgumentNullException"><paramref name="data" /> is <see langword="null" />.</exception>
        public VolumeItem(PiWeb.Api.RawDataService.Rest.RawData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            
            // A failed load does not throw. It leaves the compressed volume null and sets
            // LoadError, so the item still exists with metadata but no volume.
            _CompressedVolume = HandleVolumeError(() => { return PiWeb.Volume.Volume.Load(new MemoryStream(data.Data)); });

            (Guid? inspectionUuid, Guid? measurementUuid) uuids = RawDataAssetProviderHelper.GetUuids(data.Target);
            InspectionUuid = uuids.inspectionUuid;
            MeasurementUuid = uuids.measurementUuid;
            Entity = data.Target.Entity;
            // Key becomes 0 when the raw data has no key.
            Key = data.KeySpecified ? (int) data.Key : 0;
            Name = data.FileName;
            MD5 = data.MD5;
        }

        /// <summary>
        /// Only volume, not-supported and invalid-operation errors are caught and recorded; any
        /// other exception still reaches the caller.
        /// </summary>
        private void HandleVolumeError(Action action)
        {
            try
            {
                action();
            }
            catch (VolumeException ex)
            {
                LoadError = ex.GetBaseException().Message;
                Log.Error(ex.GetBaseException().Message);
            }
            catch (NotSupportedException ex)
            {
                LoadError = ex.GetBaseException().Message;
                Log.Error(ex.GetBaseException().Message);
            }
            catch (InvalidOperationException ex)
            {
                LoadError = ex.GetBaseException().Message;
                Log.Error(ex.GetBaseException().Message);
            }
        }
        
        private T HandleVolumeError<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (VolumeException ex)
            {
                LoadError = ex.GetBaseException().Message;
                Log.Error(ex.GetBaseException().Message);
            }
            catch (NotSupportedException ex)
            {
                LoadError = ex.GetBaseException().Message;
                Log.Error(ex.GetBaseException().Message);
            }
            catch (InvalidOperationException ex)
            {
                LoadError = ex.GetBaseException().Message;
                Log.Error(ex.GetBaseException().Message);
            }
            
            // Reached only after a caught error, so a null or default result together with a set
            // LoadError means failure.
            return default(T);
        }

        /// <summary>
        /// Gets the data source.
        /// </summary>
        public RawDataEntity Entity { get; }

        /// <summary>
        /// Gets the measurement UUID.
        /// </summary>
        public Guid? MeasurementUuid { get; }

        /// <summary>
        /// Gets the inspection UUID.
        /// </summary>
        public Guid? InspectionUuid { get; }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public int Key { get; }

        /// <summary>
        /// Gets the name of the volume.
        /// </summary>
        public string Name { get; }
        
        /// <summary>
        /// Gets the MD5 of the plot.
        /// </summary>
        public Guid MD5 { get; }
        
        /// <summary>
        /// Gets the properties of the volume.
        /// </summary>
        public ICollection<PiWeb.Volume.Property> Properties => _CompressedVolume?.Metadata.Properties;

        /// <summary>
        /// Gets the loading error.
        /// </summary>
        public string LoadError { get; private set; }

        /// <summary>
        /// Refreshes the underlying volume.
        /// </summary>
        public void Refresh()
        {
            HandleVolumeError(() =>
            {
                // Decompresses at most once; later calls do nothing, and calls after a failed load
                // also do nothing.
                if (_UncompressedVolume == null && _CompressedVolume != null)
                {
                    _UncompressedVolume = _CompressedVolume.Decompress();
                }
            });
        }

        /// <summary>
        /// Returns the uncompressed or compressed volume.
        /// </summary>
        /// <returns>The volume, or if not loaded, <see langword="null" />.</returns>
        private PiWeb.Volume.Volume GetVolume()
        {
            // Prefers the decompressed copy once Refresh has run, and otherwise reads from the
            // compressed volume.
            if (_UncompressedVolume != null)
            {
                return _UncompressedVolume;
            }

            return _CompressedVolume;
        }

        /// <summary>
        /// Returns the slice size.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <returns>A tuple with the width and height, or <c>(0,0)</c> if the volume was not initialized.</returns>
        public (ushort width, ushort height) GetSliceSize(Direction direction)
        {
            var volume = GetVolume();
            if (volume == null)
            {
                return (0, 0);
            }

            volume.Metadata.GetSliceSize(direction, out var width, out var height);
            return (width, height);
        }

        /// <summary>
        /// Returns the number of slices in the given direction.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <returns>The number of available slices or <c>0</c> if the volume was not initialized.</returns>
        public ushort GetSize(Direction direction)
        {
            var volume = GetVolume();
            if (volume == null)
            {
                return 0;
            }

            return volume.Metadata.GetSize(direction);
        }

        /// <summary>
        /// Returns the voxel resolution in a given direction.
        /// </summary>
        /// <param name="direction">The direction.</param>
        /// <returns>The voxel resolution in the given direction.</returns>
        public double GetResolution(Direction direction)
        {
            var volume = GetVolume();
            if (volume == null)
            {
                return 0.0;
            }

            switch (direction)
            {
                case Direction.x:
                    return volume.Metadata.ResolutionX;
                case Direction.y:
                    return volume.Metadata.ResolutionY;
                case Direction.z:
                    return volume.Metadata.ResolutionZ;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }
        
        /// <summary>
        /// Returns the specified slice.
        /// </summary>
        /// <param name="index">The slice index.</param>
        /// <param name="direction">The direction.</param>
        /// <returns>A slice or <see langword="null" /> if the slice could not be found.</returns>
        public VolumeSlice GetSlice(ushort index, Direction direction)
        {
            var volume = GetVolume();
            if (volume == null)
            {
                return null;
            }

            var size = volume.Metadata.GetSize(direction);
            // Valid indices run from 0 to size minus 1; for example, with 100 slices, index 100
            // returns null.
            if (size <= index)
            {
                return null;
            }

            return HandleVolumeError(() => { return volume.GetSlice(new VolumeSliceDefinition(direction, index)); });
        }
    }
}
