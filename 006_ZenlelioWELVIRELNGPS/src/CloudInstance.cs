using CloudManagamentService;

namespace Zenlelio.WELVIREL.NGPS
{
	/// <summary>
	/// A cloud instance together with the URL under which it is reached.
	/// </summary>
	public class CloudInstance
	{
		public CloudInstance(Instance instance, string url)
		{
			Instance = instance;
			Url = url;
		}

		/// <summary>
		/// An instance known only by its URL (e.g. the one remembered from an earlier session); the
		/// URL stands for its name until the instance list is read.
		/// </summary>
		public CloudInstance(string url)
			: this(new Instance { Name = url }, url)
		{
		}

		public Instance Instance { get; }

		public string Url { get; }
	}
}
