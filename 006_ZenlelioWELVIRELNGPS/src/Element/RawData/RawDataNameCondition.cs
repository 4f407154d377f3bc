/*
 * Accepts a name only when the pattern matches the whole name; without a pattern it accepts
 * everything. Results are cached per thread, keyed by pattern text and name. Equality with another
 * name condition compares pattern text only.
 */
using Zenlelio.WELVIREL.NGPS.Data.RawData;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;

namespace Zenlelio.WELVIREL.NGPS.Element.RawData
{
	public class RawDataNameCondition : IRawDataCondition
	{
		#region Cache
		/// <summary>
		/// Each thread gets its own dictionary, so lookups need no locking; the field starts null
		/// per thread, and MatchCache creates it on first use.
		/// </summary>
		[ThreadStatic]
		private static Dictionary<RegexMatchCacheKey, bool> _MatchCache;

		private static Dictionary<RegexMatchCacheKey, bool> MatchCache
		{
			get { return _MatchCache ?? (_MatchCache = new Dictionary<RegexMatchCacheKey, bool>()); }
		}

		private struct RegexMatchCacheKey : IEquatable<RegexMatchCacheKey>
		{
			private readonly string _Regex;
			private readonly string _Value;

			public RegexMatchCacheKey(string regex, string value)
			{
				_Regex = regex;
				_Value = value;
			}

			public bool Equals(RegexMatchCacheKey other)
			{
				return _Regex == other._Regex && _Value == other._Value;
			}

			public override bool Equals(object obj)
			{
				return obj is RegexMatchCacheKey && Equals((RegexMatchCacheKey)obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					// Neither string is null here, because Matches builds keys only after its null
					// checks.
					return ((17 * 23) + _Regex.GetHashCode()) * 23 + _Value.GetHashCode();
				}
			}
		}
		#endregion

		public RawDataNameCondition()
		{
		}

		public RawDataNameCondition(Regex name)
		{
			Name = name;
		}

		public RawDataNameCondition(string name)
		{
			// A null or empty pattern leaves Name null, giving a match-all condition; patterns
			// ignore case.
			if (string.IsNullOrEmpty(name) == false)
			{
				Name = new Regex(name, RegexOptions.IgnoreCase);
			}
		}

		public Regex Name { get; }

		public bool Matches(string name)
		{
			if (Name == null)
			{
				return true;
			}
			if (string.IsNullOrEmpty(name))
			{
				return false;
			}

			var key = new RegexMatchCacheKey(Name.ToString(), name);
			bool result;
			if (MatchCache.TryGetValue(key, out result))
			{
				return result;
			}
			var match = Name.Match(name);
			// Whole-name match only: pattern "ab" on "abc" matches at index 0 with length 2, not
			// 3, so the result is false.
			result = match.Success && match.Index == 0 && match.Length == name.Length;
			MatchCache[key] = result;

			return result;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			var other = obj as IRawDataCondition;

			return other != null && Equals(other);
		}

		public override int GetHashCode()
		{
			return 17 ^ (Name?.ToString() ?? "").GetHashCode();
		}

		public bool IsEmpty
		{
			get { return Name == null; }
		}

		public bool Matches(string name, string mimetype)
		{
			return Matches(name);
		}

		public bool Equals(IRawDataCondition other)
		{
			var nameOther = other as RawDataNameCondition;

			if (nameOther != null)
			{
				return nameOther.Name?.ToString() == Name?.ToString();
			}
			return false;
		}
	}
}
