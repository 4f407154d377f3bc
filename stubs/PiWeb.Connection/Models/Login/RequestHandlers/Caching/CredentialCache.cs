// Stand-in for the connection library: the sign-in data entered during this session, per database URL.
using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Utilities;

namespace Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers.Caching
{
	public sealed class CredentialCache
	{
		private readonly Dictionary<string, UsernamePasswordCredential> _Credentials = new Dictionary<string, UsernamePasswordCredential>( StringComparer.OrdinalIgnoreCase );

		public static CredentialCache Default { get; } = new CredentialCache();

		private static string Key( Uri uri ) => uri.GetLeftPart( UriPartial.Path ).TrimEnd( '/' );

		public void AddCredential( Uri uri, UsernamePasswordCredential credential )
		{
			lock( _Credentials )
			{
				if( credential == null )
					_Credentials.Remove( Key( uri ) );
				else
					_Credentials[ Key( uri ) ] = credential;
			}
		}

		public bool HasCredential( Uri uri )
		{
			lock( _Credentials )
				return _Credentials.ContainsKey( Key( uri ) );
		}

		public UsernamePasswordCredential GetUsernamePassword( Uri uri )
		{
			lock( _Credentials )
				return _Credentials.TryGetValue( Key( uri ), out var credential ) ? credential : null;
		}

		/// <summary>The user name signed in with: the cached one, else (for current-user sign-in) the Windows user.</summary>
		public string GetUsername( Uri uri, ClientAuthenticationMode mode )
		{
			return GetUsernamePassword( uri )?.Username ?? ( mode == ClientAuthenticationMode.CurrentUser ? Environment.UserName : null );
		}

		/// <summary>The name under which access rights are granted to the user.</summary>
		public string GetAclName( Uri uri, ClientAuthenticationMode mode ) => GetUsername( uri, mode );
	}
}
