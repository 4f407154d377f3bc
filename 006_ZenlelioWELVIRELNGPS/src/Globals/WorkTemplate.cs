using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.PiWeb.Common.Components;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Globals
{
	/// <summary>
	/// A stored page or a stored set of elements (*.wtx), used as page or element template and for
	/// default values. The content is kept as written and instantiated anew on every GetInstance,
	/// so each caller gets objects of its own.
	/// </summary>
	public class WorkTemplate
	{
		#region Fields

		private readonly string _Content;

		#endregion

		#region Constructors

		private WorkTemplate(WorkTemplateType templateType, string name, string description, Version version, string innerTypeName, string content)
		{
			TemplateType = templateType;
			Name = name;
			Description = description;
			Version = version;
			_Content = content;
			// A type that is not available here leaves the inner type null.
			InnerTemplateType = string.IsNullOrEmpty(innerTypeName) ? null : String2Type.StringToType(innerTypeName);
		}

		#endregion

		#region Properties

		public WorkTemplateType TemplateType { get; }

		public string Name { get; }

		public string Description { get; }

		/// <summary>
		/// The format version the template was written in.
		/// </summary>
		public Version Version { get; }

		/// <summary>
		/// The type of the first element of an element template, or of the page of a page
		/// template; null when that type is not available.
		/// </summary>
		public Type InnerTemplateType { get; }

		#endregion

		#region Creation

		/// <summary>
		/// A page template holding a copy of <paramref name="page"/>. The category and thumbnail
		/// of the template browser are not part of this file format.
		/// </summary>
		public static WorkTemplate FromPage(Page page, string name, string description, string category, MemoryEfficientImage thumbnail)
		{
			if (page == null)
				throw new ArgumentNullException(nameof(page));

			var content = WriteContent(node =>
			{
				node.PushNode("Page");
				node.WriteTypeInfo(page);
				page.Serialize(node);
				node.PopNode();
			});

			return new WorkTemplate(WorkTemplateType.Page, name, description, Report.SaveVersion, String2Type.TypeToString(page.GetType()), content);
		}

		public static WorkTemplate FromElements(Element.Element[] elements, string name, string description)
		{
			if (elements == null)
				throw new ArgumentNullException(nameof(elements));

			var content = WriteContent(node =>
			{
				foreach (var element in elements)
				{
					node.PushNode("Element");
					node.WriteTypeInfo(element);
					element.Serialize(node);
					node.PopNode();
				}
			});

			var innerType = elements.Length > 0 ? String2Type.TypeToString(elements[0].GetType()) : null;
			return new WorkTemplate(WorkTemplateType.Element, name, description, Report.SaveVersion, innerType, content);
		}

		private static string WriteContent(Action<IWritableNode> write)
		{
			using (var stream = new MemoryStream())
			{
				using (var serializer = Serializer.CreateXmlStreamSerializer(stream))
				{
					serializer.WriteStartElementWithVersion("Content", Report.SaveVersion);
					write(serializer);
					serializer.PopNode();
				}

				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		#endregion

		#region Instantiation

		/// <summary>
		/// A new page for a page template, or new elements for an element template. Objects whose
		/// type is not available here are left out.
		/// </summary>
		public object GetInstance(IInstanceResolver instanceResolver)
		{
			var root = Deserializer.CreateXmlStreamDeserializer(_Content);
			root.Context.SetVersion(Version);
			root.Context.InstanceResolver = instanceResolver;

			if (TemplateType == WorkTemplateType.Page)
			{
				var pageNode = root.ReadNodes("Page").FirstOrDefault();
				if (pageNode == null)
					return null;

				var page = pageNode.CreateObjectFromTypeInfo() as Page ?? instanceResolver.Resolve<Page>();
				pageNode.Deserialize(page);
				// A page made from a template is a new page.
				page.MakeUniqueLinkIDRecursively();
				return page;
			}

			var elements = new List<Element.Element>();
			foreach (var elementNode in root.ReadNodes("Element"))
			{
				if (elementNode.CreateObjectFromTypeInfo() is Element.Element element)
				{
					elementNode.Deserialize(element);
					elements.Add(element);
				}
			}

			return elements.ToArray();
		}

		#endregion

		#region Loading and saving

		/// <summary>
		/// Reads a template file; null when the file holds no work template.
		/// </summary>
		public static WorkTemplate Load(string path)
		{
			var root = Deserializer.CreateXmlStreamDeserializer(File.ReadAllText(path, Encoding.UTF8));
			if (root.Name != "WorkTemplate")
				return null;

			var version = root.HasAttribute("Version") ? new Version(root.ReadStringAttribute("Version")) : Report.SaveVersion;
			var templateType = WorkTemplateType.Page;
			string name = null;
			string description = null;
			string innerTypeName = null;
			string content = null;

			foreach (var node in root.ReadNodes())
			{
				switch (node.Name)
				{
					case "TemplateType":
						templateType = node.ReadEnumElement<WorkTemplateType>();
						break;
					case "Name":
						name = node.ReadStringElement();
						break;
					case "Description":
						description = node.ReadStringElement();
						break;
					case "InnerTemplateType":
						innerTypeName = node.ReadStringElement();
						break;
					case "Content":
						content = node.ReadStringElement();
						break;
				}
			}

			if (content == null)
				return null;

			return new WorkTemplate(templateType, name ?? Path.GetFileNameWithoutExtension(path), description, version, innerTypeName, content);
		}

		/// <summary>
		/// Writes the template; an existing file is replaced only with <paramref name="overwrite"/>.
		/// The folder is created when missing.
		/// </summary>
		public void Save(string path, bool overwrite)
		{
			if (!overwrite && File.Exists(path))
				throw new IOException("The file '" + path + "' already exists.");

			var directory = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(directory))
				Directory.CreateDirectory(directory);

			using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
			using (var serializer = Serializer.CreateXmlStreamSerializer(stream))
			{
				serializer.WriteStartElementWithVersion("WorkTemplate", Version);
				serializer.WriteEnumElement("TemplateType", TemplateType);
				serializer.WriteStringElement("Name", Name ?? string.Empty);
				serializer.WriteStringElement("Description", Description ?? string.Empty);
				if (InnerTemplateType != null)
					serializer.WriteStringElement("InnerTemplateType", String2Type.TypeToString(InnerTemplateType));
				// The content is a document of its own and is stored as text.
				serializer.WriteStringElement("Content", _Content);
				serializer.PopNode();
			}
		}

		#endregion
	}
}
