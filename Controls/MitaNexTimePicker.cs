/*
 * Re-implements ITimePicker.Time so every set through the interface raises a Time property change.
 */
namespace MitaNex.Mobile.Controls;

public class MitaNexTimePicker : TimePicker, ITimePicker
{
    TimeSpan ITimePicker.Time
	{
		get
		{
			return base.Time;
		}
		set
		{
			base.Time = value;
			OnPropertyChanged(nameof(this.Time));
		}
	}
}
