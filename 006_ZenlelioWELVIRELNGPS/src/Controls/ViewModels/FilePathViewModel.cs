/*
 * Pairs a full path with its file name without extension, e.g. "C:\a\b.msel" gives Name "b".
 */
using System.IO;
using GalaSoft.MvvmLight;

namespace Zenlelio.WELVIREL.NGPS.Controls.ViewModels
{
	public class FilePathViewModel : ViewModelBase
	{
		public FilePathViewModel(string s)
		{
			this.Path = s;
			this.Name = System.IO.Path.GetFileNameWithoutExtension(s);
		}

		public string Name { get; }

		public string Path { get; }
	}
}
