/*
 * Wraps a serialized mesh model so that instances holding equal serialized data share one buffer
 * object, found through a static intern list that is guarded by a lock. An instance takes one of
 * two shapes. A single-part instance holds an interned buffer and lazily extracts metadata and a
 * thumbnail from it. A multi-part instance holds no buffer, only metadata, a thumbnail and a list
 * of child instances that each have their own buffer. Deserialized meshes are cached only through
 * a weak reference, so GetMeshModel may deserialize again after a collection. Upgrade and
 * UpdateThumbnail swap in a re-serialized buffer and push it to every live instance recorded as
 * sharing the old one, and Serialize/Deserialize use the PartCount attribute to tell the two
 * shapes apart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.MeshModel;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Meshmodels.Reader;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid.ViewModels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

#pragma warning disable 219

namespace Zenlelio.WELVIREL.NGPS.Element
{
  [EditorProperty(PresenterType = typeof(ReadonlyPropertyViewModel))]
  public sealed class MemoryEfficientCadData
  {
    #region constants

    private static readonly ILog Log = LogManager.GetLogger("MemoryEfficientCadData");

    #endregion

    #region static & readonly

    /// <summary>
    /// One list shared by all instances; it is only touched inside InternSerializedMesh while
    /// holding a lock on the list itself, and equality comes from the nested comparer below.
    /// </summary>
    private static readonly InternList<InternedMemoryBuffer> _InternedData = new InternList<InternedMemoryBuffer>(new InternedMemoryBufferInterningEqualityComparer());

    /// <summary>
    /// Stays empty for buffer-backed instances because only the private multi-part constructor
    /// replaces it, so Parts.Count == 0 is what Serialize uses to pick the single-buffer layout.
    /// </summary>
    private readonly ReadOnlyList<MemoryEfficientCadData> _Parts = new ReadOnlyList<MemoryEfficientCadData>();

    #endregion

    #region fields

    /// <summary>
    /// Null for multi-part instances. Other instances sharing this object may replace it during
    /// Upgrade or UpdateThumbnail.
    /// </summary>
    private InternedMemoryBuffer _InternedBuffer;

    /// <summary>
    /// Lazy cache filled by Metadata and GetMeshModel; reset to null after an upgrade so the next
    /// read comes from the new buffer.
    /// </summary>
    private MeshModelMetadata _Metadata;

    private byte[] _Thumbnail;

    /// <summary>
    /// Held weakly so the deserialized model can be collected; GetMeshModel rebuilds it whenever
    /// Target is null.
    /// </summary>
    private WeakReference _CurrentMesh;


    #endregion

    #region construction & destruction

    /// <summary>
    /// Create a mesh which has to be augmented if it is the result of a merge operation
    /// </summary>
    public MemoryEfficientCadData(RawDataEntry entry) : this(
      new HashedMemoryBuffer(() => entry.GetSerializedObjectBuffer().Buffer, entry.MaybeMD5, entry.Length.Value), entry.Name) {}

    /// <summary>
    /// A given comparisonHash takes precedence over byte comparison when interning. If the buffer
    /// still has a DataHandler, interning is deferred until the data is read through SerializedMesh
    /// or InitializeData.
    /// </summary>
    public MemoryEfficientCadData(HashedMemoryBuffer memoryBuffer, string name, Guid? comparisonHash = null)
    {
      _InternedBuffer = new InternedMemoryBuffer(memoryBuffer, comparisonHash);
      Name = name ?? "";

      // May replace _InternedBuffer with an equal buffer already held in the intern list.
      InternSerializedMesh();
    }

    /// <summary>
    /// Multi-part constructor: metadata is required, and its Name is overwritten with this
    /// instance's name without the CAD extension.
    /// </summary>
    private MemoryEfficientCadData(string name, MeshModelMetadata metadata, byte[] thumbnail, IEnumerable<MemoryEfficientCadData> parts)
    {
      Name = name ?? "";

      // Leaving this null makes HasSerializedMesh false, so Metadata and Thumbnail never read a
      // buffer for this shape.
      _InternedBuffer = null;
      _Metadata = metadata ?? throw new ArgumentNullException(nameof(metadata));
      _Thumbnail = thumbnail;
      _Parts = new ReadOnlyList<MemoryEfficientCadData>(parts);
      _Metadata.Name = MeshModelExtensions.GetNameWithoutCadExtension(Name);
    }

    [Obsolete("Bitte nicht mehr benutzen - dient nur noch zur Abwärtskompatibilität")]
    public MemoryEfficientCadData(Model3D model, string name)
    {
      // Converts the WPF tree with ExtractMeshes, serializes the result into a fresh buffer and
      // keeps the model weakly so GetMeshModel can return it without deserializing.
      MeshModel modelFile = new MeshModel(new MeshModelMetadata(null, "", name), ExtractMeshes(model));
      _CurrentMesh = new WeakReference(modelFile);

      _InternedBuffer = new InternedMemoryBuffer(new HashedMemoryBuffer(new ChunkedMemoryBuffer(modelFile.Serialize())));
      _Metadata = modelFile.Metadata;
      Name = name ?? "";
      InternSerializedMesh();
    }

    [Obsolete("Bitte nicht mehr benutzen - dient nur noch zur Abwärtskompatibilität")]
    public MemoryEfficientCadData(MeshGeometry3D model, string name)
    {
      // Wraps the single geometry as one mesh with id 0 before serializing it the same way as the
      // Model3D overload.
      MeshModel modelFile = new MeshModel(new MeshModelMetadata(null, "", name), new Mesh[] { ReaderHelper.ToMesh(0, model.Positions.ToArray(), model.Normals.ToArray(), model.TriangleIndices.ToArray(), null, null) });
      _CurrentMesh = new WeakReference(modelFile);

      _InternedBuffer = new InternedMemoryBuffer(new HashedMemoryBuffer(new ChunkedMemoryBuffer(modelFile.Serialize())));
      _Metadata = modelFile.Metadata;
      Name = name ?? "";
      InternSerializedMesh();
    }

    #endregion

    #region properties

    [Browsable(false)]
    public Guid? MD5 => HasSerializedMesh ? _InternedBuffer.Buffer.MD5 : (Guid?) null;

    [Browsable(false)]
    private int Length => HasSerializedMesh ? _InternedBuffer.Buffer.Length : 0;

    [Browsable(false)]
    public bool HasSerializedMesh => _InternedBuffer != null;

    [Browsable(false)]
    private ChunkedMemoryBuffer SerializedMesh
    {
      get
      {
        if (!HasSerializedMesh)
          return null;

        // Possibly switch to buffer in memory which is interned and saves memory
        if (_InternedBuffer.Buffer.DataHandler != null)
        {
          ChunkedMemoryBuffer bufferDummy2 = _InternedBuffer.Buffer.Buffer;
          InternSerializedMesh();
        }

        return _InternedBuffer.Buffer.Buffer;
      }
    }

    [Browsable(false)]
    public string Name { get; }

    [Browsable(false)]
    public MeshModelMetadata Metadata
    {
      get
      {
        if (_Metadata == null)
        {
          // This will cause the entire file to be loaded because we cannot directly access via a stream!
          _Metadata = MeshModelMetadata.ExtractFrom(SerializedMesh.ToStream());
          // Keeps the metadata name matching Name with the CAD extension stripped, just like the
          // other paths that set _Metadata.
          _Metadata.Name = MeshModelExtensions.GetNameWithoutCadExtension(Name);
        }
        return _Metadata;
      }
    }

    [Browsable(false)]
    public byte[] Thumbnail
    {
      get
      {
        // A null extraction result is not cached, so the extraction runs again on the next read;
        // multi-part instances return their stored thumbnail as-is.
        if (_Thumbnail == null && SerializedMesh != null)
          _Thumbnail = SerializedMesh.ToStream().ExtractThumbnail();

        return _Thumbnail;
      }
    }

    [Browsable(false)]
    public IReadOnlyList<MemoryEfficientCadData> Parts => _Parts;

    #endregion

    #region methods

    /// <summary>
    /// Walks the model tree recursively, flattening groups into one list. Geometry models are
    /// expected to carry a MeshGeometry3D and a DiffuseMaterial with a SolidColorBrush, and other
    /// model kinds add nothing.
    /// </summary>
    private IEnumerable<Mesh> ExtractMeshes(Model3D model)
    {
      List<Mesh> meshes = new List<Mesh>();
      switch (model)
      {
        case GeometryModel3D geoModel when (MeshGeometry3D)geoModel.Geometry is var geometry:
          int id = meshes.Count;
          meshes.Add(ReaderHelper.ToMesh(id,
            geometry.Positions.ToArray(), geometry.Normals.ToArray(),
            geometry.TriangleIndices.ToArray(), null,
            ((SolidColorBrush)((DiffuseMaterial)geoModel.Material).Brush).Color));
          break;
        case Model3DGroup group:
        {
          foreach (Model3D child in group.Children)
            meshes.AddRange(ExtractMeshes(child));

          break;
        }
      }

      return meshes;
    }

    /// <summary>
    /// Under the lock, swaps this instance onto the intern list's canonical buffer. It then
    /// rebuilds that buffer's SameData as the union of this instance and all still-alive instances
    /// from both the old and the canonical lists. Example: canonical tracks A and a collected B,
    /// this is C, and the result tracks {C, A}.
    /// </summary>
    private void InternSerializedMesh()
    {
      // Buffers still backed by a DataHandler are left alone; the comparer also never treats them
      // as equal, so unloaded data never enters the list.
      if (!HasSerializedMesh || _InternedBuffer.Buffer.DataHandler != null)
        return;

      lock (_InternedData)
      {
        InternedMemoryBuffer oldInternedBuffer = _InternedBuffer;
        InternedMemoryBuffer newInternedBuffer = _InternedData.Intern(_InternedBuffer);

        // Uses reference equality so an instance listed in both old and new SameData is kept once.
        HashSet<MemoryEfficientCadData> allSameData = new HashSet<MemoryEfficientCadData>(default(ReferenceEqualityComparer<MemoryEfficientCadData>)) { this };

        foreach (WeakReference<MemoryEfficientCadData> weakReference in oldInternedBuffer.SameData.Concat(newInternedBuffer.SameData))
        {
          if (weakReference.TryGetTarget(out MemoryEfficientCadData cad))
            allSameData.Add(cad);
        }

        newInternedBuffer.SameData.Clear();
        newInternedBuffer.SameData.Capacity = allSameData.Count;
        newInternedBuffer.SameData.AddRange(allSameData.Select(cad => new WeakReference<MemoryEfficientCadData>(cad)));

        // From here on this instance uses the canonical buffer; any equal buffer it held before is
        // no longer referenced by it.
        _InternedBuffer = newInternedBuffer;
      }
    }

    /// <summary>
    /// Forces a lazily loaded buffer to be read and interned, the same as the SerializedMesh
    /// getter. It does nothing for multi-part instances or already-loaded buffers.
    /// </summary>
    public void InitializeData()
    {
      if (!HasSerializedMesh)
        return;

      if (_InternedBuffer.Buffer.DataHandler != null)
      {
        ChunkedMemoryBuffer buffer = _InternedBuffer.Buffer.Buffer;
        InternSerializedMesh();
      }
    }

    /// <summary>
    /// Serializes the model and delegates to the buffer overload, which may split it into parts.
    /// </summary>
    public static MemoryEfficientCadData Create(MeshModel mesh, string name)
    {
      ChunkedMemoryStream stream = new ChunkedMemoryStream();
      mesh.Serialize(stream);

      MemoryEfficientCadData result = Create(new HashedMemoryBuffer(stream.ToBuffer()), name);
      result._CurrentMesh = new WeakReference(mesh); // also set current mesh so that Metadata is restored even if serializing/deserializing fails
      return result;
    }

    /// <summary>
    /// Exactly one part gives a buffer-backed instance keyed by the extracted comparison hash. Any
    /// other count, including 0, deserializes the whole model and re-serializes each part into its
    /// own buffer, named after the part plus ".meshModel". Example: PartCount 3 gives a parent with
    /// no buffer and three children.
    /// </summary>
    public static MemoryEfficientCadData Create(HashedMemoryBuffer memoryBuffer, string name)
    {
      MeshModelMetadata metadata = MeshModelMetadata.ExtractFrom(memoryBuffer.Buffer.ToStream());
      if (metadata.PartCount == 1)
        return new MemoryEfficientCadData(memoryBuffer, name, MeshModelMetadata.ExtractComparisonHash(memoryBuffer.Buffer.ToStream()));

      MeshModel model = MeshModel.Deserialize(memoryBuffer.Buffer.ToStream());
      byte[] thumbnail = model.Thumbnail;
      List<MemoryEfficientCadData> parts = new List<MemoryEfficientCadData>(metadata.PartCount);
      for (int i = 0; i < model.Parts.Count; i++)
      {
        MeshModelPart part = model.Parts[i];
        ChunkedMemoryStream stream = new ChunkedMemoryStream();
        part.ToMeshModel().Serialize(stream);
        ChunkedMemoryBuffer partBuffer = stream.ToBuffer();
        parts.Add(Create(new HashedMemoryBuffer(partBuffer), part.Metadata.Name + ".meshModel"));
      }
      model = null; // GC model, buffers were read already
      return new MemoryEfficientCadData(name, metadata, thumbnail, parts);
    }

    /// <summary>
    /// One buffer is simply passed to Create. Otherwise each buffer contributes its parts when it
    /// has several, or itself as one part, so [single A, two-part B] gives a parent with three
    /// parts. The first non-null thumbnail found is used.
    /// </summary>
    public static MemoryEfficientCadData CreateCombined(string name, params HashedMemoryBuffer[] memoryBuffers)
    {
      if (memoryBuffers.Length == 1)
        return Create(memoryBuffers[0], name);

      List<MeshModelMetadata> metadata = new List<MeshModelMetadata>();
      List<MemoryEfficientCadData> parts = new List<MemoryEfficientCadData>();
      byte[] thumbnail = null;

      for (int i = 0; i < memoryBuffers.Length; i++)
      {
        HashedMemoryBuffer memoryStream = memoryBuffers[i];
        MeshModelMetadata currentMetadata = MeshModelMetadata.ExtractFrom(memoryStream.Buffer.ToStream());
        metadata.Add(currentMetadata);

        byte[] currentThumbnail = memoryStream.Buffer.ToStream().ExtractThumbnail();
        if (thumbnail == null && currentThumbnail != null)
          thumbnail = currentThumbnail;

        if (currentMetadata.PartCount != 1)
        {
          // Directly create the memory-efficient cads so that we avoid storing the combined nv xml and all intermediate model files at the same time
          MeshModel model = MeshModel.Deserialize(memoryStream.Buffer.ToStream());
          for (int j = 0; j < model.Parts.Count; j++)
          {
            MeshModelPart part = model.Parts[j];
            ChunkedMemoryStream stream = new ChunkedMemoryStream();
            part.ToMeshModel().Serialize(stream);
            ChunkedMemoryBuffer partBuffer = stream.ToBuffer();
            parts.Add(Create(new HashedMemoryBuffer(partBuffer), part.Metadata.Name + ".meshModel"));
          }
        }
        else
        {
          // Create re-extracts metadata and interns this buffer; the part is named from its
          // metadata rather than the caller's name.
          parts.Add(Create(memoryStream, currentMetadata.Name + ".meshModel"));
        }
      }

      MeshModelMetadata mergedMetadata = MeshModelMetadata.CreateCombined(name, metadata.ToArray());
      // An empty requested name falls back to the name stored in the merged metadata.
      if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(mergedMetadata.Name))
        name = mergedMetadata.Name;

      return new MemoryEfficientCadData(name, mergedMetadata, thumbnail, parts);
    }

    /// <summary>
    /// Returns the weakly cached model when alive. Otherwise a buffer-backed instance deserializes
    /// (interning via SerializedMesh) and refreshes _Metadata, while a multi-part instance rebuilds
    /// by combining each part's GetMeshModel result with its own Metadata and Thumbnail.
    /// </summary>
    public MeshModel GetMeshModel()
    {
      MeshModel result = null;
      if (_CurrentMesh != null)
        result = (MeshModel)_CurrentMesh.Target;

      if (result == null)
      {
        if (HasSerializedMesh)
        {
          result = MeshModel.Deserialize(SerializedMesh.ToStream());
          _Metadata = result.Metadata;
          _Metadata.Name = MeshModelExtensions.GetNameWithoutCadExtension(Name);
        }
        else
        {
          result = MeshModel.CreateCombined(Metadata, Thumbnail, Parts.Select(p => p.GetMeshModel()).ToArray());
        }

        _CurrentMesh = new WeakReference(result);
      }

      return result;
    }

    /// <summary>
    /// Acts only when the stored major file version is older than the current one; reading Metadata
    /// here may load the whole buffer.
    /// </summary>
    private void Upgrade()
    {
      // Upgrade model to latest version if required
      if (Metadata.FileVersion != null && Metadata.FileVersion.Major < MeshModel.MeshModelFileVersion.Major)
      {
        // Held weakly on the shared buffer, so it is non-null only while some instance still uses
        // an earlier upgrade of the same data.
        InternedMemoryBuffer upgradedData = _InternedBuffer.UpgradeData;
        if (upgradedData != null)
        {
          Log.DebugFormat("Upgrading mesh model '{0}' [id: {1}] from version {2} to version {3} by reusing already upgraded model [id: {4}]..", Name, MD5, Metadata.FileVersion, MeshModel.MeshModelFileVersion, upgradedData.Buffer.MD5);
          _InternedBuffer = upgradedData;
          _Metadata = null; // The current metadata may not be up to date anymore since the upgraded model has been restored via deserialization!
        }
        else
        {
          Log.DebugFormat("Upgrading mesh model '{0}' [id: {1}] from version {2} to version {3}.", Name, MD5, Metadata.FileVersion, MeshModel.MeshModelFileVersion);
          using (ChunkedMemoryStream upgradedStream = new ChunkedMemoryStream())
          {
            GetMeshModel().Serialize(upgradedStream);

            // Set the upgraded buffer in the interned buffer
            InternedMemoryBuffer oldData = _InternedBuffer;
            // The upgraded buffer is created directly and not added to the intern list.
            InternedMemoryBuffer newData = new InternedMemoryBuffer(new HashedMemoryBuffer(upgradedStream.ToBuffer()));
            // Copies the sharer list so later upgrades and thumbnail updates from any of these
            // instances reach all of them.
            newData.SameData.AddRange(oldData.SameData);
            // Lets instances that still point at the old buffer reuse this result instead of
            // serializing again.
            oldData.UpgradeData = newData;

            // Set upgraded buffer for same datas. _Metadata will be refreshed on next read
            foreach (WeakReference<MemoryEfficientCadData> weakReference in oldData.SameData)
            {
              if (weakReference.TryGetTarget(out MemoryEfficientCadData cad))
              {
                cad._InternedBuffer = newData;
                cad._Metadata = null; // The metadata is not used by every platform. Don't get it now, because reading the metadata of very large files is slow, don't get it more than needed
              }
            }

            _InternedBuffer = newData;
            _Metadata = null; // The current metadata may not be up to date anymore since the upgraded model has been restored via deserialization!
          }
        }
      }
    }

    /// <summary>
    /// Re-serializes the model with the new thumbnail into a fresh buffer and moves every live
    /// sharer of the current buffer onto it.
    /// </summary>
    public void UpdateThumbnail(byte[] thumbnail)
    {
      Log.DebugFormat("Updating thumbnail of mesh model '{0}' [id: {1}].", Name, MD5);

      // Comparing lengths first short-circuits SequenceEqual; a null argument never returns early
      // here.
      if (_Thumbnail != null && thumbnail != null && thumbnail.Length == _Thumbnail.Length && _Thumbnail.SequenceEqual(thumbnail))
        return;

      // A multi-part parent has no buffer; its thumbnail is kept and written separately.
      if (!HasSerializedMesh)
      {
        // Sets the thumbnail on the model from GetMeshModel, which may be rebuilt from parts;
        // _Thumbnail keeps the value if that model is collected.
        GetMeshModel().Thumbnail = thumbnail;
        _Thumbnail = thumbnail?.ToArray(); // create local copy
        return;
      }

      using (ChunkedMemoryStream updatedStream = new ChunkedMemoryStream())
      {
        MeshModel file = GetMeshModel();
        file.Thumbnail = thumbnail;
        file.Serialize(updatedStream);
        // Set the updated buffer in the interned buffer
        InternedMemoryBuffer newData = new InternedMemoryBuffer(new HashedMemoryBuffer(updatedStream.ToBuffer()));
        // Copies the sharer list, so the sharers stay grouped under the new buffer for later
        // upgrades and updates.
        newData.SameData.AddRange(_InternedBuffer.SameData);

        // Set updated buffer and thumbnail for same datas
        foreach (WeakReference<MemoryEfficientCadData> weakReference in newData.SameData)
        {
          if (weakReference.TryGetTarget(out MemoryEfficientCadData cad))
          {
            cad._InternedBuffer = newData;
            cad._Thumbnail = thumbnail?.ToArray(); // create local copy
          }
        }

        _InternedBuffer = newData;
        _Thumbnail = thumbnail?.ToArray(); // create local copy
      }
    }

    #endregion

    #region implemented interfaces

    /// <summary>
    /// With no parts, writes one raw entry from the upgraded buffer together with its MD5 and
    /// Length. With parts, it writes a Metadata node, an optional PreviewImage node and one Part
    /// node per child in list order, upgrading each child first.
    /// </summary>
    public void Serialize(IWritableNode node)
    {
      node.WriteStringAttribute("Name", Name);
      node.WriteIntegerAttribute("PartCount", Parts.Count);

      if (Parts.Count == 0)
      {
        // Must run before MD5 and Length are read below, because it may replace _InternedBuffer.
        Upgrade();
        string name = MeshModelExtensions.GetNameWithoutCadExtension(Name) + ".meshModel";
        // If this field should be accessible somewhere else, provide a method similar to "RawDataEntryStorage.Write"
        node.WriteRawData(_InternedBuffer, name, true, (s, data) => data.Buffer.Buffer.WriteToStream(s), false, MD5.Value, true, Length);
      }
      else
      {
        node.PushNode(nameof(Metadata));
        node.WriteRawData(Metadata, MeshModelExtensions.GetNameWithoutCadExtension(Name) + "_Metadata.xml", true, (s, m) => m.WriteTo(s, true), true);
        node.PopNode();

        if (Thumbnail != null)
        {
          node.PushNode("PreviewImage");
          node.WriteRawData(Thumbnail, MeshModelExtensions.GetNameWithoutCadExtension(Name) + "_PreviewImage.png", true, (s, t) => s.Write(t, 0, t.Length), true);
          node.PopNode();
        }

        for (int i = 0; i < Parts.Count; i++)
        {
          MemoryEfficientCadData part = Parts[i];
          part.Upgrade();
          node.PushNode("Part");
          string name = MeshModelExtensions.GetNameWithoutCadExtension(part.Name) + ".meshModel";
          // If this field should be accessible somewhere else, provide a method similar to "RawDataEntryStorage.Write"
          node.WriteRawData(part._InternedBuffer, name, true, (s, data) => data.Buffer.Buffer.WriteToStream(s), false, part.MD5.Value, true, part.Length);
          node.PopNode();
        }
      }
    }

    /// <summary>
    /// Mirrors Serialize. PartCount 0 yields a lazily loaded buffer-backed instance, and otherwise
    /// child nodes are matched by name, unknown names are ignored and parts keep read order. A
    /// missing Metadata node leaves metadata null, and the private constructor then throws
    /// ArgumentNullException.
    /// </summary>
    public static MemoryEfficientCadData Deserialize(IReadableNode node)
    {
      string name = node.ReadStringAttribute("Name");
      int partCount = node.ReadIntegerAttribute("PartCount");

      if (partCount == 0)
      {
        return node.ReadRawData(e => new MemoryEfficientCadData(e));
      }
      else
      {
        MeshModelMetadata metadata = null;
        byte[] thumbnail = null;
        List<MemoryEfficientCadData> parts = new List<MemoryEfficientCadData>(partCount);
        foreach (IReadableNode childNode in node.ReadNodes())
        {
          switch (childNode.Name)
          {
            case nameof(Metadata):
              metadata = childNode.ReadRawData(e => MeshModelMetadata.ReadFrom(e.GetSerializedObjectStream()));
              break;
            case "PreviewImage":
              thumbnail = childNode.ReadRawData(e => e.GetSerializedObjectBuffer().Buffer.ToArray());
              break;
            case "Part":
              MemoryEfficientCadData part = childNode.ReadRawData(e => new MemoryEfficientCadData(e));
              parts.Add(part);
              break;
          }
        }
        return new MemoryEfficientCadData(name, metadata, thumbnail, parts);
      }
    }

    #endregion

    #region nested type: InternedMemoryBuffer

    /// <summary>
    /// Shared node for one serialized buffer: an optional comparison hash, weak back-references to
    /// the instances using it, and a weak link to its upgraded successor.
    /// </summary>
    private class InternedMemoryBuffer
    {
      /// <summary>
      /// Weak, so the successor can be collected once no instance uses it; UpgradeData then returns
      /// null and Upgrade serializes again.
      /// </summary>
      private WeakReference<InternedMemoryBuffer> _UpgradeData;

      #region construction & destruction

      public InternedMemoryBuffer(HashedMemoryBuffer buffer = null, Guid? comparisonHash = null)
      {
        Buffer = buffer;
        ComparisonHash = comparisonHash;
      }

      #endregion

      #region properties

      public HashedMemoryBuffer Buffer { get; }

      public Guid? ComparisonHash { get; }

      /// <summary>
      /// Weak references, so tracking sharers never keeps an instance alive; dead entries are
      /// dropped when InternSerializedMesh rebuilds the list.
      /// </summary>
      public List<WeakReference<MemoryEfficientCadData>> SameData { get; } = new List<WeakReference<MemoryEfficientCadData>>();

      public InternedMemoryBuffer UpgradeData
      {
        get => _UpgradeData != null && _UpgradeData.TryGetTarget(out InternedMemoryBuffer data) ? data : null;
        set => _UpgradeData = value != null ? new WeakReference<InternedMemoryBuffer>(value) : null;
      }

      #endregion
    }

    #endregion

    #region nested type: InternedMemoryBufferInterningEqualityComparer

    /// <summary>
    /// Buffers still backed by a DataHandler are never equal. When both sides have a comparison
    /// hash, only the hashes are compared; otherwise HashedMemoryBuffer.Equals decides.
    /// </summary>
    private class InternedMemoryBufferInterningEqualityComparer : IEqualityComparer<InternedMemoryBuffer>
    {
      #region implemented interfaces

      public bool Equals(InternedMemoryBuffer x, InternedMemoryBuffer y)
      {
        if (x.Buffer.DataHandler != null || y.Buffer.DataHandler != null)
          return false;

        if (x.ComparisonHash.HasValue && y.ComparisonHash.HasValue)
          return x.ComparisonHash.Equals(y.ComparisonHash);

        return x.Buffer.Equals(y.Buffer);
      }

      public int GetHashCode(InternedMemoryBuffer obj)
      {
        // Only the length feeds the hash, so buffers of different length land in separate buckets
        // and the full Equals runs only for same-length candidates.
        return obj.Buffer.Length.GetHashCode();
      }

      #endregion
    }

    #endregion
  }
}
