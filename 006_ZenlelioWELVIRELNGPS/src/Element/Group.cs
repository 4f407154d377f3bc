/*
 * Group holds a set of sibling elements in its own ElementCollection and stands in for them as one
 * element. InitializeGroup moves the siblings out of their parent container and into the group,
 * placing the group at their top-left minimum. ReleaseGroup reverses this, putting the children
 * back at their recorded z-order indices. Geometry, bounds, hit testing and rendering are all
 * derived from the children, while Name and Category are expressions evaluated by the system
 * expression engine to build Description. A static cache keyed by member IDs carries Name,
 * Category and DataBinding from a released group to a later regrouping of the same elements, and
 * GroupModificationHelper adds selection criteria and a dashed bounding rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Zenlelio.WELVIREL.Globals;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.NGPS.Attributes;
using Zenlelio.WELVIREL.NGPS.Element.Design;
using Zenlelio.WELVIREL.NGPS.Element.MultiCharacteristic;
using Zenlelio.WELVIREL.NGPS.Element.Tooltips;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.NGPS.Property.Metadata;
using Zenlelio.WELVIREL.NGPS.Property.ViewModels;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Attributes;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using BrowsableAttribute = System.ComponentModel.BrowsableAttribute;

namespace Zenlelio.WELVIREL.NGPS.Element
{
	/// <summary>
	/// ToolboxVisible(false) keeps the type out of the toolbox; the creation path shown here is
	/// CreateGroup, besides deserialization.
	/// </summary>
	[Icon(typeof(Group))]
	[I18NTooltip("Tooltip", typeof(Group))]
	[I18NDescription("Description", typeof(Group))]
	[ToolboxVisible(false)]
	[DataBindingCondition(MultiCharacteristicType.AllCharacteristicsAndSubCharacteristics, true)]
	public class Group : Element, IElementCollection
	{
		/// <summary>
		/// Size starts at zero and is later set from the children's bounds. Removing
		/// NonProportionalSizeChange from the allowed transformations means the group can only be
		/// scaled uniformly.
		/// </summary>
		public Group() : base(UnitSize.Zero, AllowedTransformation.Default & ~AllowedTransformation.NonProportionalSizeChange)
		{
			CanOptimizeConnectionPoint = false;
			// The collection is created with this group as its owner and starts empty.
			Children = new ElementCollection(this, Array.Empty<Element>());
		}

		[I18NName("Prop.Name", typeof(Group))]
		[I18NDescription("Name", typeof(Group))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(PresenterType = typeof(FormulaPropertyViewModel))]
		[FormulaPropertyMetadata(HasMultilineSupport = false, AutoGrow = false)]
		public string Name
		{
			get => _Name;
			set
			{
				// Null is stored as "". Description is derived from Name, so its change is raised
				// as well, but only when Set reports that the value actually changed.
				if(Set(ref _Name, value ?? "", nameof(Name)))
					OnChanged(nameof(Description));
			}
		}

		[I18NName("Prop.Category", typeof(Group))]
		[I18NDescription("Category", typeof(Group))]
		[I18NCategory("General", typeof(WellKnownCategories))]
		[EditorProperty(PresenterType = typeof(FormulaPropertyViewModel))]
		[FormulaPropertyMetadata(HasMultilineSupport = false, AutoGrow = false)]
		public string Category
		{
			get => _Category;
			set
			{
				// Same rule as Name: null becomes "", and Description is notified only on a real
				// change.
				if(Set(ref _Category, value ?? "", nameof(Category)))
					OnChanged(nameof(Description));
			}
		}

		/// <summary>
		/// A new empty collection is returned on every get, so the group itself never offers
		/// connection points.
		/// </summary>
		[Browsable(false)]
		public override ConnectionPoints.ConnectionPointCollection ConnectionPoints => new ConnectionPoints.ConnectionPointCollection();

		protected override IEnumerable<Element> ChildItems => Children;

		/// <summary>
		/// The group's geometry and bounds come from its children, so any child change must
		/// invalidate the group.
		/// </summary>
		protected override bool InvalidateOnChildChange => true;

		public override string Description
		{
			get
			{
				// Category and Name are each evaluated and then joined with " - ". For example,
				// "A" and "B" give "A - B", an empty category with "B" gives "B", and both empty
				// give "".
				string category = Evaluate(Category);
				string name = Evaluate(Name);

				var sb = new StringBuilder();

				if(!string.IsNullOrEmpty(category))
					sb.Append(category);

				if(!string.IsNullOrEmpty(name))
				{
					if(sb.Length > 0)
						sb.Append(" - ");

					sb.Append(name);
				}

				return sb.ToString();
			}
		}

		public override TemplateInfo TemplateInfo
		{
			get
			{
				var templateInfo = base.TemplateInfo;

				// This fallback runs only when there is no base template, a parent exists and that
				// parent is not a Group. It checks direct child groups, those whose parent ID
				// equals this ID. A child description starting with "Box_NM_" or "Box_FM_" becomes
				// part of a fixed-format name, which is passed as both arguments. The loop does
				// not stop early, so the last match wins.
				if(templateInfo == null && Parent != null && Parent is not Group)
				{
					var firstChilds = ElementFinder.FindAll(this)
						.OfType<Group>();

					foreach(var child in firstChilds)
					{
						if(child.Parent.ID == ID)
						{
							var name = child.Description;

							if(name == null)
							{
								continue;
							}

							if(name.StartsWith("Box_NM_") || name.StartsWith("Box_FM_"))
							{
								var legacyMeasurementPointGroupName = "Messpunktauswertung " + name + " (alt)";
								templateInfo = OldMeasurementPointGroupTemplateInfo.Create(legacyMeasurementPointGroupName, legacyMeasurementPointGroupName);
							}
						}
					}
				}

				return templateInfo;
			}
			set => base.TemplateInfo = value;
		}

		/// <summary>
		/// The expression is parsed against SystemVariables, with this element as user data. The
		/// result's string is returned; if the result is null or the engine throws, the raw
		/// expression text is returned unchanged.
		/// </summary>
		private string Evaluate(string expression)
		{
			try
			{
				if(SystemExpressionEngine.ThreadInstance.ParseAndEval(SystemVariables,
						new PiWebSystemVarUserData(this),
						expression, "<user input>",
						null,
						out _) is { } obj)
				{
					return obj.ToString();
				}
			}
			catch(Exception)
			{
				return expression;
			}

			return expression;
		}

		/// <summary>
		/// The key is a comma-joined list of member IDs, and the value is (Name, Category,
		/// DataBinding). ReleaseGroup writes entries, and InitializeGroup reads and removes them.
		/// </summary>
		private static readonly Dictionary<string, Tuple<string, string, Data.DataBinding.DataBinding>> GroupPropertyCache = new Dictionary<string, Tuple<string, string, Data.DataBinding.DataBinding>>();

		/// <summary>
		/// With null or no elements, the returned group is empty and is not inserted into any
		/// container.
		/// </summary>
		public static Group CreateGroup(bool reuseCachedGroupProperties, params Element[] groupedElements)
		{
			var group = new Group();

			group.InitializeGroup(reuseCachedGroupProperties, groupedElements);

			return group;
		}

		protected void InitializeGroup(bool reuseCachedGroupProperties, params Element[] groupedElements)
		{
			if(groupedElements == null
				|| groupedElements.Length == 0)
				return;

			// Every element must share one parent; otherwise this throws before any state is
			// touched.
			if(!GroupPopupMenu.AllSameParent(groupedElements))
				throw new NotSupportedException("All elements for a group must belong to the same Container!");

			if(reuseCachedGroupProperties && groupedElements.Length > 0)
			{
				// The key is built exactly as in ReleaseGroup, with IDs ordered by hash code so
				// that the same set yields the same key in any order. The entry is removed once
				// used, so one release restores at most one later group.
				string guid = string.Join(",", groupedElements.Select(e => e.ID).OrderBy(i => i.GetHashCode()).Select(i => i.ToString()));
				Tuple<string, string, Data.DataBinding.DataBinding>? cachedProperties;
				if(GroupPropertyCache.TryGetValue(guid, out cachedProperties))
				{
					lock(GroupPropertyCache)
					{
						Name = cachedProperties.Item1;
						Category = cachedProperties.Item2;
						DataBinding = cachedProperties.Item3;
						GroupPropertyCache.Remove(guid);
					}
				}
			}

			// A parent that is not a Container stops the method here, after any cached properties
			// have been restored, leaving the group empty.
			if(groupedElements[0].Parent is not Container parentContainer)
				return;

			foreach(var col in groupedElements)
				col.Pinned = false;

			// Sorting by z order makes Children.AddRange keep the members' relative stacking.
			Array.Sort(groupedElements, new ZOrderComparer());

			DataBinding.MultiType = Data.DataBinding.DataBindingExtensions.GetDefaultMultiType(GetType());

			// The minimum location in mm becomes the group's location, and children are shifted by
			// it. For example, children at (10,5) and (4,12) put the group at (4,5), with the
			// children at (6,0) and (0,7).
			var minPosX = double.MaxValue;
			var minPosY = double.MaxValue;

			foreach(var element in groupedElements)
			{
				minPosX = Math.Min(minPosX, element.Transform.Location.AsMm.X);
				minPosY = Math.Min(minPosY, element.Transform.Location.AsMm.Y);
			}

			// check ZOrder
			_ZIndizes = new SlimDictionary<ElementID, int>();
			// Indices are recorded before RemoveRange changes them. ReleaseGroup reinserts the
			// children at these positions.
			foreach(var element in groupedElements)
			{
				if(element.Parent != null)
					_ZIndizes[element.ID] = ((Container)element.Parent).Children.IndexOf(element);
			}

			// remove old element from children repositories (ElementCollection)
			parentContainer.Children.RemoveRange(groupedElements);

			// A single element is replaced in place, so the group keeps its stacking slot. Several
			// elements put the group on top of the parent's children.
			if(groupedElements.Length == 1)
				parentContainer.Children.Insert(_ZIndizes[groupedElements[0].ID], this);
			else
				parentContainer.Children.Add(this);

			// transform element locations relative to new group
			foreach(var element in groupedElements)
				element.Transform.Location -= new UnitPoint(minPosX, minPosY);

			// Children are added only after their locations have been made relative to the group.
			Children.AddRange(groupedElements);

			Transform.Location = new UnitPoint(minPosX, minPosY);

			// Size comes from the bounds of the combined child geometry. The size argument and the
			// path are not used.
			CalculateElementPathAndBounds(Transform.Size, out var path, out var bounds);
			Transform.Size = new UnitSize(bounds.Size);
		}

		/// <summary>
		/// Only a group whose parent is a Container moves its children out. Otherwise the result is
		/// an empty array and nothing is cached.
		/// </summary>
		public Element[] ReleaseGroup(bool reuseCachedGroupProperties)
		{
			var groups = new List<Element>();

			if(Parent is Container parent)
			{
				foreach(var element in new ReadOnlyList<Element>(Children))
				{
					Children.Remove(element);

					// Adding the group's location reverses the subtraction made in
					// InitializeGroup, which returns the child to parent coordinates.
					element.Transform.Location += Transform.Location;

					// _ZIndizes is filled only by InitializeGroup, so the children of a loaded
					// group are appended instead. Children are visited in z order, so stored
					// indices are inserted from low to high.
					if(_ZIndizes != null
						&& _ZIndizes.ContainsKey(element.ID))
					{
						var index = _ZIndizes[element.ID];
						parent.Children.Insert(index, element);
					}
					else
					{
						parent.Children.Add(element);
					}

					groups.Add(element);
				}

				parent.Children.Remove(this);

				// optimize connector element child pairs
				Page?.OptimizeLinks(groups.SelectMany(e => ElementFinder.FindAll(e)));
			}

			if(reuseCachedGroupProperties && groups.Count > 0)
			{
				// cache properties until the group is regroupd, but cache forever since we don't know when all the elements are deleted
				// If elements are removed, we never remove the information from the cache
				string guid = string.Join(",", groups.Select(e => e.ID).OrderBy(i => i.GetHashCode()).Select(i => i.ToString()));
				lock(GroupPropertyCache)
				{
					// Rereading the same key overwrites the entry, so the newest release of a
					// member set wins.
					GroupPropertyCache[guid] = Tuple.Create(Name, Category, DataBinding);
				}
			}

			// All released elements and their descendants are flagged, matching the flag that
			// EndDeserialization sets on loaded groups.
			groups.SelectMany(e => ElementFinder.FindAll(e)).ForEach(e => e.HasGroupConnectionPoints = true);

			return groups.ToArray();
		}

		protected override void CalculateElementPathAndBounds(UnitSize size, out Geometry path, out Rect bounds)
		{
			path = CalculateElementGeometry();
			bounds = path.Bounds;
		}

		/// <summary>
		/// The cached hit-test path is reused only when its zoom is within 0.01 of the requested
		/// zoom. Otherwise the path is recomputed and not stored here.
		/// </summary>
		protected override Geometry InternalCalculateHitTestPath(double zoom, UnitSize? size)
		{
			if(CachedHitTestPath == null || !CachedHitTestPath.Item1.IsEqualTo(zoom, 0.01))
				return CalculateElementGeometry(zoom);

			return CachedHitTestPath.Item2;
		}

		/// <summary>
		/// Each child path is taken at the given zoom when one is passed, otherwise its element
		/// path. It is cloned so that setting Transform does not alter the child's own geometry. An
		/// empty group returns an empty GeometryGroup.
		/// </summary>
		private Geometry CalculateElementGeometry(double? zoom = null)
		{
			var islands = new List<Geometry>(Children.Count);

			foreach(var child in Children)
			{
				var elementPath = zoom != null ? child.CalculateHitTestPath(zoom.Value) : child.ElementPath;
				elementPath = elementPath.Clone();

				// create group transform when the child has a transformation, too.
				// otherwise just set the child transform because the default values are set to null.
				if(elementPath.Transform != null
					&& !elementPath.Transform.Value.IsIdentity)
				{
					// TransformGroup applies its children in order: the path's own transform
					// first, then the child's render transform.
					var transformgroup = new TransformGroup();
					transformgroup.Children.Add(elementPath.Transform);
					transformgroup.Children.Add(child.RenderTransform);
					elementPath.Transform = transformgroup;
				}
				else if(!child.RenderTransform.Value.IsIdentity)
				{
					elementPath.Transform = child.RenderTransform;
				}

				islands.Add(elementPath);
			}

			Geometry finalPath = new GeometryGroup
			{
				FillRule = FillRule.Nonzero
			};

			// One child is returned as is. With a zoom, all paths are unioned into one outline for
			// hit testing; without a zoom, they are kept as separate members of a Nonzero
			// GeometryGroup.
			if(islands.Count == 1)
			{
				finalPath = islands[0];
			}
			else if(zoom != null)
			{
				var first = true;

				foreach(var island in islands)
				{
					finalPath = first ? island : Geometry.Combine(finalPath, island, GeometryCombineMode.Union, null);
					first = false;
				}
			}
			else
			{
				foreach(var island in islands)
					((GeometryGroup)finalPath).Children.Add(island);
			}

			return finalPath;
		}

		protected override void RenderBorder(DrawingContext dc, ReportRenderOptions renderOptions)
		{
			// Only a full border is drawn. The offsets of half the pen thickness snap the stroke
			// to the bounds edges.
			if(Border.Type != BorderType.All)
				return;

			var pen = Border.Pen.CreatePen();
			var bounds = GetBounds(BoundsReference.Local);

			// shift to make border gets aligned exactly in the border of an groubed element
			dc.PushGuidelineSet(new GuidelineSet(
				new[] { bounds.Left - pen.Thickness / 2, bounds.Right - pen.Thickness / 2 },
				new[] { bounds.Top - pen.Thickness / 2, bounds.Bottom - pen.Thickness / 2 }));

			dc.DrawGeometry(null, pen, ElementPath);

			dc.Pop();
		}

		protected override void DoRender(DrawingContext dc, ReportRenderOptions renderOptions)
		{
			// Children render in collection order, which is their z order.
			foreach(var element in Children)
				element.Render(dc, renderOptions);
		}

		protected override void DoUpdateData()
		{
			foreach(var element in Children)
				element.UpdateData();
		}

		/// <summary>
		/// The center is the midpoint of the union of all non-Group descendants' bounds. Each
		/// descendant's bounds are mapped through its render transforms up to this group. The size
		/// argument is ignored.
		/// </summary>
		public override UnitPoint GetCenterPoint(UnitSize size)
		{
			var totalboundingbox = Rect.Empty;
			foreach(var element in ElementFinder.FindAll(this))
			{
				if(element is not Group)
				{
					totalboundingbox.Union(GetChildMatrix(element).TransformBounds(element.ElementPath.Bounds));
				}
			}

			return new UnitPoint(totalboundingbox.Left + totalboundingbox.Width / 2, totalboundingbox.Top + totalboundingbox.Height / 2);
		}

		/// <summary>
		/// The child's render matrix is multiplied by each ancestor's render matrix, stopping
		/// before this group, so the child's transform applies first. A child outside this group's
		/// subtree walks to the root.
		/// </summary>
		private Transform GetChildMatrix(Element child)
		{
			var matrix = child.RenderTransform.Value;

			var element = child.Parent;

			while(element != this && element != null)
			{
				matrix *= element.RenderTransform.Value;
				element = element.Parent;
			}

			return new MatrixTransform(matrix);
		}

		protected override ModificationHelper InitializeModificationHelper() => new GroupModificationHelper(this);

		public override IEnumerable<TooltipShape> FindElementsConnectedTo(PathInformation path)
		{
			// Results from all children are concatenated in child order.
			return Children.Aggregate(Enumerable.Empty<TooltipShape>(), (current, child) => current.Concat(child.FindElementsConnectedTo(path)));
		}

		public override void Serialize(IWritableNode node)
		{
			base.Serialize(node);

			// The backing fields decide whether to write, so empty Name or Category nodes are
			// omitted. Each child is written under "Children" with its type info so it can be
			// recreated on load.
			if(!string.IsNullOrEmpty(_Name))
				node.WriteStringElement(nameof(Name), Name);

			if(!string.IsNullOrEmpty(_Category))
				node.WriteStringElement(nameof(Category), Category);

			// children
			if(Children.Count > 0)
			{
				node.PushNode("Children");
				SerializeChildren(node);
				node.PopNode();
			}
		}

		public override bool Deserialize(IReadableNode node)
		{
			// Base nodes take precedence. Returning false for unknown names leaves them to the
			// caller. ScalingX and ScalingY each set a single zoom axis.
			if(base.Deserialize(node))
				return true;

			switch(node.Name)
			{
				case "Children":
					DeserializeChildren(node);
					break;
				case nameof(Name):
					// Backing fields are written directly, so no change notification or null
					// normalization takes place during loading.
					_Name = node.ReadStringElement();
					break;
				case nameof(Category):
					_Category = node.ReadStringElement();
					break;
				case "ScalingX": // group objects can only scale equally
					Transform.Zoom = new Point(node.ReadDoubleElement(), Transform.Zoom.Y);
					break;
				case "ScalingY": // group objects can only scale equally
					Transform.Zoom = new Point(Transform.Zoom.X, node.ReadDoubleElement());
					break;
				case "EdgeConnections":
					var edgeConnectionNodes = node.ReadNodes();
					foreach(var edgeConnectionNode in edgeConnectionNodes)
					{
					}

					break;
				default:
					return false;
			}

			return true;
		}

		public override void BeginDeserialization(Version version)
		{
			base.BeginDeserialization(version);

			// The fields and Children are cleared before reading. Name or Category stays null if
			// the file has no node for it.
			_Category = _Name = null;
			Children.Clear();
		}

		public override void EndDeserialization(Version version)
		{
			base.EndDeserialization(version);

			// fix rotation problem < 4.4.6
			if(version >= Version421 && version <= Version4211 || version >= Version441 && version <= Version446)
			{
				if(!Transform.RotationAngle.IsEqualTo(0, 1e-12))
				{
					var childrenboundingbox = Rect.Empty;
					foreach(var element in ElementFinder.FindAll(this))
					{
						if(element is not Group)
							childrenboundingbox.Union(GetChildMatrix(element).TransformBounds(element.ElementPath.Bounds));
					}

					// element bounds
					var elementboundingbox = Rect.Empty;
					foreach(var element in ElementFinder.FindAll(this))
					{
						if(element is not Group)
							elementboundingbox.Union(element.ElementPath.Bounds);
					}

					// calc center points
					var rendercenter = Transform.ToMatrix(new Point(elementboundingbox.Left + elementboundingbox.Width / 2, elementboundingbox.Top + elementboundingbox.Height / 2));
					var childrencenter = Transform.ToMatrix(new Point(childrenboundingbox.Left + childrenboundingbox.Width / 2, childrenboundingbox.Top + childrenboundingbox.Height / 2));

					// calc vector
					var correction = rendercenter.TransformBounds(GetBounds(BoundsReference.Local)).Location - childrencenter.TransformBounds(GetBounds(BoundsReference.Local)).Location;

					Transform.Location += new UnitPoint(correction);

					OnChanged(string.Empty); // reload place holders
				}
			}

			// fix dockpoints < 4.8 to get loaded former version work correctly
			if(version < Version480)
			{
				CanOptimizeConnectionPoint = false;
			}

			// This runs for every loaded group, whatever the file version.
			HasGroupConnectionPoints = true;
		}

		private void SerializeChildren(IWritableNode node)
		{
			// Children are written in collection order, so z order survives a round trip.
			foreach(var element in Children)
			{
				node.PushNode("Element");
				node.WriteTypeInfo(element);

				element.Serialize(node);

				node.PopNode();
			}
		}

		/// <summary>
		/// fix children position with group object by offset
		/// </summary>
		protected void DeserializeChildren(IReadableNode node)
		{
			// A child whose type info yields null is skipped. Any exception is logged and
			// rethrown, which aborts the load. Children are then normalized to start at (0,0). For
			// example, with the group at (20,20) and children at (3,4) and (8,2), the minimum is
			// (3,2). The children become (0,2) and (5,0) and the group moves to (23,22), so
			// absolute positions are unchanged.
			var elementNodes = node.ReadNodes("Element");
			var list = new List<Element>();

			double minPosX = double.MaxValue, minPosY = double.MaxValue;

			foreach(var elementNode in elementNodes)
			{
				try
				{
					var element = (Element)elementNode.CreateObjectFromTypeInfo();
					if(element != null)
					{
						elementNode.Deserialize(element);
						list.Add(element);
					}
				}
				catch(Exception exception)
				{
					if(_Log.IsErrorEnabled)
						_Log.Error("Unable to deserialize element: " + exception.Message, exception);

					throw;
				}
			}

			foreach(var element in list)
			{
				minPosX = Math.Min(minPosX, element.Transform.Location.AsMm.X);
				minPosY = Math.Min(minPosY, element.Transform.Location.AsMm.Y);
			}

			foreach(var element in list)
				element.Transform.Location -= new UnitPoint(minPosX, minPosY);

			// Events are suspended, so replacing the collection raises no per-item notifications.
			Children.SuspendEvents();
			Children.Clear();
			Children.AddRange(list);
			Children.ResumeEvents();

			// For node versions before 2.8, the minimum becomes the absolute location; for later
			// versions, it is added as an offset.
			if(node.Version < new Version(2, 8)) // fix update
				Transform.Location = new UnitPoint(minPosX, minPosY);
			else
				Transform.Location += new UnitPoint(minPosX, minPosY);
		}

		public override void AdjustProperties(DescriptorCollection<PropertyDescriptor> propertyDescriptors)
		{
			// Border and HasGroupConnectionPoints are hidden from the property grid, and Name and
			// Category are listed first and second. The indexer expects both descriptors to be
			// present.
			base.AdjustProperties(propertyDescriptors);

			propertyDescriptors.Remove(nameof(Border));
			propertyDescriptors.Remove(nameof(HasGroupConnectionPoints));

			propertyDescriptors[nameof(Name)].EditorProperties.Position = 1;
			propertyDescriptors[nameof(Category)].EditorProperties.Position = 2;
		}

		protected override void AddDependentVariables(ICollection<string> dependentVariables)
		{
			base.AddDependentVariables(dependentVariables);
			// The raw, unevaluated expressions are registered whenever they are non-empty.
			if(!string.IsNullOrEmpty(Name))
				dependentVariables.Add(Name);

			if(!string.IsNullOrEmpty(Category))
				dependentVariables.Add(Category);
		}

		protected override void UpdateDependentVariables(Version version)
		{
			base.UpdateDependentVariables(version);

			// Stored expressions are rewritten for the file version on the backing fields, without
			// notification.
			_Name = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVarConverter.UpdateExpression(_Name, version);
			_Category = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables.SystemVarConverter.UpdateExpression(_Category, version);
		}

		[Browsable(false)]
		public virtual bool Explorable => true;

		[Browsable(false)]
		public ElementCollection Children { get; }


		/// <summary>
		/// This maps each child ID to the index it had in its former parent. It stays null unless
		/// InitializeGroup ran.
		/// </summary>
		private SlimDictionary<ElementID, int> _ZIndizes;

		private static readonly Version Version421 = new Version(4, 2, 1, 0);
		private static readonly Version Version4211 = new Version(4, 2, 11, 0);
		private static readonly Version Version441 = new Version(4, 4, 1, 0);
		private static readonly Version Version446 = new Version(4, 4, 6, 0);
		private static readonly Version Version480 = new Version(4, 8, 0, 0);
		private string _Name = "";
		private string _Category = "";
	}

	public class GroupModificationHelper : ModificationHelper
	{
		public GroupModificationHelper(Group group) : base(group)
		{
		}

		protected Group Group => ((Group)Element);

		/// <summary>
		/// The base criteria are extended with one entry per element found in the group. Each entry
		/// is keyed by the element's SelectionGroup, or by DBNull under an "Undefined" label.
		/// Aggregate entries for visibly bordered elements and for label elements are added only
		/// when they are non-empty.
		/// </summary>
		public override IEnumerable<ElementSelectionValue> ElementSelectionCriterias
		{
			get
			{
				var selection = new List<ElementSelectionValue>(base.ElementSelectionCriterias);

				List<Element> borderElements = new List<Element>();
				List<Element> labelElements = new List<Element>();

				// division into SelectionGroups
				foreach(var element in ElementFinder.FindAll(Group))
				{
					var selectionValue = (!string.IsNullOrEmpty(element.SelectionGroup)) ?
						new ElementSelectionValue(SelectionGroupCriteria, element.SelectionGroup, element.SelectionGroup, new Element[] { element }) :
						new ElementSelectionValue(SelectionGroupCriteria, DBNull.Value, ResourceHelper.Get<Zenlelio.WELVIREL.NGPS.Data.Qdb.CategorySelectionService.Category>("Undefined"), new Element[] { element }, null, 0);

					selection.Add(selectionValue);


					// division into borders
					if(element.Border.Type != BorderType.None
					&& element.Border.Pen.Color != Colors.Transparent)
					{
						borderElements.Add(element);
					}

					// division into labels
					if(element is Label.LabelElement)
					{
						labelElements.Add(element);
					}
				}

				if(borderElements.Count > 0)
				{
					selection.Add(new ElementSelectionValue(ResourceHelper.Get<Group>("SelectGroupChildrenCriteria"), 1, ResourceHelper.Get<Group>("SelectBorder"), borderElements.ToArray(), null, 1));
				}

				if(labelElements.Count > 0)
				{
					selection.Add(new ElementSelectionValue(ResourceHelper.Get<Group>("SelectGroupChildrenCriteria"), 2, ResourceHelper.Get<Group>("SelectLabels"), labelElements.ToArray(), null, 2));
				}

				return selection;
			}
		}

		/// <summary>
		/// Nothing is drawn if dc or group is null, the bounding rectangle is hidden, or
		/// ElementPath bounds are empty. The hit-test bounds grow on each side by half a grip size
		/// divided by zoom.
		/// </summary>
		public static void DrawBoundingRect(Group group, DrawingContext? dc, Pen? pen, double zoom)
		{
			if(dc == null || group == null)
				return;

			if(group.ModificationHelper.BoundingRectVisible)
			{
				if(!group.ElementPath.Bounds.IsEmpty) // type layer update
				{
					var geometry = group.CalculateHitTestPath(zoom);
					var b = geometry.Bounds;
					b.Inflate(0.5 * ModificationPoint.DefaultModifyPointGripSize.AsMm.Width / zoom, 0.5 * ModificationPoint.DefaultModifyPointGripSize.AsMm.Height / zoom);
					geometry = new RectangleGeometry(b);

					if(pen == null)
					{
						// 25.4 / 96 is one 96-DPI device-independent pixel in mm, so the line
						// stays one pixel wide at any zoom; at zoom 2 it is about 0.132 mm.
						// Freezing makes the pen immutable.
						pen = new Pen(Brushes.Black, 25.4 / 96.0 / zoom);
						pen.DashStyle = new DashStyle(new double[] { 15 * zoom, 10 * zoom }, 5 * zoom);
						pen.Freeze();
					}

					DrawBoundingRect(geometry, dc, true, zoom, pen);
				}
			}
		}
	}
}
