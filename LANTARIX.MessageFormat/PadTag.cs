/*
 * A plain pair of name and data strings. The copy constructor takes both values from another tag.
 */
namespace LANTARIX.MessageFormat
{
	public class PadTag
	{
		#region Public Properties

		public string Name { get; set; }

		public string Data { get; set; }

		#endregion

		#region Constructors

		public PadTag()
		{
		}

		public PadTag(PadTag t)
		{
			this.Name = t.Name;
			this.Data = t.Data;
		}

		public PadTag(string name, string data)
		{
			Name = name;
			Data = data;
		}

		#endregion
	}
}
