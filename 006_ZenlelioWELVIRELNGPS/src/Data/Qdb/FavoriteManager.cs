using System.Collections.Generic;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb
{
	/// <summary>
	/// Keeps favourite search criteria in the order they were added; duplicates are allowed.
	/// </summary>
	public class FavoriteManager : IFavoriteManager, ISerializable
	{
		#region implementation of IFavoriteManager

		/// <summary>
		///  Adds a new <see cref="SearchCriteriaFavorite"/> to the favorites
		/// </summary>
		/// <param name="favorite">The <see cref="SearchCriteriaFavorite"/> to add</param>
		public void Add(SearchCriteriaFavorite favorite)
		{
			_FavoriteSearchCriterias.Add(favorite);
		}

		/// <summary>
		/// Adds a collection of <see cref="SearchCriteriaFavorite"/> items to the current favorites
		/// </summary>
		/// <param name="favorites">The collection to add</param>
		public void AddRange(IEnumerable<SearchCriteriaFavorite> favorites)
		{
			_FavoriteSearchCriterias.AddRange(favorites);
		}

		/// <summary>
		/// Removes a <see cref="SearchCriteriaFavorite"/> from the favorites
		/// </summary>
		/// <param name="favorite">The search criterion to be removed</param>
		public void Remove(SearchCriteriaFavorite favorite)
		{
			_FavoriteSearchCriterias.Remove(favorite);
		}

		/// <summary>
		/// Clears the favorites
		/// </summary>
		public void Clear()
		{
			_FavoriteSearchCriterias.Clear();
		}

		/// <summary>
		/// Returns a read only list of all contained <see cref="MeasurementSearchCriteria.SearchCriteriaFavorite"/> objects
		/// </summary>
		public IReadOnlyList<SearchCriteriaFavorite> GetFavorites()
		{
			// Hands out the live list, so callers see later changes.
			return _FavoriteSearchCriterias;
		}

		#endregion

		#region implementation of ISerializable

		/// <summary>
		/// Appends to the current favourites without clearing them first, so loading twice doubles
		/// the entries.
		/// </summary>
		public bool Deserialize(IReadableNode rootNode)
		{
			// Reads the FavoriteSearchCriteria child nodes of the node passed in, which the caller
			// positions at the FavoriteSearchCriterias wrapper written by Serialize.
			foreach (IReadableNode node in rootNode.ReadNodes("FavoriteSearchCriteria"))
			{
				var deserializedSearchCriterion = new SearchCriteriaFavorite();

				node.Deserialize(deserializedSearchCriterion);

				_FavoriteSearchCriterias.Add(deserializedSearchCriterion);
			}
			return true;
		}

		public void Serialize(IWritableNode node)
		{
			// Nothing is written, not even an empty wrapper, when there are no favourites.
			if (_FavoriteSearchCriterias.Count == 0)
			{
				return;
			}

			node.PushNode("FavoriteSearchCriterias");
			foreach (SearchCriteriaFavorite favorite in _FavoriteSearchCriterias)
			{
				node.PushNode("FavoriteSearchCriteria");
				favorite.Serialize(node);
				node.PopNode();
			}
			node.PopNode();
		}

		#endregion

		private readonly List<SearchCriteriaFavorite> _FavoriteSearchCriterias = new List<SearchCriteriaFavorite>();
	}
}
