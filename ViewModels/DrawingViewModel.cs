using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Models.Domain.Forms;

namespace MitaNex.Mobile.ViewModels
{
    public class DrawingViewModel : BaseViewModel
    {
        public SketchField sketchField;

        /// <summary>
        /// A null argument is stored as given; nothing here checks it.
        /// </summary>
        public DrawingViewModel(SketchField sketchField)
        {
            this.sketchField = sketchField;
        }
    }
}
