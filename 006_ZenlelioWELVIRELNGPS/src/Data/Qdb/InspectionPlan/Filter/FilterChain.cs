/*
 * Defines composable predicates over attribute collections. Each node answers IsValid for one
 * entity and receives BeginFilterOperation/EndFilterOperation around a batch, which the composite
 * nodes pass on to their children. And, Or and Not combine nodes, and NoMatchFilterChain rejects
 * everything. StringFilterChainEntry compiles a Like pattern once, in its constructor, into a
 * prefix, suffix, substring or regex test; for the other operations it compares against a string
 * that subclasses extract. The attribute entries read a value by key from the entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlanService;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using AttributeValue = Zenlelio.WELVIREL.PiWeb.InspectionPlan.AttributeValue;
using Operation = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Operation;
using PathInformation = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.PathInformation;

namespace Zenlelio.WELVIREL.NGPS.Data.Qdb.InspectionPlan.Filter
{
	public abstract class FilterChain<T> where T:IAttributeCollection
	{
		public abstract bool IsValid(T entity);
		/// <summary>
		/// Begin and End default to no-ops, so a leaf overrides them only when it needs per-batch
		/// work.
		/// </summary>
		public virtual void BeginFilterOperation() { }
		public virtual void EndFilterOperation() { }
	}

	public class OrFilterChain<T> : FilterChain<T> where T:IAttributeCollection
	{
		public readonly List<FilterChain<T>> Entries = new List<FilterChain<T>>();

		public OrFilterChain() { }

		public OrFilterChain(IEnumerable<FilterChain<T>> entries)
		{ Entries.AddRange(entries.FilterNull()); }

		public override bool IsValid(T entity)
		{
			// An empty Or chain accepts nothing, since Any over no entries is false.
			return Entries.Any(filterChain => filterChain.IsValid(entity));
		}

		public override void BeginFilterOperation()
		{
			base.BeginFilterOperation();
			foreach (var chain in Entries)
			{ chain.BeginFilterOperation(); }
		}

		public override void EndFilterOperation()
		{
			base.EndFilterOperation();
			foreach (var chain in Entries)
			{ chain.EndFilterOperation(); }
		}
	}

	public class AndFilterChain<T> : FilterChain<T> where T:IAttributeCollection
	{
		public readonly List<FilterChain<T>> Entries = new List<FilterChain<T>>();

		public AndFilterChain() { }

		public AndFilterChain(IEnumerable<FilterChain<T>> entries)
		{ Entries.AddRange(entries.FilterNull()); }

		public override bool IsValid(T entity)
		{
			// Stops at the first failing entry, so later entries are not evaluated; an empty chain
			// accepts every entity.
			foreach (var chain in Entries)
			{
				if (!chain.IsValid(entity))
					return false;
			}
			return true;
		}

		public override void BeginFilterOperation()
		{
			base.BeginFilterOperation();
			foreach (var chain in Entries)
			{ chain?.BeginFilterOperation(); }
		}

		public override void EndFilterOperation()
		{
			base.EndFilterOperation();
			foreach (var chain in Entries)
			{ chain?.EndFilterOperation(); }
		}
	}

	public class NotFilterChain<T> : FilterChain<T> where T:IAttributeCollection
	{
		private readonly FilterChain<T> _Chain;

		public NotFilterChain(FilterChain<T> chain)
		{ _Chain = chain; }

		/// <summary>
		/// Inverts only the result; Begin and End are still forwarded to the wrapped chain.
		/// </summary>
		public override bool IsValid(T entity)
		{ return !_Chain.IsValid(entity); }

		public override void BeginFilterOperation()
		{
			base.BeginFilterOperation();
			_Chain.BeginFilterOperation();
		}

		public override void EndFilterOperation()
		{
			base.EndFilterOperation();
			_Chain.EndFilterOperation();
		}
	}

	public class NoMatchFilterChain<T> : FilterChain<T> where T:IAttributeCollection
	{
		public override bool IsValid(T entity)
		{ return false; }
	}

	public abstract class StringFilterChainEntry<T> : FilterChain<T> where T:IAttributeCollection
	{
		private readonly string _TargetString;
		private readonly Regex _TargetRegex;
		/// <summary>
		/// Defaults to Regex, the first enum member, so when the constructor gives up with no
		/// regex, IsValidLike returns false for every value.
		/// </summary>
		private readonly PatternType _PatternType;
		private readonly Operation _Operation;

		protected abstract string GetString(T entity);

		private enum PatternType
		{
			Regex,
			StartsWith,
			EndsWith,
			Contains
		}

		protected StringFilterChainEntry(string targetString, Operation operation)
		{
			_Operation = operation;
			// The target is unmasked with '"' before any analysis, and that unmasked text is also
			// what the non-Like operations compare against.
			_TargetString = targetString.Unmask('"');

			if (_Operation == Operation.Like)
			{
				List<string> splitted;
				try
				{
					// The ';' split treats '"' as a quote; if the split fails, no pattern is kept
					// and the entry matches nothing.
					splitted = StringListTools.Split(_TargetString, ';', '"');
				}
				catch (InvalidOperationException)
				{
					_TargetString = null;
					return;
				}

				// *P1* -> Anything that contains P1
				if (new Regex("^\\*[^\\*\\?]+\\*$").IsMatch(_TargetString) && splitted.Count <= 1)
				{
					// remove the wildcards and set the searchstring in lower case
					_TargetString = _TargetString.Substring(1, _TargetString.Length - 2).ToLower();
					// set it to the look up function that does not use any regex
					_PatternType = PatternType.Contains;
				}
				// *P1 -> Anything that ends with P1
				else if (new Regex("^\\*[^\\*\\?]+$").IsMatch(_TargetString) && splitted.Count <= 1)
				{
					// The fast forms apply only to a single alternative with no '*' or '?' in the
					// middle. "*Bolt" keeps "Bolt" and matches "m8bolt" ignoring case, while
					// "*Bo?t" or "*a;b" falls through to the regex branch.
					_TargetString = _TargetString.Substring(1);
					_PatternType = PatternType.EndsWith;
				}
				// P1* -> Anything that starts with P1
				else if (new Regex("^[^\\*\\?]+\\*$").IsMatch(_TargetString) && splitted.Count <= 1)
				{
					// For example "Bolt*" keeps "Bolt" and matches "BOLT_12" through an ordinal,
					// case-insensitive StartsWith.
					_TargetString = _TargetString.Substring(0, _TargetString.Length - 1);
					_PatternType = PatternType.StartsWith;
				}
				// {[regex term]} -> the term in the brackets will converted into a regex without modifications
				else if (_TargetString.StartsWith("{", StringComparison.Ordinal) && _TargetString.EndsWith("}", StringComparison.Ordinal))
				{
					try
					{
						// The braces are checked before the ';' list, so a braced term is used
						// whole even if it contains ';'. An invalid expression throws
						// ArgumentException and leaves no regex, so nothing matches.
						_PatternType = PatternType.Regex;
						_TargetRegex = new Regex(_TargetString.Substring(1, _TargetString.Length - 2), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
					}
					catch (ArgumentException)
					{
						_TargetString = null;
					}
				}
				// all other cases are converted into a regex
				// * Wildcard
				// ? Any single char
				// [ list] List of chars: to negate the list use ^ directly after the '[' e.g.: '[^abc]' means anything but 'a', 'b' or 'c'
				// ; various wildcard lists: e.g.: '1?8;2??' means anything that matches '1?8' or '2??'
				else
				{
					try
					{
						_PatternType = PatternType.Regex;
						// An empty split list leaves no regex, so nothing matches.
						if (splitted.Count == 0)
						{
							_TargetString = null;
						}
						else if (splitted.Count == 1)
						{
							_TargetRegex = _TargetString.WildcardToRegex(true);
						}
						else if (splitted.Count > 1)
						{
							// The initial capacity counts two parentheses per part, the '|'
							// separators and the raw part lengths; the builder grows if converted
							// parts are longer.
							var regexBuilder = new StringBuilder(splitted.Count * 2 + (splitted.Count - 1) + splitted.Sum(p => p.Length));
							foreach (var str in splitted)
							{
								if (regexBuilder.Length > 0)
									regexBuilder.Append('|');

								// Appending a Regex inserts its pattern text. "1?8;2??" becomes
								// two parenthesized converted patterns joined by '|', so a match
								// of any one alternative is enough.
								regexBuilder.Append('(');
								regexBuilder.Append(str.WildcardToRegex(true));
								regexBuilder.Append(')');
							}
							_TargetRegex = new Regex(regexBuilder.ToString(), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
						}
					}
					catch (ArgumentException)
					{
						_TargetString = null;
					}
				}
			}
		}

		public override bool IsValid(T entity)
		{
			var valueString = GetString(entity);
			switch (_Operation)
			{
				case Operation.Like:
					return IsValidLike(valueString);
				case Operation.Equal:
				case Operation.In:
					// Equality uses a case-insensitive current-UI-culture comparison. Greater/less
					// variants include equal values only when inclusive, and the sign is taken relative
					// to the target. For example, target "B" and value "C" gives GreaterThan true.
					return string.Compare(_TargetString, valueString, true, System.Globalization.CultureInfo.CurrentUICulture) == 0;
				case Operation.NotEqual:
				case Operation.NotIn:
					return string.Compare(_TargetString, valueString, true, System.Globalization.CultureInfo.CurrentUICulture) != 0;
				case Operation.GreaterThan:
					return string.Compare(_TargetString, valueString, true, System.Globalization.CultureInfo.CurrentUICulture) < 0;
				case Operation.GreaterThanOrEqual:
					return string.Compare(_TargetString, valueString, true, System.Globalization.CultureInfo.CurrentUICulture) <= 0;
				case Operation.LessThan:
					return string.Compare(_TargetString, valueString, true, System.Globalization.CultureInfo.CurrentUICulture) > 0;
				case Operation.LessThanOrEqual:
					return string.Compare(_TargetString, valueString, true, System.Globalization.CultureInfo.CurrentUICulture) >= 0;
			}
			// Operations not handled above accept every value.
			return true;
		}

		private bool IsValidLike(string value)
		{
			switch (_PatternType)
			{
				case PatternType.StartsWith:
					// The prefix and suffix tests are ordinal and ignore case, while the substring
					// test lowercases the value with the current culture, the target having been
					// lowercased in the constructor.
					return value.StartsWith(_TargetString, StringComparison.OrdinalIgnoreCase);
				case PatternType.EndsWith:
					return value.EndsWith(_TargetString, StringComparison.OrdinalIgnoreCase);
				case PatternType.Contains:
					return value.ToLower().Contains(_TargetString);
				case PatternType.Regex:
					return _TargetRegex?.IsMatch(value) ?? false;
			}
			return false;
		}
	}

	public class AttributeStringFilterChainEntity<T> : StringFilterChainEntry<T> where T:IAttributeCollection
	{
		private readonly ushort _Key;

		public AttributeStringFilterChainEntity(string targetString, Operation operation, ushort key) :
			base(targetString, operation)
		{
			_Key = key;
		}

		protected override string GetString(T entity)
		{
			// Convert.ToString of a null object gives an empty string, so a missing attribute is
			// compared as "".
			return Convert.ToString(GetAttribute(entity, _Key));
		}
		
		public static object GetAttribute(T entity, ushort key)
		{
			// A null entity yields null instead of being queried.
			object returnValue = null;
			if (entity != null)
				returnValue = entity.GetValue(key);
			return returnValue;
		}
	}

	public class AttributeFilterChainEntity<T> : FilterChain<T> where T:IAttributeCollection
	{
		private readonly AttributeValue _TargetValue;
		private readonly AttributeFilterChainPredicate _Predicate;

		public AttributeFilterChainEntity(AttributeFilterChainPredicate predicate, AttributeValue targetValue)
		{
			_Predicate = predicate;
			_TargetValue = targetValue;
		}

		/// <summary>
		/// The entity's current value is wrapped under the target's key, so the predicate gets two
		/// AttributeValues with the same key: the actual value first, the target second.
		/// </summary>
		public override bool IsValid(T entity)
		{ return _Predicate(new AttributeValue(_TargetValue.Key, AttributeStringFilterChainEntity<T>.GetAttribute(entity, _TargetValue.Key)), _TargetValue); }
	}
}
