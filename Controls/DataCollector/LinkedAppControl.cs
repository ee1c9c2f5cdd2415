/*
 * Lists the child records linked to a form field and lets the user open, add or remove them. Each
 * entry in the field's static reference list becomes one LinkedAppViewModel row. A Guid.Empty
 * entry is a placeholder shown as a new, unsaved record. Loading resolves each reference to a
 * stored submission and builds status, forwarding and summary text. Open and delete actions edit
 * the reference list, persist the draft, then reload the rows. A shared _isBusy flag stops one
 * action from starting while another is still running. Visibility follows the field's Value
 * through a converter, and each visibility change adds or removes the placeholder.
 */
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;
using Page = Microsoft.Maui.Controls.Page;

namespace MitaNex.Mobile.Controls.DataCollector;

public class LinkedAppControl : ContentView
{
    #region Fields

    private readonly Field _field;
    private readonly DataCollectorSubmissionViewModel _viewModel;
    private readonly BaseFieldControl _parentControl;
    private bool _isBusy;

    #endregion

    #region Construction

    public LinkedAppControl(Field field, DataCollectorSubmissionViewModel viewModel, BaseFieldControl parentControl)
    {
        _field = field;
        _viewModel = viewModel;
        _parentControl = parentControl;

        Content = new LinkedAppView { BindingContext = this };

        // The converter gets the parent control as its parameter, so visibility can depend on that
        // control's settings as well as on the field value.
        SetBinding(IsVisibleProperty, new Binding("Value", source: field, converter: new LinkedAppVisibilityConverter(), converterParameter: parentControl));
    }

    #endregion

    #region Properties

    public ObservableCollection<LinkedAppViewModel> LinkedAppItems { get; } = new ObservableCollection<LinkedAppViewModel>();

    /// <summary>
    /// When the field has a list, that same list is returned, so changes made through it change the
    /// field. When it has none, a new list is returned that is not stored.
    /// </summary>
    private List<Guid> References => _field.LinkedAppSubmissionStaticReferences ?? new List<Guid>();

    #endregion

    #region Loading

    public async Task InitialiseControl()
    {
        UpdatePlaceholder();
        await LoadItemsAsync();
    }

