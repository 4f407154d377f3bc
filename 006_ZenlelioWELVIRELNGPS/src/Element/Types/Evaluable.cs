using System;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.NGPS.SystemVariables;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;

namespace Zenlelio.WELVIREL.NGPS.Element.Types
{
	/// <summary>
	/// A property value that is either fixed or given by a formula of system variables, which is evaluated for
	/// an element when the value is needed.
	/// </summary>
	public class Evaluable<T> : ISerializable where T : struct, IConvertible
	{
		private T _Value;
		private bool _UseExpression;
		private string _Expression;

		/// <summary>For deserialization, e.g. from the clipboard.</summary>
		public Evaluable()
		{
		}

		public Evaluable(T value)
			: this(value, false, null, value)
		{
		}

		/// <param name="value">The fixed value.</param>
		/// <param name="useExpression">Whether the formula is used instead of the fixed value.</param>
		/// <param name="expression">The formula.</param>
		/// <param name="errorValue">The value when the formula can't be evaluated to a <typeparamref name="T"/>.</param>
		public Evaluable(T value, bool useExpression, string expression, T errorValue)
		{
			_Value = value;
			_UseExpression = useExpression;
			_Expression = expression;
			ErrorValue = errorValue;
		}

		public event EventHandler Changed;

		public T Value
		{
			get => _Value;
			set
			{
				if (Equals(_Value, value))
					return;
				_Value = value;
				OnChanged();
			}
		}

		public bool UseExpression
		{
			get => _UseExpression;
			set
			{
				if (_UseExpression == value)
					return;
				_UseExpression = value;
				OnChanged();
			}
		}

		public string Expression
		{
			get => _Expression;
			set
			{
				if (_Expression == value)
					return;
				_Expression = value;
				OnChanged();
			}
		}

		/// <summary>The value when the formula can't be evaluated.</summary>
		public T ErrorValue { get; }

		/// <summary>
		/// The fixed value, or the result of the formula evaluated against the system variables of
		/// <paramref name="element"/>.
		/// </summary>
		public T GetValue(Element element, PiWebSystemVarUserData userData = null)
		{
			if (!UseExpression || string.IsNullOrEmpty(Expression) || element == null)
				return Value;

			try
			{
				var result = SystemExpressionEngine.ThreadInstance.ParseAndEval(element.SystemVariables, userData ?? new PiWebSystemVarUserData(element), Expression, "<user input>", null, out SystemVar _);
				return result is T typed ? typed : (T)Convert.ChangeType(result, typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return ErrorValue;
			}
		}

		public void Serialize(IWritableNode node)
		{
			node.WriteValueElement(nameof(Value), Convert.ToString(Value, CultureInfo.InvariantCulture));
			node.WriteBooleanElement(nameof(UseExpression), UseExpression);
			if (!string.IsNullOrEmpty(Expression))
				node.WriteStringElement(nameof(Expression), Expression);
		}

		/// <summary>
		/// Reads one of the value's own nodes, or a node holding them; a node holding only text is read as the
		/// fixed value.
		/// </summary>
		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case nameof(Value):
					Value = (T)Convert.ChangeType(node.ReadValueElement(), typeof(T), CultureInfo.InvariantCulture);
					return true;

				case nameof(UseExpression):
					UseExpression = node.ReadBooleanElement();
					return true;

				case nameof(Expression):
					Expression = node.ReadStringElement();
					return true;
			}

			var children = node.ReadNodes().ToList();
			if (children.Count == 0)
			{
				if (node.IsEmpty)
					return false;

				Value = (T)Convert.ChangeType(node.ReadValueElement(), typeof(T), CultureInfo.InvariantCulture);
				UseExpression = false;
				return true;
			}

			var result = false;
			foreach (var child in children)
				result |= Deserialize(child);
			return result;
		}

		private void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}
	}
}
