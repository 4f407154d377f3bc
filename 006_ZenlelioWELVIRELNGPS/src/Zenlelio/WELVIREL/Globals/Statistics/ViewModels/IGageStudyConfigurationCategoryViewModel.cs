/*
 * A configuration category with a title that can save itself.
 */
namespace Zenlelio.WELVIREL.Globals.Statistics.ViewModels {
	public interface IGageStudyConfigurationCategoryViewModel {
		string Title { get; }
		void Save();
	}
}