    private async Task LoadItemsAsync()
    {
        try
        {
            var references = References;

            // An empty list gets one placeholder so that a "New" row is shown. If the field's list
            // was null, the placeholder goes only into the temporary list.
            if (references.Count == 0)
            {
                references.Add(Guid.Empty);
            }

            var items = new List<LinkedAppViewModel>();

            for (var index = 0; index < references.Count; index++)
            {
                items.Add(await CreateItemAsync(index, references[index]));
            }

            // The collection is cleared only after every row has been built, so a failure partway
            // through leaves the previous rows in place.
            LinkedAppItems.Clear();

            foreach (var item in items)
            {
                LinkedAppItems.Add(item);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    private async Task<LinkedAppViewModel> CreateItemAsync(int index, Guid staticReferenceId)
    {
        // Row titles are numbered from 1, e.g. the item at index 1 gets the parent's linked app
        // text, or the field name, followed by " 2".
        var item = new LinkedAppViewModel
        {
            Index = index,
            StaticReferenceId = staticReferenceId,
            FormattedLinkedAppText = Format((_parentControl.LinkedAppText ?? _field.FieldName) + $" {index + 1}", "FormFieldRowTextBold"),
            FormattedSummaryText = new FormattedString()
        };

        // Placeholders are never looked up, so they always fall into the "New" branch below, as
        // does a reference with no stored submission.
        if (staticReferenceId != Guid.Empty)
        {
            item.Submission = await _viewModel.UserDatabase.GetDataCollectorSubmissionBySubmissionStaticReferenceIdAsync(staticReferenceId);
        }

        if (item.Submission == null)
        {
            item.FormattedStatusText = Format(AppResources.New, "FormFieldRowTextBlue");
            return item;
        }

        // Status 1 is shown as complete in blue; any other status is shown as not completed in
        // red.
        var isComplete = item.Submission.Status == 1;
        item.FormattedStatusText = Format(isComplete ? AppResources.SyncStatus_Complete : AppResources.SyncStatus_NotCompleted, isComplete ? "FormFieldRowTextBlue" : "FormFieldRowTextRed");

        if (item.Submission.AssignedTo > 0 && !string.IsNullOrEmpty(item.Submission.AssignedToName))
        {
            item.SentToText = item.Submission.AssignedToName;
            item.FormattedSentToText = Format($"{AppResources.ForwardedTo}: {item.Submission.AssignedToName}", "FormFieldRowText");
        }

        item.FormattedSummaryText = await CreateSummaryAsync(item.Submission);

        return item;
    }

    private async Task<FormattedString> CreateSummaryAsync(Models.Database.DataCollectorSubmission submission)
    {
        var summary = new FormattedString();
        // Summary field references are turned into strings here and matched case-insensitively
        // against stored fields and values below.
        var summaryFieldReferences = _parentControl.LinkedAppSummaryFields.Select(f => f.ToString()).ToList();

        if (summaryFieldReferences.Count == 0)
        {
            return summary;
        }

        var dataCollector = await _viewModel.UserDatabase.GetDataCollectorAsync(submission.DataCollectorID);

        if (dataCollector == null)
        {
            return summary;
        }

        var fields = await _viewModel.UserDatabase.GetDataCollectorFieldAsync(dataCollector.DataCollectorReferenceID, false);
        var values = await _viewModel.UserDatabase.GetDataCollectorSubmissionFieldsAsync(submission.DataCollectorSubmissionLocalReferenceID, summaryFieldReferences);

        // Lines follow the order of the parent's summary field list; a field that is missing, or
        // has a null or empty value, is skipped.
        foreach (var reference in summaryFieldReferences)
        {
            var field = fields.FirstOrDefault(f => string.Equals(f.DataCollectorFieldReferenceID, reference, StringComparison.OrdinalIgnoreCase));
            var value = values.FirstOrDefault(v => string.Equals(v.DataCollectorFieldReferenceID, reference, StringComparison.OrdinalIgnoreCase))?.SubmissionValue;

            if (field == null || string.IsNullOrEmpty(value))
            {
                continue;
            }

            // Option-formatted values are reduced to their selected option text by OptionHelper.
            if (value.StartsWith("<Options", StringComparison.Ordinal))
            {
                value = OptionHelper.GetSelectedOptionValue(value);
            }

            // A newline goes between entries but not before the first one.
            if (summary.Spans.Count > 0)
            {
                summary.Spans.Add(new Span { Text = Environment.NewLine });
            }

            summary.Spans.Add(new Span { Text = field.Title + ": ", Style = Application.Current.Resources["FormFieldRowLabel"] as Style });
            summary.Spans.Add(new Span { Text = value, Style = Application.Current.Resources["FormFieldRowText"] as Style });
        }

        return summary;
    }

    private static FormattedString Format(string text, string styleKey)
    {
        var formattedString = new FormattedString();
        formattedString.Spans.Add(new Span { Text = text, Style = Application.Current.Resources[styleKey] as Style });
        return formattedString;
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        // _field is checked for null so a change that arrives before the constructor assigns it
        // does nothing.
        if (propertyName == nameof(IsVisible) && _field != null)
        {
            UpdatePlaceholder();
        }
    }

    private void UpdatePlaceholder()
    {
        var references = References;

        // When visible with no references, a single placeholder is stored. When hidden and every
        // reference is a placeholder, the list is reset to null. Real references stay even while
        // the control is hidden.
        if (IsVisible && references.Count == 0)
        {
            _field.LinkedAppSubmissionStaticReferences = new List<Guid> { Guid.Empty };
        }
        else if (!IsVisible && references.Count > 0 && references.All(r => r == Guid.Empty))
        {
            _field.LinkedAppSubmissionStaticReferences = null;
        }
    }

    #endregion

    #region Actions

    public void ItemSelected(LinkedAppViewModel item)
    {
        // Runs on the main thread without being awaited, so the caller returns before the page
        // opens.
        MainThread.BeginInvokeOnMainThread(async () => await OpenLinkedAppAsync(item));
    }

    public async Task OnAddNewLinkedAppSwipeItemInvoked()
    {
        await OpenLinkedAppAsync(null);
    }

    public async Task OnDeleteLinkedAppSwipeItemInvoked(LinkedAppViewModel item)
    {
        // Nothing happens while another action is running, for a null item, or when the view model
        // forbids further updates.
        if (_isBusy || item == null || !_viewModel.AllowFurtherUpdate)
        {
            return;
        }

        _isBusy = true;

        try
        {
            // Confirmation is asked only when a parent page is found; with no page, the removal
            // goes ahead without a prompt.
            if (GetParentPage() is Page page && !await page.DisplayAlert(AppResources.Remove, AppResources.ConfirmRemove, AppResources.Yes, AppResources.No))
            {
                return;
            }

            var references = References;

            // The bounds check guards against an index that no longer fits the list.
            if (item.Index < references.Count)
            {
                references.RemoveAt(item.Index);
            }

            if (item.StaticReferenceId != Guid.Empty)
            {
                // Stored non-submitted records are deleted only for real references; a placeholder
                // has nothing stored.
                await _viewModel.UserDatabase.DeleteNonSubmittedSubmissionsByStaticReferenceId(item.StaticReferenceId);
            }

            LocalDiagnostics.LogEvent($"Linked record removed: {item.StaticReferenceId}");
            await UpdateReferencesAsync(references);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            _isBusy = false;
        }
    }

    private async Task OpenLinkedAppAsync(LinkedAppViewModel item)
    {
        if (_isBusy || _parentControl.LinkedAppFormId == null)
        {
            return;
        }

        _isBusy = true;

        try
        {
            // Opening a row with no submission, i.e. a new record, needs further updates to be
            // allowed; existing records can still be opened when they are not.
            if (item?.Submission == null && !_viewModel.AllowFurtherUpdate)
            {
                return;
            }

            var parentStaticReferenceId = _viewModel.DataCollectorSubmission.FormSubmissionStaticReferenceId ?? Guid.Empty;
            var childViewModel = new DataCollectorSubmissionViewModel(
                _parentControl.LinkedAppFormId.Value,
                item?.Submission?.DataCollectorSubmissionLocalReferenceID,
                true,
                parentStaticReferenceId,
                _viewModel,
                _field);

            var page = DataCollectorSubmissionDetailPage.CreatePage(_parentControl.LinkedAppText ?? _field.FieldName, childViewModel);
            // The child form is opened modally, and GetFieldValue waits for its result.
            await Navigation.PushModalAsync(page);

            var result = await page.GetFieldValue();
            var childStaticReferenceId = result?.DataCollectorSubmission?.FormSubmissionStaticReferenceId;

            if (childStaticReferenceId != null)
            {
                // The child's id is removed first so it appears only once. Example: [A, B],
                // reopening item 0 (A) returns A: the list becomes [B], there is no placeholder,
                // so A is inserted at Math.Min(0, 1) = 0, giving [A, B]. Example: [A, Empty] with
                // a new record C: Empty is at index 1 and is replaced, giving [A, C].
                var references = References.Where(r => r != childStaticReferenceId.Value).ToList();
                var placeholderIndex = item != null && item.StaticReferenceId == Guid.Empty ? item.Index : references.IndexOf(Guid.Empty);

                if (placeholderIndex >= 0 && placeholderIndex < references.Count && references[placeholderIndex] == Guid.Empty)
                {
                    references[placeholderIndex] = childStaticReferenceId.Value;
                }
                else if (item == null || item.StaticReferenceId == Guid.Empty)
                {
                    references.Add(childStaticReferenceId.Value);
                }
                else
                {
                    references.Insert(Math.Min(item.Index, references.Count), childStaticReferenceId.Value);
                }

                await UpdateReferencesAsync(references);
            }
            else
            {
                // With no returned reference, nothing is saved and the rows are only reloaded.
                await LoadItemsAsync();
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            _isBusy = false;
        }
    }

    private Page GetParentPage()
    {
        var parent = Parent;

        // Walks up the visual tree until a Page is found; returns null if there is none.
        while (parent != null && parent is not Page)
        {
            parent = parent.Parent;
        }

        return parent as Page;
    }

    private async Task UpdateReferencesAsync(List<Guid> references)
    {
        // The list is stored before UpdatePlaceholder runs, the field is marked dirty before the
        // draft is persisted, and the rows are reloaded last so they show the saved list.
        _field.LinkedAppSubmissionStaticReferences = references;
        UpdatePlaceholder();
        _field.IsDirty = true;

        await _viewModel.PersistDraftSubmission(_field);
        await LoadItemsAsync();
    }

    #endregion
}
