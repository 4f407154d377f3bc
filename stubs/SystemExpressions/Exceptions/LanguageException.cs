// Stand-in for the outside expression library: the errors of reading and evaluating expressions.
using System;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;

namespace Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions
{
	/// <summary>
	/// The base of all expression errors; <see cref="Callstack"/> tells which call failed.
	/// </summary>
	public class LanguageException : Exception
	{
		public LanguageException(string message)
			: base(message)
		{
		}

		public LanguageException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public CallStackFrame Callstack { get; set; }

		/// <summary>
		/// Where in the expression text the error lies; unknown when <see cref="PositionInformation.Position"/> is negative.
		/// </summary>
		public PositionInformation Position { get; set; } = PositionInformation.Unknown;

		/// <summary>
		/// One line that names the error.
		/// </summary>
		public string FormatErrorHeader()
		{
			var variable = Callstack?.SystemVar?.Name;
			return variable == null ? Message : variable + ": " + Message;
		}

		/// <summary>
		/// The error with its position and the calls that led to it, one per line.
		/// </summary>
		public string FormatErrorDetails()
		{
			var details = new System.Text.StringBuilder(Message);
			if (Position.Position >= 0)
				details.AppendLine().Append("Line ").Append(Position.Line + 1).Append(", position ").Append(Position.Position + 1);
			for (var frame = Callstack; frame != null; frame = frame.Parent)
				details.AppendLine().Append("  at ").Append(frame.SystemVar?.Name).Append(frame.Expression == null ? "" : " in " + frame.Expression);
			if (InnerException != null)
				details.AppendLine().Append(InnerException.Message);
			return details.ToString();
		}
	}

	/// <summary>
	/// The expression text could not be read.
	/// </summary>
	public class ParseException : LanguageException
	{
		public ParseException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// A value could not be computed.
	/// </summary>
	public class EvaluationException : LanguageException
	{
		public EvaluationException(string message)
			: base(message)
		{
		}

		public EvaluationException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	/// <summary>
	/// The expression names a system variable that the collection does not hold (with that parameter count).
	/// </summary>
	public class VariableNotFoundException : EvaluationException
	{
		public VariableNotFoundException(string message, string variableName)
			: base(message)
		{
			VariableName = variableName;
		}

		public string VariableName { get; }
	}

	/// <summary>
	/// A property that the expression reads does not exist.
	/// </summary>
	public class PropertyNotFoundException : EvaluationException
	{
		public PropertyNotFoundException(string message)
			: base(message)
		{
		}

		public PropertyNotFoundException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
