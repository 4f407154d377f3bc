// Stand-in for the connection library: the view model of the sign-in dialog; confirming hands the entered user name and password to the callback.
using System;
using System.ComponentModel;
using System.Net;

namespace Zenlelio.WELVIREL.PiWeb.Connection.ViewModels.Login
{
	public class LoginViewModel : INotifyPropertyChanged
	{
		private readonly Action<NetworkCredential> _LoginCallback;
		private string _UserName;
		private string _Password;

		public LoginViewModel( Uri uri, Action<NetworkCredential> loginCallback, string userName = null )
		{
			Uri = uri;
			_LoginCallback = loginCallback;
			_UserName = userName;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public Uri Uri { get; }

		public string UserName
		{
			get => _UserName;
			set
			{
				_UserName = value;
				PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( UserName ) ) );
			}
		}

		public string Password
		{
			get => _Password;
			set
			{
				_Password = value;
				PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( Password ) ) );
			}
		}

		/// <summary>Hands the entered data to the callback.</summary>
		public void Login() => _LoginCallback?.Invoke( new NetworkCredential( UserName ?? string.Empty, Password ?? string.Empty ) );
	}
}
