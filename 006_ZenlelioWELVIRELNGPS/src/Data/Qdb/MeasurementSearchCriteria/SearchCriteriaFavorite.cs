/*
 * Reads and writes a named, described set of saved search criteria as versioned XML, either from a
 * stream or from a file path. Loading goes through LoadCore, which checks the file's version
 * against the running assembly's version and then lets the serializer call BeginDeserialization,
 * Deserialize for each child element and EndDeserialization on the new object. After that it fills
 * in a missing name or description. Saving wraps Serialize in a QdbSearchCriteriaFavorite root
 * node stamped with SaveVersion. Errors on every public load or save path are logged and then
 * rethrown, so callers still see the original exception.
 */
using System;
using System.IO;
using System.Reflection;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria
{
    public class SearchCriteriaFavorite : IExtendedSerializable
    {
        #region Constructors

        public SearchCriteriaFavorite()
        {
            this.Reset();
        }

        /// <summary>
        /// Used only by Create. A null context is rejected, while a null name or description
        /// becomes an empty string, so the properties never start out null.
        /// </summary>
        private SearchCriteriaFavorite(SearchCriteriaFavoriteContext favoriteContext, string name, string description)
        {
            this.FavoriteContext = favoriteContext ?? throw new ArgumentNullException(nameof(favoriteContext));
            this.Name = name ?? "";
            this.Description = description ?? "";
        }

        #endregion

        #region Properties

        public SearchCriteriaFavoriteContext FavoriteContext { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        #endregion

        #region Private

        private void Reset()
        {
            this.FavoriteContext = new SearchCriteriaFavoriteContext();
            this.Name = "";
            this.Description = "";
        }

        /// <summary>
        /// Shared by both Load overloads, which add logging and file handling around it. The result
        /// starts from the parameterless constructor, so any element missing from the XML keeps its
        /// Reset default.
        /// </summary>
        private static SearchCriteriaFavorite LoadCore(Stream stream, string fallbackName, IInspectionPlanService inspectionPlanService)
        {
            var result = new SearchCriteriaFavorite();
            var readableNode = Deserializer.CreateXmlStreamDeserializer(stream);

            // A missing Version attribute is read as NoVersionAlias. A malformed attribute makes
            // the Version constructor throw, and Load then logs and rethrows that exception.
            var versionString = readableNode.HasAttribute("Version") ? readableNode.ReadStringAttribute("Version") : null;
            var version = versionString != null ? new Version(versionString) : NoVersionAlias;
            // Only Major and Minor are compared. A file whose build or revision is newer than
            // SaveVersion still loads, while a file one minor step ahead with the same major
            // throws MselTooNewException.
            if (version.Major > SaveVersion.Major || (version.Major == SaveVersion.Major && version.Minor > SaveVersion.Minor))
                throw new MselTooNewException(version, SaveVersion);

            // The version must be set on the context before Deserialize runs, because it is passed
            // on to BeginDeserialization and EndDeserialization of the nested objects.
            readableNode.Context.SetVersion(version);
            readableNode.Deserialize(result);

            // Both null and empty names are replaced, so a file without a Name element takes the
            // fallback name, for example the file name without its extension when loaded by path.
            if (string.IsNullOrEmpty(result.Name))
                result.Name = fallbackName;

            // A description is generated from the common criteria only when none was stored and a
            // connected inspection plan service was passed in. Otherwise an empty description
            // stays empty.
            if (string.IsNullOrEmpty(result.Description) && inspectionPlanService != null && inspectionPlanService.IsConnected)
                result.Description = new QdbSelectionTypeConverter(inspectionPlanService, false).ConvertToString(result.FavoriteContext.CommonSearchCriteria);

            return result;
        }

        #endregion

        #region Public static methods

        /// <summary>
        /// Takes the context from searchCriterion.ToPageContext(). The private constructor throws
        /// if that returns null.
        /// </summary>
        public static SearchCriteriaFavorite Create(string name, string description, SearchCriterion searchCriterion)
        {
            return new SearchCriteriaFavorite(searchCriterion.ToPageContext(), name, description);
        }

        public static SearchCriteriaFavorite Load(Stream stream, string fallbackName, IInspectionPlanService inspectionPlanService)
        {
            try
            {
                return LoadCore(stream, fallbackName, inspectionPlanService);
            }
            catch (Exception e)
            {
                Log.Error($"Unable to load {nameof(SearchCriteriaFavorite)}", e);
                throw;
            }
        }

        /// <summary>
        /// Returns null, after logging an error, when no file exists at the path. I/O and parse
        /// failures are logged with the path and rethrown, not turned into null.
        /// </summary>
        public static SearchCriteriaFavorite Load(string path, IInspectionPlanService inspectionPlanService)
        {
            try
            {
                if (File.Exists(path))
                {
                    var fallbackName=Path.GetFileNameWithoutExtension(path);
                    // FileShare.Read lets other readers open the file while it is being loaded.
                    using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                        return LoadCore(fileStream, fallbackName, inspectionPlanService);
                }

                Log.Error($"No {nameof(SearchCriteriaFavorite)} found at '{path}'");
            }
            catch (Exception e)
            {
                Log.Error($"Unable to load {nameof(SearchCriteriaFavorite)} from '{path}'", e);
                throw;
            }

            return null;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Writes the same root node name and Version attribute that LoadCore reads back.
        /// </summary>
        private void SaveCore(Stream stream)
        {
            using (var serializer = Serializer.CreateXmlStreamSerializer(stream))
            {
                serializer.PushNode("QdbSearchCriteriaFavorite");
                serializer.WriteStringAttribute("Version", SaveVersion.ToString());
                Serialize(serializer);
                serializer.PopNode();
            }
        }
        public void Save(Stream stream)
        {
            try
            {
                this.SaveCore(stream);
            }
            catch (Exception e)
            {
                Log.Error($"Unable to save {this.GetType().Name}", e);
                throw;
            }
        }

        public void Save(string path)
        {
            try
            {
                // FileMode.Create truncates an existing file before writing.
                using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
                    this.SaveCore(fileStream);
            }
            catch (Exception e)
            {
                Log.Error($"Unable to save {this.GetType().Name} to '{path}'", e);
                throw;
            }
        }

        #endregion

        #region IExtendedSerializable

        /// <summary>
        /// Reset installs a fresh FavoriteContext, so deserializing into an existing object
        /// discards its earlier name, description and criteria.
        /// </summary>
        public void BeginDeserialization(Version version)
        {
            Reset();
        }

        /// <summary>
        /// Returning false for an element tells the serializer the element was not consumed.
        /// Serialize writes only Name, Description and PageSearchCriteria, so the SearchCriteria
        /// and SerializedPageSearchCriteria cases are reachable only when reading XML that this
        /// class no longer produces.
        /// </summary>
        public bool Deserialize(IReadableNode node)
        {
            switch (node.Name)
            {
                case nameof(this.Name):
                    this.Name = node.ReadStringElement();
                    return true;

                case nameof(this.Description):
                    this.Description = node.ReadStringElement();
                    return true;

                case "PageSearchCriteria":
                    node.Deserialize(this.FavoriteContext);
                    return true;

                // This form carries only the common criteria, so AMS layers and AMS criteria keep
                // the defaults from Reset.
                case "SearchCriteria":
                    var commonSearchCriteria = new SearchCriteriaDescription();
                    node.Deserialize(commonSearchCriteria);
                    this.FavoriteContext.CommonSearchCriteria = commonSearchCriteria;
                    return true;

                case "SerializedPageSearchCriteria":
                    // The element's text is itself XML, in the form produced by
                    // SearchCriteriaFavoriteContext.GetSerializedRepresentation, and it is parsed
                    // by a second deserializer into the existing context.
                    var reader = Deserializer.CreateXmlStreamDeserializer(node.ReadStringElement());
                    reader.Deserialize(this.FavoriteContext);
                    return true;

                default:
                    return false;
            }
        }

        public void EndDeserialization(Version version)
        {
        }

        public void Serialize(IWritableNode node)
        {
            node.WriteStringElement(nameof(Name), Name);
            node.WriteStringElement(nameof(Description), Description);
            node.PushNode("PageSearchCriteria");
            node.Serialize(FavoriteContext);
            node.PopNode();
        }

        #endregion

        #region Fields

        protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger("QdbSearchCriteriaFavorite");

        public static readonly Version SaveVersion = Assembly.GetAssembly(typeof(SearchCriteriaFavorite)).GetName().Version;
        public const string Extension = ".msel";

        /// <summary>
        /// Version assumed for files that have no Version attribute. It is compared against
        /// SaveVersion like any stored version.
        /// </summary>
        public static readonly Version NoVersionAlias = new Version(6, 2);

        #endregion
    }
}
