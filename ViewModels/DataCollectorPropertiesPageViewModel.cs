/*
 * Shows the properties of one data collector record. Each property reads from the item passed in
 * whenever a binding asks, and none raise change notifications, so the page shows the values as
 * they were when bound.
 */
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Domain;

namespace MitaNex.Mobile.ViewModels;

/// <summary>
/// The properties of one record in a data collector's list.
/// </summary>
public class DataCollectorPropertiesPageViewModel : BaseViewModel
{
    private readonly DataCollectorSubmissionItem _item;

    public DataCollectorPropertiesPageViewModel(DataCollectorSubmissionItem item)
    {
        _item = item;
        BackCommand = new Command(async () =>
        {
            // When the main page is a flyout, the pop goes through its Detail page's navigation
            // stack; otherwise it goes through the main page's own.
            var navigation = Application.Current.MainPage is FlyoutPage flyoutPage ? flyoutPage.Detail.Navigation : Application.Current.MainPage.Navigation;
            await navigation.PopAsync();
        });
    }

    public Command BackCommand { get; }

    public string AppTitle => _item.AppTitle;

    public string AppVersionNumber => _item.AppVersionNumber;

    public int ID => _item.ID;

    public int RevisionNumber => _item.RevisionNumber;

    public SynchronisationStatus SyncStatus => _item.SyncStatus;

    public string Author => _item.Author;

    public DateTime CreatedDateTime => _item.CreatedDateTime;

    public DateTime? ModifiedDateTime => _item.ModifiedDateTime;

    public DateTime? UploadedDateTime => _item.UploadedDateTime;

    public string HeaderLevel1FieldName => _item.HeaderLevel1FieldName;

    public string HeaderLevel1Contents => _item.HeaderLevel1Contents;

    public string HeaderLevel2FieldName => _item.HeaderLevel2FieldName;

    public string HeaderLevel2Contents => _item.HeaderLevel2Contents;

    public string HeaderLevel3FieldName => _item.HeaderLevel3FieldName;

    public string HeaderLevel3Contents => _item.HeaderLevel3Contents;
}
