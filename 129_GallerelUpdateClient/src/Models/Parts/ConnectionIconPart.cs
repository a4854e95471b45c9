/*
 * Values for a connection icon. Size and FaIconType default to "1.25rem" and "fa-plug" unless set.
 * The two-argument constructor fills only NgShow and Name.
 */
namespace Gallerel.UpdateClient.Models.Parts
{
	public class ConnectionIconPart
	{
		private string _size = "1.25rem"; // We can change for specific "connection icon size"
		private string _faIconType = "fa-plug";

		public ConnectionIconPart()
		{
		}

		public ConnectionIconPart(string ngShow, string name)
		{
			NgShow = ngShow;
			Name = name;
		}

		public string NgShow { get; set; }
		public string Name { get; set; }

		public string Size
		{
			get => _size;
			set => _size = value;
		}

		public string FaIconType
		{
			get => _faIconType;
			set => _faIconType = value;
		}
	}
}
