using System.Collections.Generic;
using System.Linq;
using Zenlelio.WELVIREL.NGPS.Data.DataBinding;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.CadDataProvider;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.NGPS.Element;
using Zenlelio.WELVIREL.NGPS.Globals;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	///   Provides helper methods for working with pages.
	/// </summary>
	public static class PageExtensions
	{
		/// <summary>
		///   Gets the base page of the page.
		/// </summary>
		/// <param name="page"> The page. </param>
		/// <returns> The base page. </returns>
		public static Page GetBasePage( this Page page )
		{
			// A generated page delegates to its parent, so callers always work on the page that
			// owns the elements; any other page is its own base.
			var generatedPage = page as GeneratedPage;
			return generatedPage != null ? generatedPage.ParentPage : page;
		}

		/// <summary>
		///   Gets all elements by ams layer.
		/// </summary>
		/// <param name="page"> The page. </param>
		/// <param name="amsLayers"> Determines which ams layers shall be searched for elements. </param>
		/// <returns> A multi dictionary with ams layer as key and elements as values. </returns>
		public static MultiDictionary<AmsLayer, Element.Element> GetElementsPerAmsLayer( this Page page, IEnumerable<AmsLayer> amsLayers )
		{
			var result = new MultiDictionary<AmsLayer, Element.Element>();

			// Null layers yield an empty dictionary rather than an exception.
			if ( amsLayers == null )
				return result;

			foreach ( var amsLayer in amsLayers )
			{
				var amsID = amsLayer.ID;
				// Only top-level search of the base page; elements of a generated page itself are
				// never returned. A layer with no matching elements still gets a key with no
				// values added.
				var elements = page.GetBasePage().FindAll( false ).Where( e => e.DataBinding.AmsID == amsID );
				result.AddRange( amsLayer, elements );
			}

			return result;
		}

		/// <summary>
		///   Get the generic data binding from this page.
		/// </summary>
		/// <param name="page"> The page. </param>
		/// <returns> The generic data binding. </returns>
		public static DataBinding GetGenericDataBinding( this Page page )
		{
			var pageRoot = page.GetBasePage().PageRoot;
			var elementsWithGenericDataBinding = page.GetElementsWithGenericDataBinding().ToArray();
			// The page root wins when it carries the generic binding; otherwise the first element
			// found is used, and null when none has one.
			return elementsWithGenericDataBinding.Contains( pageRoot ) ? pageRoot.DataBinding : elementsWithGenericDataBinding.FirstOrDefault()?.DataBinding;
		}

		/// <summary>
		///   Sets the generic data binding on this page.
		/// </summary>
		/// <param name="page"> The page. </param>
		/// <param name="dataBinding"> The data binding to set. </param>
		public static void ApplyGenericDataBinding( this Page page, DataBinding dataBinding )
		{
			foreach ( var element in page.GetElementsWithGenericDataBinding() )
				element.DataBinding = dataBinding;
		}

		/// <summary>
		///   Changes all page and element pi web bindings of the specific page.
		/// </summary>
		/// <param name="page"> The page. </param>
		/// <param name="newPath"> Defines the new path to point to. </param>
		/// <param name="replaceFullPartPath"> true if a full part shall be replaced to a new part, otherwise false. </param>
		/// <param name="cadDataProvider"> The cad data provider. </param>
		/// <returns> True if changing the binding was successful, otherwise false. </returns>
		public static bool ChangePageBinding( this Page page, PathInformation newPath, bool replaceFullPartPath, ICadDataProvider cadDataProvider )
		{
			var dataProvider = page.DataProvider;

			// find common parent part of all mapped elements.
			var replacementParts = new HashSet<PathInformation>();
			foreach ( var element in page.FindAll( true ) )
				replacementParts.UnionWith( element.GetPartPathsFromDataBinding() );

			// The new paths are built relative to this common parent, so it must be computed from
			// the bindings before any element is changed.
			var commonPathPart = replacementParts.FindCommonParentPart();

			// return if nothing changes
			if ( newPath == commonPathPart )
				return false;

			// all elements are replaced by one new data binding to support AMS mibas
			var anyElementChanged = false;
			// The page root is added explicitly because FindAll does not guarantee it; Union keeps
			// it from being processed twice.
			foreach ( var element in page.FindAll<Element.Element>( true ).Union( new Element.Element[] { page.PageRoot } ) )
			{
				// Keys are the old paths, so two data names with the same path collapse to the
				// last replacement.
				var replacements = new InsertionOrderedDictionary<PathInformation, DataName>();

				foreach ( var existingDataName in element.DataBinding.CheckedDataNames )
				{
					var existingPath = existingDataName.Path;
					if ( existingPath == null )
						continue;

					if ( replaceFullPartPath )
					{
						// A part path is mapped to the given newPath.
						// Any other path is mapped to the same feature relative to its parent part on the new page.
						existingPath = existingPath.Type == InspectionPlanEntity.Part
							? newPath
							: newPath + existingPath.RelativeTo( existingPath.ParentPartPath );
					}
					else
						existingPath = newPath + existingPath.RelativeTo( commonPathPart );

					// When the target entity exists, the new data name gets its path and Uuid; the
					// old entity is kept only if the old path still resolves.
					var newEntity = dataProvider.InspectionPlanService.GetEntity( existingPath );
					if ( newEntity != null )
					{
						var oldEntity = dataProvider.InspectionPlanService.GetEntity( existingDataName.Path );
						replacements[ existingDataName.Path ] = new DataName( new SimpleInspectionPlanEntity( oldEntity != null ? existingDataName.Entity : newEntity, existingPath, newEntity.Uuid ) );
					}
					else
						replacements[ existingDataName.Path ] = new DataName( existingPath );
				}

				element.ChangeDataNames( replacements );
				// Set for every visited element, even one without checked data names, so the
				// result is true whenever the loop runs at all.
				anyElementChanged = true;
			}

			// Selritra lines depend on the data binding, so they must be rebuilt after all bindings
			// are changed.
			if ( anyElementChanged )
			{
				// update mibas after change of data binding (important if mibas are manually defined)
				foreach ( var selritra in page.FindAll<Element.Element>( true ).OfType<ISelritraInfoProvider>() )
					selritra.UpdateSelritraLines( cadDataProvider );
			}

			return anyElementChanged;
		}
	}
}
