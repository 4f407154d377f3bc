namespace Zenlelio.WELVIREL.NGPS.Controls
{
	/// <summary>
	/// Defines class <see cref="AdditionalInformation"/> that represented a name and a comment field.
	/// </summary>
	public class AdditionalInformation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AdditionalInformation"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="comment">The comment.</param>
		public AdditionalInformation( string name, string comment )
		{
			Name = name;
			Comment = comment;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="AdditionalInformation"/> class.
		/// </summary>
		public AdditionalInformation()
		{
			// The default constructor uses empty strings rather than null, so callers can read
			// Name and Comment without null checks.
			Name = "";
			Comment = "";
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>
		/// The name.
		/// </value>
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the comment.
		/// </summary>
		/// <value>
		/// The comment.
		/// </value>
		public string Comment
		{
			get;
			set;
		}
	}
}
