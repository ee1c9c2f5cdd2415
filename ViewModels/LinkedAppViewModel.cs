/*
 * Display data for one linked app row, filled in by whoever creates it; nothing here raises change
 * notifications.
 */
using MitaNex.Mobile.Models.Database;

namespace MitaNex.Mobile.ViewModels;

public class LinkedAppViewModel
{
    public int Index { get; set; }

    public Guid StaticReferenceId { get; set; }

    public DataCollectorSubmission Submission { get; set; }

    public string SentToText { get; set; }

    /// <summary>
    /// An empty or null SentToText collapses the row to zero height.
    /// </summary>
    public GridLength SentToHeight => string.IsNullOrEmpty(SentToText) ? new GridLength(0) : GridLength.Auto;

    public FormattedString FormattedLinkedAppText { get; set; }

    public FormattedString FormattedSummaryText { get; set; }

    public FormattedString FormattedSentToText { get; set; }

    public FormattedString FormattedStatusText { get; set; }
}
