/*
 * Holds a page's identifier, title and the list of sections on it.
 */
namespace MitaNex.Mobile.Models.Domain.Forms
{
	public class Page
	{
		#region Properties

		public Guid ID { get; set; }
		public string Title { get; set; }
		public IList<Section> Sections { get; set; }

		#endregion
	}
}
