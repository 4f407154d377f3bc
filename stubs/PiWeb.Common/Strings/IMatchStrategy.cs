// Stand-in for the outside interface Zenlelio.WELVIREL.PiWeb.Common.Strings.IMatchStrategy: finds the parts of a text that
// match a search expression.
using System;
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.PiWeb.Common.Strings
{
	public interface IMatchStrategy
	{
		event EventHandler Changed;

		string Expression { get; set; }

		IEnumerable<MatchRange> FindMatches(string text, string expression = null);
	}
}
