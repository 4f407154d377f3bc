using System;
using System.Linq;
using Zenlelio.WELVIREL.Globals.SystemExpressions;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;


namespace Zenlelio.WELVIREL.Globals
{
	/// <summary>
	/// Description of a user defined system variable.
	/// </summary>
	public class UserdefinedSystemVarDescription : IExtendedSerializable, IEquatable<UserdefinedSystemVarDescription>
	{
		#region Construction
		/// <summary>
		/// Creates a non writable user defined system variable.
		/// </summary>
		public UserdefinedSystemVarDescription()
		{
			// Empty strings mean the getters never return null for a fresh instance.
			_VariableName = _VariableExpression = _VariableDescription = "";
			_ValueList = new string[0];
		}


		/// <summary>
		/// Creates a user defined system variable with the given writable attribute.
		/// </summary>
		/// <param name="writable">Writable attribute.</param>
		public UserdefinedSystemVarDescription(bool writable) : this()
		{
			// IsWritable has a private setter, so it is only set here, in the copy constructor or
			// on load.
			IsWritable = writable;
		}


		/// <summary>
		/// Creates a user defined system variable by copying the given user defined system variable.
		/// </summary>
		/// <param name="description">Description to copy.</param>
		public UserdefinedSystemVarDescription(UserdefinedSystemVarDescription description)
		{
			_VariableName = description._VariableName;
			_VariableExpression = description._VariableExpression;
			_VariableDescription = description._VariableDescription;
			// Takes the source's Tree as is instead of parsing the expression again.
			Tree = description.Tree;
			IsWritable = description.IsWritable;
			// Keeps the copy's list non-null so Serialize and Equals can enumerate it.
			_ValueList = description._ValueList ?? new string[0];
		}
		#endregion

		#region IExtendedSerializable Interface

		/// <summary>
		/// Serializes the UserdefinedSystemVarDescription
		/// </summary>
		public void Serialize(IWritableNode node)
		{
			node.WriteStringElement("VariableName", VariableName);
			node.WriteStringElement("VariableExpression", VariableExpression);
			node.WriteStringElement("VariableDescription", VariableDescription);
			node.WriteBooleanElement("IsWritable", IsWritable);
			// Each value is written as a Value element nested under ValueList, which Deserialize
			// reads back in one call.
			node.PushNode("ValueList");
			foreach (string value in _ValueList)
			{
				node.WriteStringElement("Value", value);
			}
			node.PopNode();
		}

		/// <summary>
		/// Resets the deserialization helper variables for this version
		/// </summary>
		/// <param name="version">current version of the serialization for this object</param>
		public void BeginDeserialization(Version version)
		{
		}

		/// <summary>
		/// Finishes the deserialization of this object for this version
		/// </summary>
		/// <param name="version">current version of the serialization for this object</param>
		public void EndDeserialization(Version version)
		{
		}

		/// <summary>
		/// Deserializes a UserdefinedSystemVarDescription and returns true on success
		/// </summary>
		/// <returns>if nothing failed</returns>
		public bool Deserialize(IReadableNode node)
		{
			switch (node.Name)
			{
				case "VariableName":
					_VariableName = node.ReadStringElement();
					return true;

				case "VariableExpression":
					// Goes through the property rather than the backing field so Tree is rebuilt
					// from the loaded expression text.
					VariableExpression = node.ReadStringElement();
					return true;

				case "VariableDescription":
					_VariableDescription = node.ReadStringElement();
					return true;

				case "IsWritable":
					IsWritable = node.ReadBooleanElement();
					return true;

				case "ValueList":
					_ValueList = node.ReadStringElementList();
					return true;
			}

			// False tells the caller that this element name is not handled here.
			return false;
		}

		#endregion

		#region Properties

		string _VariableName;

		/// <summary>
		/// Name of the variable.
		/// </summary>
		public string VariableName
		{
			get { return _VariableName; }
			set { _VariableName = value ?? throw new ArgumentNullException(nameof(value)); }
		}


		string _VariableExpression;

		/// <summary>
		/// Expression retuning the variable's value.
		/// </summary>
		public string VariableExpression
		{
			get { return _VariableExpression; }
			set
			{
				if (value == null) throw new ArgumentNullException(nameof(value));

				try
				{
					// The text is stored before parsing, so an expression that fails to parse is
					// still kept and saved.
					_VariableExpression = value;
					Tree = SystemExpressionEngine.ThreadInstance.Parse(_VariableExpression, false);
				}
				catch(LanguageException)
				{
					// A null Tree marks an expression that could not be parsed; VariableExpression
					// still holds its text.
					Tree = null;
				}
			}
		}


		string _VariableDescription;

		/// <summary>
		/// Description of the user defined variable.
		/// </summary>
		public string VariableDescription
		{
			get { return _VariableDescription; }
			set { _VariableDescription = value ?? throw new ArgumentNullException(nameof(value)); }

		}


		/// <summary>
		/// Tree for of the UserdefinedSystemVar.
		/// </summary>
		public SystemExpressions.Syntax.Tree.CommonAcceptingNode Tree
		{
			get; private set;
		}


		/// <summary>
		/// Writable attribute: Read-Only or Read-Write.
		/// </summary>
		public bool IsWritable
		{
			get; private set;
		}


		string[] _ValueList;
		/// <summary>
		/// List of possible values for the variable.
		/// </summary>
		public string[] ValueList 
		{ 
			get { return _ValueList; }
			set { _ValueList = value ?? throw new ArgumentNullException(nameof(value)); } 
		}

		#endregion

		#region Equals

		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="other">Other Object</param>
		/// <returns>Is equals</returns>
		public override bool Equals(object other)
		{
			return Equals(other as UserdefinedSystemVarDescription);
		}


		/// <summary>
		/// GetHashCode
		/// </summary>
		/// <returns>the object's hashcode</returns>
		public override int GetHashCode()
		{
			// All compared fields are mutable, so a constant hash keeps equal objects hashing
			// alike even after a change.
			return 1;
		}


		/// <summary>
		/// Equals
		/// </summary>
		/// <param name="other">Other Object</param>
		/// <returns>Is equals</returns>
		public bool Equals(UserdefinedSystemVarDescription other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			// Tree is left out because it follows from the expression. Value lists must match
			// element by element and in the same order.
			return string.Equals(_VariableName, other._VariableName) && string.Equals(_VariableExpression, other._VariableExpression) && string.Equals(_VariableDescription, other._VariableDescription) && IsWritable == other.IsWritable && _ValueList.SequenceEqual(other._ValueList);
		}

		#endregion
	}
}
