/*
 * Converts camera, view-configuration and mesh-model settings to and from a tree of named nodes
 * with attributes, reading through IReadableNode and writing through IWritableNode. The public
 * generic Serialize and Deserialize pick a handler by the static type: a type implementing
 * ISerializable handles itself, and any other type is looked up in one of two type-keyed tables
 * built once when the class initializes. Composite settings write child elements through
 * WriteElement, which pushes a named node, fills it and pops it. Readers walk child nodes and
 * switch on their names, so element and attribute names must match on both sides. Several writers
 * skip values equal to the type's Default, and the matching readers fall back to Default when an
 * attribute is absent, so omitted values still round-trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Zenlelio.WELVIREL.NGPS.Data.Assets;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.DortaRa.SimpleX;
using Zenlelio.DortaRa.SimpleX.Extensions;

namespace Zenlelio.WELVIREL.PiWeb.Meshmodels
{
    public static class SerializationHelpers
    {
        /// <summary>
        /// Readers keyed by exact type; Deserialize&lt;TValue&gt; looks up typeof(TValue) here only
        /// when the type does not implement ISerializable, so a derived type or an interface finds
        /// no entry.
        /// </summary>
        private static readonly Dictionary<Type, Func<IReadableNode, Object>> Deserializers = CreateDeserializers();

        /// <summary>
        /// Writers keyed by exact type, holding fewer types than the reader table.
        /// WriteElement&lt;T&gt; and SerializeSequence&lt;T&gt; reach the typed Serialize overloads
        /// only through this table unless the value implements ISerializable.
        /// </summary>
        private static readonly Dictionary<Type, Action<IWritableNode, Object>> Serializers = CreateSerializers();

        private static Dictionary<Type, Func<IReadableNode, Object>> CreateDeserializers()
        {
            // The bare Deserialize entry binds to the private CameraConfiguration reader, because
            // the generic overload's TValue cannot be inferred from the delegate's parameters.
            return new Dictionary<Type, Func<IReadableNode, Object>>
            {
                { typeof (Position3), node => DeserializePosition3(node) },
                { typeof (CameraState), DeserializeCameraState },
                { typeof(SceneViewConfiguration), DeserializeSceneViewConfiguration },
                { typeof (CadViewConfiguration), DeserializeCadViewConfiguration },
                { typeof (CameraConfiguration), Deserialize },
                { typeof(CadEditorConfiguration), DeserializeCadEditorConfiguration },
                { typeof(MeshModelProperties), DeserializeMeshModelProperties },
                { typeof(Dictionary<Guid, MeshModelProperties>), DeserializeMeshModelPropertiesDictionary },
                { typeof(Dictionary<Guid, MeshModelUpdateSettings>), DeserializeMeshModelUpdateSettingsDictionary },
                { typeof(String), node => node.ReadStringElement() }
            };
        }

        private static Dictionary<Type, Action<IWritableNode, Object>> CreateSerializers()
        {
            return new Dictionary<Type, Action<IWritableNode, Object>>
            {
                { typeof (String), (serializer, value) => serializer.WriteString((string) value) },
                { typeof (CadViewConfiguration), (serializer, value) => serializer.Serialize((CadViewConfiguration) value) },
                { typeof (SceneViewConfiguration), (serializer, value) => serializer.Serialize((SceneViewConfiguration) value) },
                { typeof (CameraConfiguration), (serializer, value) => serializer.Serialize((CameraConfiguration) value) },
                { typeof (CameraState), (serializer, value) => serializer.Serialize((CameraState) value) }
            };
        }

        /// <summary>
        /// Position and target are mapped into world space through the camera's Transform. The
        /// target is the position plus the look direction, and the up direction is normalized. The
        /// view volume is square and centred on the view axis: a width of 10 gives x and y both
        /// from -5 to 5, whatever the viewport's aspect ratio.
        /// </summary>
        public static CameraState Convert(this OrthographicCamera camera)
        {
            var position = camera.Transform.Transform(camera.Position).Convert();

            var target = camera.Transform.Transform(camera.Position + camera.LookDirection).Convert();

            var verticalDirection = camera.Transform.Transform(camera.UpDirection).Convert().Normalize();

            var width = (float)camera.Width;
            // Near and far distances are clamped, so a camera with near 0 and far 1e6 is stored as
            // 0.1 and 20000.
            var nearPlaneDistance = (float)System.Math.Max(0.1, camera.NearPlaneDistance);
            var farPlaneDistance = (float) System.Math.Min(20000d, camera.FarPlaneDistance);

            var viewVolume = new ViewVolume(-0.5f * width, 0.5f * width, -0.5f * width, 0.5f * width,
                nearPlaneDistance, farPlaneDistance);

            return CameraState.Create().SetPosition(position).SetTarget(target).SetVerticalDirection(verticalDirection)
                .SetViewVolume(viewVolume).ToCameraState();
        }

        /// <summary>
        /// Writes four child elements whose names and attributes DeserializeCameraState reads back,
        /// in the order Position, Target, VerticalDirection, ViewVolume.
        /// </summary>
        public static void Serialize(this IWritableNode node, CameraState cameraState)
        {
            node.WriteElement("Position", cameraState.Position);
            node.WriteElement("Target", cameraState.Target);
            node.WriteElement("VerticalDirection", cameraState.VerticalDirection);
            node.WriteElement("ViewVolume", cameraState.ViewVolume);
        }

        /// <summary>
        /// Starts from the builder's initial state and sets only what is present. Unknown child
        /// names are ignored, a missing child leaves the builder's value as it was, and a repeated
        /// name overwrites the earlier one.
        /// </summary>
        private static CameraState DeserializeCameraState(IReadableNode node)
        {
            var builder = CameraState.Create();

            foreach (var subNode in node.ReadNodes())
                switch (subNode.Name)
                {
                    case "Position":
                        builder.SetPosition(subNode.ReadElement());
                        break;
                    case "Target":
                        builder.SetTarget(subNode.ReadElement());
                        break;
                    case "VerticalDirection":
                        // The direction is passed through UnitDirection3.Normalize on read, even
                        // though the writer stores the components as they are.
                        builder.SetVerticalDirection(subNode.ReadUnitDirection3Element());
                        break;
                    case "ViewVolume":
                        builder.SetViewVolume(subNode.ReadViewVolumeElement());
                        break;
                }

            return builder.ToCameraState();
        }

        /// <summary>
        /// Writes only the flags that differ from Default, so an all-default configuration produces
        /// a node with no attributes. The reader restores the omitted flags from the same Default.
        /// </summary>
        public static void Serialize(this IWritableNode node, SceneViewConfiguration configuration)
        {
            if (configuration.AntialiasingActivated != SceneViewConfiguration.Default.AntialiasingActivated)
                node.WriteBooleanAttribute("AntialiasingActivated", configuration.AntialiasingActivated);

            if (configuration.IsCoordinateSystemVisible != SceneViewConfiguration.Default.IsCoordinateSystemVisible)
                node.WriteBooleanAttribute("IsCoordinateSystemVisible", configuration.IsCoordinateSystemVisible);

            if (configuration.IsViewCoordinateSystemVisible != SceneViewConfiguration.Default.IsViewCoordinateSystemVisible)
                node.WriteBooleanAttribute("IsViewCoordinateSystemVisible", configuration.IsViewCoordinateSystemVisible);

            if (configuration.IsRotationCenterVisible != SceneViewConfiguration.Default.IsRotationCenterVisible)
                node.WriteBooleanAttribute("IsRotationCenterVisible", configuration.IsRotationCenterVisible);
        }

        /// <summary>
        /// Each attribute is optional and falls back to the matching Default flag.
        /// </summary>
        private static SceneViewConfiguration DeserializeSceneViewConfiguration(IReadableNode node)
        {
            var antialiasingActivated = node.HasAttribute("AntialiasingActivated") ? node.ReadBooleanAttribute("AntialiasingActivated") : SceneViewConfiguration.Default.AntialiasingActivated;
            var isCoordinateSystemVisible = node.HasAttribute("IsCoordinateSystemVisible") ? node.ReadBooleanAttribute("IsCoordinateSystemVisible") : SceneViewConfiguration.Default.IsCoordinateSystemVisible;
            var isViewCoordinateSystemVisible = node.HasAttribute("IsViewCoordinateSystemVisible") ? node.ReadBooleanAttribute("IsViewCoordinateSystemVisible") : SceneViewConfiguration.Default.IsViewCoordinateSystemVisible;
            var isRotationCenterVisible = node.HasAttribute("IsRotationCenterVisible") ? node.ReadBooleanAttribute("IsRotationCenterVisible") : SceneViewConfiguration.Default.IsRotationCenterVisible;

            return new SceneViewConfiguration(antialiasingActivated, isCoordinateSystemVisible, isViewCoordinateSystemVisible, isRotationCenterVisible);
        }

        /// <summary>
        /// Unlike the scene-view writer, this writes all four attributes every time. The
        /// UserDefined flag is stored under the name ModelUserDefined, and the HiddenLayers element
        /// is written only when at least one layer exists.
        /// </summary>
        public static void Serialize(this IWritableNode node, CadViewConfiguration configuration)
        {
            node.WriteBooleanAttribute("ShowEdges", configuration.ShowEdges);
            node.WriteBooleanAttribute("ShowMeshes", configuration.ShowMeshes);
            node.WriteDoubleAttribute("LineWidth", configuration.LineWidth);
            node.WriteBooleanAttribute("ModelUserDefined", configuration.UserDefined);

            if (configuration.HiddenLayers.Any())
                node.SerializeSequence("HiddenLayers", configuration.HiddenLayers);
        }

        private static CadViewConfiguration DeserializeCadViewConfiguration(this IReadableNode node)
        {
            var showEdges = node.HasAttribute("ShowEdges") ? node.ReadBooleanAttribute("ShowEdges") : CadViewConfiguration.Default.ShowEdges;
            var showMeshes = node.HasAttribute("ShowMeshes") ? node.ReadBooleanAttribute("ShowMeshes") : CadViewConfiguration.Default.ShowMeshes;
            // LineWidth is stored as a double and narrowed back to float here.
            var lineWidth = node.HasAttribute("LineWidth") ? (float)node.ReadDoubleAttribute("LineWidth") : CadViewConfiguration.Default.LineWidth;
            var userDefined = node.HasAttribute("ModelUserDefined") ? node.ReadBooleanAttribute("ModelUserDefined") : CadViewConfiguration.Default.UserDefined;

            var hiddenLayers = CadViewConfiguration.Default.HiddenLayers;
            // Only the first HiddenLayers child is used, and the loop breaks after it. With no
            // such child, Default's layers are kept. Items are read as strings through the String
            // entry of the reader table.
            foreach (var subNode in node.ReadNodes("HiddenLayers"))
            {
                hiddenLayers = subNode.DeserializeSequence<string>().ToArray();
                break;
            }

            // The mere presence of a Wireframe attribute, whatever its value, forces edges on and
            // meshes off, overriding ShowEdges and ShowMeshes. The writer above never emits this
            // attribute.
            if (node.HasAttribute("Wireframe"))
            {
                showEdges = true;
                showMeshes = false;
            }

            // The constructor takes showMeshes before showEdges, the reverse of the local
            // variables' order.
            return new CadViewConfiguration(showMeshes, showEdges, lineWidth, hiddenLayers, userDefined);
        }

        /// <summary>
        /// Each property is written as a named child element through WriteElement, matching the
        /// element names the CameraConfiguration reader switches on.
        /// </summary>
        public static void Serialize(this IWritableNode node, CameraConfiguration configuration)
        {
            node.WriteElement("CameraState", configuration.CameraState);
            node.WriteElement("HomeCameraState", configuration.HomeCameraState);
            node.WriteElement("RotationCenter", configuration.RotationCenter);
            node.WriteElement("HomeRotationCenter", configuration.HomeRotationCenter);
        }

        /// <summary>
        /// Starts from CameraConfiguration.Default and applies each recognized child in document
        /// order. With and WithHomeSetting are chosen by argument type, CameraState or Position3.
        /// Unknown children are ignored, and a repeated child replaces the earlier value.
        /// </summary>
        private static CameraConfiguration Deserialize(this IReadableNode node)
        {
            var configuration = CameraConfiguration.Default;

            foreach (var subNode in node.ReadNodes())
            {
                var elementName = subNode.Name;
                switch (elementName)
                {
                    case "CameraState":
                        var cameraState = DeserializeCameraState(subNode);
                        configuration = configuration.With(cameraState);
                        break;

                    case "RotationCenter":
                        var rotationCenter = DeserializePosition3(subNode);
                        configuration = configuration.With(rotationCenter);
                        break;

                    case "HomeCameraState":
                        var homeCameraState = DeserializeCameraState(subNode);
                        configuration = configuration.WithHomeSetting(homeCameraState);
                        break;

                    case "HomeRotationCenter":
                        var homeRotationCenter = DeserializePosition3(subNode);
                        configuration = configuration.WithHomeSetting(homeRotationCenter);
                        break;
                }
            }

            return configuration;
        }

        /// <summary>
        /// Writes the three sub-configurations as child elements through the generic WriteElement,
        /// so each must be reachable through ISerializable or the writer table.
        /// </summary>
        public static void Serialize(this IWritableNode node, CadEditorConfiguration configuration)
        {
            node.WriteElement("CameraConfiguration", configuration.CameraConfiguration);
            node.WriteElement("CadViewConfiguration", configuration.CadViewConfiguration);
            node.WriteElement("SceneViewConfiguration", configuration.SceneViewConfiguration);
        }

        /// <summary>
        /// Same pattern as the camera reader: begins from Default, replaces only the parts whose
        /// child element is present and ignores other names.
        /// </summary>
        private static CadEditorConfiguration DeserializeCadEditorConfiguration(this IReadableNode node)
        {
            var configuration = CadEditorConfiguration.Default;

            foreach (var subNode in node.ReadNodes())
            {
                var elementName = subNode.Name;
                switch (elementName)
                {
                    case "CameraConfiguration":
                        var cameraState = Deserialize(subNode);
                        configuration = configuration.With(cameraState);
                        break;

                    case "CadViewConfiguration":
                        var cadViewConfiguration = DeserializeCadViewConfiguration(subNode);
                        configuration = configuration.With(cadViewConfiguration);
                        break;

                    case "SceneViewConfiguration":
                        var sceneViewConfiguration = DeserializeSceneViewConfiguration(subNode);
                        configuration = configuration.With(sceneViewConfiguration);
                        break;
                }
            }

            return configuration;
        }

        /// <summary>
        /// Color, EdgeColor and Opacity are omitted when null or equal to Default, and IsVisible
        /// when equal to Default. Opacity is written as an integer attribute.
        /// </summary>
        public static void Serialize(this IWritableNode node, MeshModelProperties configuration)
        {
            if (configuration.Color != null && configuration.Color != MeshModelProperties.Default.Color)
                node.WriteColorAttribute("Color", configuration.Color.Value);

            if (configuration.EdgeColor != null && configuration.EdgeColor != MeshModelProperties.Default.EdgeColor)
                node.WriteColorAttribute("EdgeColor", configuration.EdgeColor.Value);

            if (configuration.IsVisible != MeshModelProperties.Default.IsVisible)
                node.WriteBooleanAttribute("IsVisible", configuration.IsVisible);

            if (configuration.Opacity != null && configuration.Opacity != MeshModelProperties.Default.Opacity)
                node.WriteIntegerAttribute("Opacity", configuration.Opacity.Value);
        }

        /// <summary>
        /// Each missing attribute takes Default's value. Opacity is read as an integer and narrowed
        /// to byte.
        /// </summary>
        private static MeshModelProperties DeserializeMeshModelProperties(this IReadableNode node)
        {
            var isVisible = node.HasAttribute("IsVisible") ? node.ReadBooleanAttribute("IsVisible") : MeshModelProperties.Default.IsVisible;
            var color= node.HasAttribute("Color") ? node.ReadColorAttribute("Color") : (Color?)MeshModelProperties.Default.Color;
            var edgeColor = node.HasAttribute("EdgeColor") ? node.ReadColorAttribute("EdgeColor") : (Color?)MeshModelProperties.Default.EdgeColor;
            var opacity= node.HasAttribute("Opacity") ? (byte)node.ReadIntegerAttribute("Opacity") : MeshModelProperties.Default.Opacity;

            return new MeshModelProperties(isVisible, color, opacity, edgeColor);
        }

        /// <summary>
        /// Each entry becomes an Entry child carrying a Guid attribute, with the property
        /// attributes written onto that same node by the MeshModelProperties overload. An empty
        /// dictionary writes nothing.
        /// </summary>
        public static void Serialize(this IWritableNode node, Dictionary<Guid, MeshModelProperties> configurations)
        {
            foreach (var entry in configurations)
            {
                node.PushNode("Entry");
                node.WriteGuidAttribute("Guid", entry.Key);

                node.Serialize(entry.Value);

                node.PopNode();
            }
        }

        /// <summary>
        /// Entries are read in order, and Dictionary.Add throws ArgumentException if two entries
        /// carry the same Guid. Values go through the generic Deserialize, so the reader-table
        /// entry is used unless MeshModelProperties implements ISerializable.
        /// </summary>
        private static Dictionary<Guid, MeshModelProperties> DeserializeMeshModelPropertiesDictionary(this IReadableNode node)
        {
            var result = new Dictionary<Guid, MeshModelProperties>();

            foreach (var subNode in node.ReadNodes("Entry"))
            {
                var guid = subNode.ReadGuidAttribute("Guid");

                var settings = subNode.Deserialize<MeshModelProperties>();

                result.Add(guid, settings);
            }

            return result;
        }

        /// <summary>
        /// MeshModelUpdateSettings has no writer-table entry, so writing it through the generic
        /// Serialize succeeds only if the value implements ISerializable. This matches the reader
        /// below, which calls the instance's own Deserialize.
        /// </summary>
        public static void Serialize(this IWritableNode node, Dictionary<Guid, MeshModelUpdateSettings> configurations)
        {
            foreach (var entry in configurations)
            {
                node.PushNode("Entry");
                node.WriteGuidAttribute("Guid", entry.Key);
                node.Serialize(entry.Value);
                node.PopNode();
            }
        }

        /// <summary>
        /// Creates each settings object with its parameterless constructor, then lets it fill
        /// itself from the Entry node. A duplicate Guid makes Add throw.
        /// </summary>
        private static Dictionary<Guid, MeshModelUpdateSettings> DeserializeMeshModelUpdateSettingsDictionary(this IReadableNode node)
        {
            var result = new Dictionary<Guid, MeshModelUpdateSettings>();

            foreach (var subNode in node.ReadNodes("Entry"))
            {
                var guid = subNode.ReadGuidAttribute("Guid");
                
                var settings = new MeshModelUpdateSettings();
                settings.Deserialize(subNode);

                result.Add(guid, settings);
            }

            return result;
        }

        /// <summary>
        /// Coordinates are widened to double attributes here and cast back to float by
        /// DeserializePosition3, so X, Y and Z must all be present when reading.
        /// </summary>
        public static void Serialize(this IWritableNode node, Position3 position)
        {
            node.WriteDoubleAttribute("X", position.X);
            node.WriteDoubleAttribute("Y", position.Y);
            node.WriteDoubleAttribute("Z", position.Z);
        }

        private static Position3 DeserializePosition3(IReadableNode node)
        {
            return new Position3((float)node.ReadDoubleAttribute("X"), (float)node.ReadDoubleAttribute("Y"), (float)node.ReadDoubleAttribute("Z"));
        }

        /// <summary>
        /// This typed overload is preferred at compile time over WriteElement&lt;T&gt; for
        /// Position3 arguments, so positions skip the writer table.
        /// </summary>
        private static void WriteElement(this IWritableNode node, string elementName, Position3 position)
        {
            node.PushNode(elementName);
            node.Serialize(position);
            node.PopNode();
        }

        /// <summary>
        /// Components are written as they are under X, Y and Z, the same names
        /// ReadUnitDirection3Element reads.
        /// </summary>
        private static void WriteElement(this IWritableNode node, string elementName, UnitDirection3 unitDirection)
        {
            node.PushNode(elementName);
            node.WriteDoubleAttribute("X", unitDirection.X);
            node.WriteDoubleAttribute("Y", unitDirection.Y);
            node.WriteDoubleAttribute("Z", unitDirection.Z);
            node.PopNode();
        }

        /// <summary>
        /// The six bounds are written in the same order the ViewVolume constructor takes them in
        /// ReadViewVolumeElement.
        /// </summary>
        private static void WriteElement(this IWritableNode node, string elementName, ViewVolume viewVolume)
        {
            node.PushNode(elementName);
            node.WriteDoubleAttribute("MinX", viewVolume.MinX);
            node.WriteDoubleAttribute("MaxX", viewVolume.MaxX);
            node.WriteDoubleAttribute("MinY", viewVolume.MinY);
            node.WriteDoubleAttribute("MaxY", viewVolume.MaxY);
            node.WriteDoubleAttribute("MinZ", viewVolume.MinZ);
            node.WriteDoubleAttribute("MaxZ", viewVolume.MaxZ);
            node.PopNode();
        }

        /// <summary>
        /// Because value is only a T here, the call binds to the generic Serialize&lt;TValue&gt;.
        /// The typed overloads are therefore reached only through ISerializable or the writer
        /// table.
        /// </summary>
        private static void WriteElement<T>(this IWritableNode node, string elementName, T value)
        {
            node.PushNode(elementName);
            node.Serialize(value);
            node.PopNode();
        }

        /// <summary>
        /// The type attribute holds the CLR type name, such as System.String for strings;
        /// DeserializeSequence does not read it back. Each item becomes an Item child through
        /// WriteElement&lt;T&gt;.
        /// </summary>
        private static void SerializeSequence<T>(this IWritableNode node, string elementName, IEnumerable<T> items)
        {
            node.PushNode(elementName);
            node.WriteStringAttribute("type", typeof(T).ToString());

            foreach (var item in items)
                node.WriteElement("Item", item);

            node.PopNode();
        }

        /// <summary>
        /// Dispatch uses the static TValue for the table lookup and the runtime value for the
        /// ISerializable test. A derived object passed as its base type therefore uses the base
        /// type's table entry. If neither path applies, an InvalidOperationException is thrown.
        /// </summary>
        public static void Serialize<TValue>(this IWritableNode node, TValue value)
        {
            var type = typeof(TValue);
            if (value is ISerializable serializable)
                serializable.Serialize(node);
            else if (Serializers.TryGetValue(type, out var serializer))
                serializer(node, value);
            else
                throw new InvalidOperationException(String.Format("Can not serialize objects of type {0}.", typeof(TValue)));
        }

        /// <summary>
        /// ISerializable types are created through Activator.CreateInstance with nonPublic set to
        /// true, so a private parameterless constructor is enough. A type without one makes
        /// CreateInstance throw. Every other type must have an exact entry in the reader table.
        /// </summary>
        public static TValue Deserialize<TValue>(this IReadableNode node)
        {
            var type = typeof(TValue);
            if (type.GetInterface(typeof(ISerializable).FullName) != null)
            {
                var obj = (ISerializable)Activator.CreateInstance(typeof(TValue), true);

                obj.Deserialize(node);

                return (TValue)obj;
            }

            if (Deserializers.TryGetValue(type, out var deserializer))
                return (TValue)deserializer(node);

            throw new InvalidOperationException(String.Format("Can not deserialize objects of type {0}.", typeof(TValue)));
        }

        private static Position3 ReadElement(this IReadableNode node) => DeserializePosition3(node);

        /// <summary>
        /// Rebuilds the direction from the X, Y and Z attributes through UnitDirection3.Normalize.
        /// </summary>
        private static UnitDirection3 ReadUnitDirection3Element(this IReadableNode node) => UnitDirection3.Normalize((float)node.ReadDoubleAttribute("X"), (float)node.ReadDoubleAttribute("Y"), (float)node.ReadDoubleAttribute("Z"));

        /// <summary>
        /// The attribute order matches the constructor's parameter order (MinX, MaxX, MinY, MaxY,
        /// MinZ, MaxZ).
        /// </summary>
        private static ViewVolume ReadViewVolumeElement(this IReadableNode node)
        {
            return new ViewVolume((float)node.ReadDoubleAttribute("MinX"), (float)node.ReadDoubleAttribute("MaxX"),
                (float)node.ReadDoubleAttribute("MinY"), (float)node.ReadDoubleAttribute("MaxY"),
                (float)node.ReadDoubleAttribute("MinZ"), (float)node.ReadDoubleAttribute("MaxZ"));
        }

        /// <summary>
        /// Select is deferred, so Item nodes are read only as the result is enumerated. The
        /// HiddenLayers reader forces that with ToArray inside its loop.
        /// </summary>
        private static IEnumerable<T> DeserializeSequence<T>(this IReadableNode node)
        {
            return node.ReadNodes("Item").Select(subNode => subNode.Deserialize<T>());
        }
    }
}
