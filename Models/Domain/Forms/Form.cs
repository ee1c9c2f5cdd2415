/*
 * Holds a form's identifier, title and list of pages.
 */
namespace MitaNex.Mobile.Models.Domain.Forms
{
	public class Form
	{
		#region Properties

		public Guid ID { get; set; }
		public string Title { get; set; }
		public IList<Page> Pages { get; set; }

		#endregion
	}
}
