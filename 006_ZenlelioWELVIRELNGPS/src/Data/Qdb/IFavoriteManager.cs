/*
 * Keeps search criteria favorites. It can add one or many, remove, clear, and return them as a
 * read-only list. Because it is ISerializable, the favorites can be written with the serialization
 * framework.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.MeasurementSearchCriteria;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb {

	public interface IFavoriteManager : ISerializable {
		void Add(SearchCriteriaFavorite favorite);
		void AddRange(IEnumerable<SearchCriteriaFavorite> favorites);
		void Remove(SearchCriteriaFavorite favorite);
		void Clear();

		IReadOnlyList<SearchCriteriaFavorite> GetFavorites();
	}

}
