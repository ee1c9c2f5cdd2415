/*
 * Re-implements IDatePicker.Date so every set through the interface raises a Date property change.
 */
namespace MitaNex.Mobile.Controls;

public class MitaNexDatePicker : DatePicker, IDatePicker
{
    DateTime IDatePicker.Date
	{
		get
		{
			return base.Date;
		}
		set
		{
			base.Date = value;
			OnPropertyChanged(nameof(this.Date));
		}
	}
}
