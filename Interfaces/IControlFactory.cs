/*
 * Builds data collector field controls for date, date-time and time fields. Each control is bound
 * to a submission view model and gets a read-only flag and a callback that takes two strings for
 * opening tooltip PDFs.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Interfaces;

public interface IControlFactory
{
    BaseFieldControl CreateDateFieldControl(DateField dateField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction);
    BaseFieldControl CreateDateTimeFieldControl(DateTimeField dateTimeField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction);
    BaseFieldControl CreateTimeFieldControl(TimeField timeField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction);
}
