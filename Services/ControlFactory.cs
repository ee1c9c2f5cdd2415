/*
 * Builds the date, date-time and time field controls for a form, handing each one its field, the
 * submission view model, the read-only flag and the tooltip PDF action unchanged. Callers see only
 * BaseFieldControl, so shared code needs no reference to the concrete control types.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Droid.Controls;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Services;

public class ControlFactory : IControlFactory
{
    public BaseFieldControl CreateDateFieldControl(DateField dateField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
    {
        return new DateFieldControl(dateField, viewModel, readOnly, openToolTipPDFAction);
    }

    public BaseFieldControl CreateDateTimeFieldControl(DateTimeField dateTimeField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
    {
        return new DateTimeFieldControl(dateTimeField, viewModel, readOnly, openToolTipPDFAction);
    }

    public BaseFieldControl CreateTimeFieldControl(TimeField timeField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
    {
        return new TimeFieldControl(timeField, viewModel, readOnly, openToolTipPDFAction);
    }
}
