/*
 * Identifies the login page, the data collector submission list page and the submission detail
 * page.
 */
namespace MitaNex.Mobile.Enums;

public enum PageType
{
    LoginPage,
    DataCollectorSubmissionListPage,
    DataCollectorSubmissionDetailPage
}
