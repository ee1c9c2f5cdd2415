/*
 * Builds a data-collection form on screen from a submission view model, then runs editing,
 * branching, saving, forwarding and exit for it. CreatePage sets the binding context and starts
 * BuildForm at once, and OnAppearing awaits that same task; the view model's IsFormBuilt flag lets
 * the body run at most once per view model. BuildForm fills FormContent with section controls
 * whose events call back into this page, so a changed value or an added or removed repeating
 * section re-runs ApplyBranching. A caller may await GetFieldValue, whose task is completed by
 * DoSave with the save result, or with null on the exit paths. Dispose unhooks the child events
 * and clears the content.
 */
using MitaNex.Mobile.Behaviors;
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.Services;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Views;

public partial class DataCollectorSubmissionDetailPage : BasePage, IDisposable
{
    /// <summary>
    /// Re-entry guard for the file-from-site tap command only. It is separate from ViewModel.IsBusy
    /// and is reset to false each time the page appears.
    /// </summary>
    private bool _isBusy;
    /// <summary>
    /// Set true in OnAppearing and false when the page is left. The date calculation timer ticks
    /// check it before refreshing fields.
    /// </summary>
    public bool IsPageOpen { get; private set; }
    /// <summary>
    /// Holds, in on-screen order, the file-from-site row, an optional linked-app parent control,
    /// the section controls and an optional send-to control. Most lookups filter it with OfType, so
    /// the order of its children is the order the form is walked in. It is assigned to the scroll
    /// view only at the end of BuildForm.
    /// </summary>
    public StackLayout FormContent { get; private set; }
    /// <summary>
    /// Evaluates to null when the binding context is not a DataCollectorSubmissionViewModel.
    /// </summary>
    private DataCollectorSubmissionViewModel ViewModel => BindingContext as DataCollectorSubmissionViewModel;
    /// <summary>
    /// Created by GetFieldValue. Each completion path calls SetResult and then sets this field to
    /// null, so the same source is not completed a second time.
    /// </summary>
    private TaskCompletionSource<DataCollectorSubmissionWithFields> _taskCompletionSource;
    public Task BuildFormTask { get; private set; }
    /// <summary>
    /// True when the app chosen in the file-from-site picker has the do-not-publish title. It is
    /// passed into every branching evaluation and into the check for hiding populated fields.
    /// </summary>
    private bool _isDoNotPublishSelected;
    /// <summary>
    /// One-shot timer that fires at the next whole minute. Its tick creates _timer2, which then
    /// repeats every minute.
    /// </summary>
    private IDispatcherTimer _timer1;
    private IDispatcherTimer _timer2;

    public DataCollectorSubmissionDetailPage()
    {
        InitializeComponent();
        FormContent = new StackLayout
        {
            Padding = 0,
            Margin = 0,
            Spacing = 0,
            BackgroundColor = (Color)Microsoft.Maui.Controls.Application.Current.Resources["MitaNexGrey"]
        };
    }

    /// <summary>
    /// Factory used to open the page. BindingContext is set in the initializer before BuildForm
    /// starts, so ViewModel is already available inside BuildForm.
    /// </summary>
    public static DataCollectorSubmissionDetailPage CreatePage(string title, DataCollectorSubmissionViewModel viewModel)
    {
        viewModel.IsNotForward = true;
        var page = new DataCollectorSubmissionDetailPage
        {
            BindingContext = viewModel,
            Title = title,
        };
        // BuildForm starts here and runs up to its first incomplete await before the page is
        // shown. OnAppearing awaits the stored task instead of starting the build again.
        page.BuildFormTask = page.BuildForm();
        return page;
    }

    /// <summary>
    /// Runs on every appearance, including a return from a modal page pushed by this page. It logs
    /// managed memory in megabytes: 52,345,678 bytes divided by 1,000,000 and rounded to one
    /// decimal gives 52.3.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        _isBusy = false;
        IsPageOpen = true;
        TitleLabel.Text = Title ?? string.Empty;

        var memoryCounter = Math.Round(GC.GetTotalMemory(false) / 1000000.0, 1);
        LocalDiagnostics.LogEvent($"Current Memory Usage: {memoryCounter} MB");
        // On later appearances this task has already completed, so the await returns at once.
        await BuildFormTask;
    }

    /// <summary>
    /// Passed to each section control as its tooltip callback. It does nothing while the view model
    /// is busy. The work is posted to the main thread and sets IsBusy for the whole download and
    /// navigation.
    /// </summary>
    private void OpenTooltipPDF(string filename, string title)
    {
        if (ViewModel.IsBusy == false)
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    ViewModel.IsBusy = true;
                    // The tooltip view model is keyed by the file name and the collector's
                    // reference ID.
                    var tooltipViewModel = TooltipDocumentViewModel.ForDataCollector(filename, ViewModel.DataCollector.DataCollectorReferenceID);

                    LocalDiagnostics.LogEvent($"Opening Tooltip Document: {filename}");
                    // The alert method is handed to EnsureDownloadAsync as a callback. A false
                    // result shows the no-connection toast, and IsBusy is cleared on both
                    // branches.
                    var downloadSuccess = await tooltipViewModel.EnsureDownloadAsync(ShowTooltipDocumentDownloadRequiredMessage);

                    if (downloadSuccess)
                    {
                        var p = new ToolTipPDFViewPage(tooltipViewModel) { Title = title };
                        await Navigation.PushModalAsync(p);
                        ViewModel.IsBusy = false;
                    }
                    else
                    {
                        ViewModel.IsBusy = false;
                        await ToastService.ShowLongToastAsync(AppResources.UnableToOpenDoc_NoConnection);
                    }
                });
            }
            catch (Exception ex)
            {
                ViewModel.IsBusy = false;
                Logging.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Supplied as the callback that EnsureDownloadAsync can invoke.
    /// </summary>
    private async Task ShowTooltipDocumentDownloadRequiredMessage()
    {
        await DisplayAlert(AppResources.DownloadRequired, AppResources.DownloadRequiredMessage, AppResources.OK);
    }

    /// <summary>
    /// Builds the whole form in a fixed order. It loads the items, optionally adds the
    /// file-from-site row and the linked-app parent header, adds the section controls and the
    /// send-to control, expands sections, applies branching, handles drafts, connects timers, and
    /// only then shows the content and decides toolbar and scrolling. Exceptions are logged and not
    /// rethrown, so the awaiting OnAppearing does not fail.
    /// </summary>
    private async Task BuildForm()
    {
        try
        {
            if (ViewModel.IsFormBuilt == false)
            {
                // The flag is set before the first await, so a second call that arrives while
                // items are still loading skips the whole body.
                ViewModel.IsFormBuilt = true;

                await ViewModel.ExecuteLoadItemsCommand();

                ViewModel.IsBusy = true;

                LocalDiagnostics.LogEvent($"Building Form for app: {ViewModel?.DataCollectorSubmission.DataCollectorID} sub: {ViewModel?.DataCollectorSubmission.DataCollectorSubmissionID}");

                if (ViewModel?.DataCollectorSubmission.DataCollectorID == 0)
                {
                    LocalDiagnostics.LogEvent("DataCollectorSubmissionDetailPage - DataCollectorSubmission.DataCollectorID is 0");
                }

                // A linked-app child whose collector allows mobile forwarding loses the Submit
                // toolbar item. The SendToControl added after the sections is used instead.
                if (ViewModel.DataCollectorSubmission.IsLinkedAppChild && ViewModel.DataCollector.AllowMobileForwarding)
                {
                    SubmitButtonToolbarItem.IsVisible = false;
                }

                if (ViewModel.IsFileFromSiteEnabled)
                {
                    AppendFileFromSiteSection();
                }

                // Build linked app parent section header
                if (ViewModel.DataCollectorSubmission.IsLinkedAppChild)
                {
                    // The parent field is ViewModel.ParentField when set. Otherwise it is the
                    // first field, searched section by section, whose
                    // LinkedAppSubmissionStaticReferences contain this submission's
                    // FormSubmissionStaticReferenceId, with Guid.Empty used when that ID is null.
                    Field parentField = null;

                    if (ViewModel.ParentField != null)
                    {
                        parentField = ViewModel.ParentField;
                    }
                    else
                    {
                        foreach (Section section in ViewModel.ParentViewModel.Sections)
                        {
                            var matchingField = section.Fields.FirstOrDefault(f => f.LinkedAppSubmissionStaticReferences != null && f.LinkedAppSubmissionStaticReferences.ToList().Contains(ViewModel.DataCollectorSubmission.FormSubmissionStaticReferenceId ?? Guid.Empty));

                            if (matchingField != null)
                            {
                                parentField = matchingField;
                                break;
                            }
                        }
                    }

                    if (parentField != null)
                    {
                        var parentAppSectionControl = new LinkedAppParentFieldControl(parentField, ViewModel.ParentViewModel);

                        FormContent.Children.Add(parentAppSectionControl);
                    }
                }
                else if ((ViewModel.DataCollectorSubmission.LinkedAppParentSubmissionStaticReferenceId ?? Guid.Empty) != Guid.Empty)
                {
                    // Not a linked child, but it carries a parent reference. The parent submission
                    // is read from the local database and a fresh parent view model is loaded, so
                    // the same field search can run over the parent's sections.
                    var parentSubmission = await ViewModel.UserDatabase.GetDataCollectorSubmissionBySubmissionStaticReferenceIdAsync(ViewModel.DataCollectorSubmission.LinkedAppParentSubmissionStaticReferenceId.Value);

                    if (parentSubmission != null)
                    {
                        var parentViewModel = new DataCollectorSubmissionViewModel(parentSubmission.DataCollectorID, parentSubmission.DataCollectorSubmissionReferenceID);

                        await parentViewModel.ExecuteLoadItemsCommand();

                        Field parentField = null;

                        if (ViewModel.ParentField != null)
                        {
                            parentField = ViewModel.ParentField;
                        }
                        else
                        {
                            foreach (Section section in parentViewModel.Sections)
                            {
                                var matchingField = section.Fields.FirstOrDefault(f => f.LinkedAppSubmissionStaticReferences != null && f.LinkedAppSubmissionStaticReferences.ToList().Contains(ViewModel.DataCollectorSubmission.FormSubmissionStaticReferenceId ?? Guid.Empty));

                                if (matchingField != null)
                                {
                                    parentField = matchingField;
                                    break;
                                }
                            }
                        }

                        if (parentField != null)
                        {
                            var parentAppSectionControl = new LinkedAppParentFieldControl(parentField, parentViewModel);

                            FormContent.Children.Add(parentAppSectionControl);
                        }
                    }
                }

                // Creates one control per view-model section, in view-model order, skipping
                // sections rejected by the rule below.
                foreach (var section in ViewModel.Sections)
                {
                    var allow = true;

                    // For a one-to-many collector on a submission that is not itself one-to-many,
                    // a repeatable section (more than one allowed instance) is shown only if one
                    // of its fields' SectionInstanceID matches a stored repeated-section instance
                    // ID.
                    if (ViewModel.DataCollector.IsOneToMany && (ViewModel.DataCollectorSubmission.IsOneToManySubmission == false && section.AllowedSectionInstancesCount > 1))
                    {
                        allow = section.Fields.Any(f => ViewModel.DataCollectorSubmissionRepeatedSections.Any(r => r.DataCollectorSubmissionSectionInstanceID == f.SectionInstanceID.ToString()));
                    }

                    if (allow)
                    {
                        // The control receives this page's tooltip, update-check and add/remove
                        // callbacks, so field actions inside it call back into this page.
                        var sectionControl = new DataCollectorSectionControl(section, ViewModel, OpenTooltipPDF, CheckIfFieldUpdateIsAllowed, AddRepeatingSection, RemoveRepeatingSection);
                        await sectionControl.InitialiseControl();
                        sectionControl.FieldValueChanged += SectionControl_FieldValueChanged;
                        sectionControl.HeaderTapped += SectionControl_HeaderTapped;
                        sectionControl.HeaderLongPressed += SectionControl_HeaderLongPressed;

                        if (ViewModel.AllowFurtherRepeatingSection(section.ID) == true)
                        {
                            sectionControl.EnableFurtherSections();
                        }

                        // The repeating indicator appears on repeatable sections unless the
                        // collector is one-to-many and the submission is not. AddRepeatingSection
                        // applies the same test to new instances.
                        if (section.AllowedSectionInstancesCount > 1)
                        {
                            if (ViewModel.DataCollector.IsOneToMany == false || ViewModel.DataCollectorSubmission.IsOneToManySubmission == true)
                            {
                                sectionControl.ShowRepeatingSectionIndicator();
                            }
                        }

                        FormContent.Children.Add(sectionControl);
                    }
                }

                // Same condition that hid the Submit toolbar item above. Its confirm event routes
                // to SendToConfirmButtonPressed.
                if (ViewModel.DataCollectorSubmission.IsLinkedAppChild && ViewModel.DataCollector.AllowMobileForwarding)
                {
                    var sendToControl = new SendToControl(ViewModel);
                    await sendToControl.InitialiseControl();
                    sendToControl.ConfirmPressed += SendToConfirmButtonPressed;

                    FormContent.Children.Add(sendToControl);
                }

                // Expands every section control at once and waits for all of them to finish before
                // branching runs.
                await Task.WhenAll(FormContent.Children.OfType<DataCollectorSectionControl>().Select(async c => await c.ExpandCollapsedSection()).ToList());

                // The page-load flag makes ApplyBranching clear the dirty state of fields, so
                // hidden required fields are not shown in red.
                await ApplyBranching(true);

                // When the form was not opened from a draft, any draft with this local reference
                // is deleted and the current repeated sections are persisted as draft data.
                if (ViewModel.LoadFromDraft == false)
                {
                    await ViewModel.DeleteDraftSubmission(ViewModel.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID);
                    await ViewModel.PersistDraftDataCollectorSubmissionRepeatedSectionsAsync();
                }

                // Existing timers are connected one section at a time, after branching has set
                // visibility.
                foreach (var section in FormContent.Children.OfType<DataCollectorSectionControl>())
                {
                    await section.ConnectExistingTimersInSection();
                }

                // The form appears only now, after every child has been created, expanded and
                // branched.
                mainScrollView.Content = FormContent;

                // When updates are not allowed, Android removes the toolbar item whose text equals
                // the Submit text. Otherwise the test groups as (SubmissionTask != 0 && not
                // complete) || LoadFromDraft, so IsSubmissionComplete is awaited only when
                // SubmissionTask is non-zero.
                if (ViewModel.AllowFurtherUpdate == false)
                {
                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    {
                        if (ToolbarItems.Where(t => t.Text == AppResources.Submit).Any())
                        {
                            ToolbarItems.Remove(ToolbarItems.Where(t => t.Text == AppResources.Submit).First());
                        }
                    }
                }
                else if (ViewModel.SubmissionTask != 0 && await ViewModel.IsSubmissionComplete() == false || ViewModel.LoadFromDraft)
                {
                    SetScrollTofirstEmptyMandatoryField();
                }

                // Starts the minute-aligned refresh, but only if date calculation fields exist.
                StartUpdatingDateCalculationFields();

                ViewModel.IsBusy = false;
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    /// <summary>
    /// Toggles the tapped section alone. Compare the long-press handler, which also updates sibling
    /// instances.
    /// </summary>
    private async void SectionControl_HeaderTapped(object sender, EventArgs e)
    {
        var control = sender as DataCollectorSectionControl;

        await control.ToggleCollapsing(true);
    }

    /// <summary>
    /// Toggles the pressed section first. If it is repeatable and is the first instance of its
    /// section in form order, the same collapse result is then applied to every later instance. If
    /// an earlier instance exists, the loop breaks on it at once and only the pressed section
    /// changes. A null toggle result stops everything after the first toggle.
    /// </summary>
    private async void SectionControl_HeaderLongPressed(object sender, EventArgs e)
    {
        var source = sender as DataCollectorSectionControl;

        var resultOfSource = await source.ToggleCollapsing(true);

        if (resultOfSource != null)
        {
            if (source.Section.AllowedSectionInstancesCount > 1)
            {
                var first = true;

                foreach (var control in FormContent.Children.OfType<DataCollectorSectionControl>().Where(c => c.SectionReferenceId == source.SectionReferenceId))
                {
                    if (first)
                    {
                        if (control.Section.InstanceID != source.Section.InstanceID)
                        {
                            break;
                        }

                        first = false;
                    }
                    else
                    {
                        await control.ToggleCollapsing(false, resultOfSource);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Callback given to section controls before a field value is committed. It returns true unless
    /// the change would hide fields that already have values, in which case OK gives true and
    /// Cancel gives false.
    /// </summary>
    private async Task<bool> CheckIfFieldUpdateIsAllowed(Field field, object newValue)
    {
        if (ViewModel.WillUpdateHidePopulatedField(field, newValue, _isDoNotPublishSelected))
        {
            var result = await DisplayAlert(AppResources.Alert, AppResources.ChangeFieldValueClearsOtherFields, AppResources.OK, AppResources.Cancel);

            return result;
        }

        return true;
    }

    /// <summary>
    /// Asks the view model for a new instance of the source section's repeating section. It gets
    /// back the new section, or null when the limit is reached, plus whether more instances may be
    /// added. A new control is wired like the ones made in BuildForm. When no more are allowed,
    /// every control of that section reference gets further sections disabled.
    /// </summary>
    public async Task AddRepeatingSection(DataCollectorSectionControl sourceSection, bool copyFieldData)
    {
        LocalDiagnostics.LogEvent("AddRepeatingSection - " + sourceSection?.SectionReferenceId);

        var addResult = await ViewModel.AddRepeatingSection(sourceSection.Section.InstanceID, copyFieldData);

        var newSection = addResult.Item1;
        var furtherSectionsAllowed = addResult.Item2;

        if (newSection != null)
        {
            var sectionControl = new DataCollectorSectionControl(newSection, ViewModel, OpenTooltipPDF, CheckIfFieldUpdateIsAllowed, AddRepeatingSection, RemoveRepeatingSection);
            await sectionControl.InitialiseControl();
            sectionControl.FieldValueChanged += SectionControl_FieldValueChanged;
            sectionControl.HeaderTapped += SectionControl_HeaderTapped;
            sectionControl.HeaderLongPressed += SectionControl_HeaderLongPressed;

            await sectionControl.ExpandCollapsedSection();

            if (furtherSectionsAllowed)
            {
                sectionControl.EnableFurtherSections();
            }

            if (newSection.AllowedSectionInstancesCount > 1)
            {
                if (ViewModel.DataCollector.IsOneToMany == false || ViewModel.DataCollectorSubmission.IsOneToManySubmission == true)
                {
                    sectionControl.ShowRepeatingSectionIndicator();
                }
            }

            // The new control is placed directly after the source control, not after the last
            // instance. For example, a source at child index 4 puts the new one at 5 and moves
            // later children down by one.
            FormContent.Children.Insert(FormContent.Children.IndexOf(sourceSection) + 1, sectionControl);

            // Branching runs before the new control's collapse toggle and any copying of field
            // data, and without scrolling to revealed fields.
            await ApplyBranching(false, false);

            await sectionControl.ToggleCollapsingAddRepeatingSection();

            if (copyFieldData)
            {
                await sectionControl.PopulateFromClonedIfExists();
            }
        }
        else
        {
            // The limit alert uses the same one-to-many test as the repeating indicator. In the
            // excluded case the add fails silently.
            if (ViewModel.DataCollector.IsOneToMany == false || ViewModel.DataCollectorSubmission.IsOneToManySubmission == true)
            {
                await DisplayAlert(AppResources.Alert, AppResources.MaximumNumberOfRepeatingSectionsReached, AppResources.OK);
            }
        }

        if (!furtherSectionsAllowed)
        {
            FormContent.Children.OfType<DataCollectorSectionControl>().Where(c => c.SectionReferenceId == sourceSection.SectionReferenceId).ToList().ForEach(c => c.DisableFurtherSections());
        }
    }

    /// <summary>
    /// Two modes. By default it removes the given instance only. With removeAllAfterSelectedSection
    /// it removes every later instance of the same section and keeps the given one. Either way,
    /// branching re-runs afterwards without scrolling.
    /// </summary>
    public async Task RemoveRepeatingSection(DataCollectorSectionControl sectionToRemove, bool removeAllAfterSelectedSection = false)
    {
        LocalDiagnostics.LogEvent("RemoveRepeatingSection - " + sectionToRemove?.SectionReferenceId + " - instance: " + sectionToRemove?.Section?.InstanceID.ToString());
        DataCollectorSectionControl nextSelected = null;

        // Wipe out the sections completely if they have repeated, rather than wait for the change of value, so that we can't leave any stale data that no longer meets the masks etc.
        if (removeAllAfterSelectedSection == false)
        {
            // The last control with this section reference in form order. If it equals
            // sectionToRemove, the instance being removed is the final one.
            nextSelected = FormContent.Children.OfType<DataCollectorSectionControl>().LastOrDefault(s => s.SectionReferenceId == sectionToRemove.SectionReferenceId);

            var removeResult = await ViewModel.RemoveRepeatingSection(sectionToRemove.Section.InstanceID);
            var removedSection = removeResult.Item1;
            var furtherRepeatedSectionsAllowed = removeResult.Item2;

            if (removedSection)
            {
                if (nextSelected == sectionToRemove)
                {
                    // Clear any option selected that triggered the repeating section, so that we can select it again
                    if (!string.IsNullOrEmpty(sectionToRemove.Section.RepeatSectionWhenOptionSelected))
                    {
                        // The previous instance is found by reversing the matching controls and
                        // skipping one. With instances A, B and C, removing C yields B. The field
                        // cleared is the second space-separated token of
                        // RepeatSectionWhenOptionSelected: for "x y" it is "y".
                        await FormContent.Children.OfType<DataCollectorSectionControl>().Where(s => s.SectionReferenceId == sectionToRemove.SectionReferenceId).Reverse().Skip(1).FirstOrDefault().ClearField(sectionToRemove.Section.RepeatSectionWhenOptionSelected.Split(' ')[1]);
                    }
                }

                // The control is taken off the form only when the view model reports that it
                // removed the section.
                FormContent.Children.Remove(sectionToRemove);

                if (furtherRepeatedSectionsAllowed)
                {
                    FormContent.Children.OfType<DataCollectorSectionControl>().Where(c => c.SectionReferenceId == sectionToRemove.SectionReferenceId).ToList().ForEach(c => c.EnableFurtherSections());
                }
            }

            nextSelected = null;
        }
        else
        {
            var removeAllResult = false;

            // Walks the instances from last to first and stops on reaching sectionToRemove. With
            // A, B, C, D and B passed in, D and then C are removed and B stays. Reverse buffers
            // the filtered sequence, so removing children during the loop does not disturb the
            // enumeration.
            foreach (var nextToRemove in FormContent.Children.OfType<DataCollectorSectionControl>().Where(s => s.SectionReferenceId == sectionToRemove.SectionReferenceId).Reverse())
            {
                nextSelected = nextToRemove;

                if (nextSelected != sectionToRemove)
                {
                    var removeResult = await ViewModel.RemoveRepeatingSection(nextToRemove.Section.InstanceID);
                    var removedSection = removeResult.Item1;
                    var furtherRepeatedSectionsAllowed = removeResult.Item2;

                    // Keeps the further-allowed flag from the latest removal made, which is the
                    // instance nearest sectionToRemove.
                    removeAllResult = furtherRepeatedSectionsAllowed;

                    if (removedSection)
                    {
                        FormContent.Children.Remove(nextSelected);
                    }
                }
                else
                {
                    break;
                }
            }

            nextSelected = null;

            // We removed all of the repeated sections so allow more to be added the same
            if (removeAllResult)
            {
                FormContent.Children.OfType<DataCollectorSectionControl>().Where(c => c.SectionReferenceId == sectionToRemove.SectionReferenceId).ToList().ForEach(c => c.EnableFurtherSections());
            }
        }

        await ApplyBranching(false, false);
    }

    /// <summary>
    /// Any field change re-evaluates branching with the defaults: not page load, and scroll to
    /// newly shown fields.
    /// </summary>
    private async void SectionControl_FieldValueChanged(object sender, FieldValueChangedEventArgs args)
    {
        await ApplyBranching();
    }

    /// <summary>
    /// Only date calculation fields in sections that are not orphaned one-to-many sections count.
    /// The first interval runs to the next whole minute: at 12:00:45 it is 15 seconds, and at
    /// second 0 it is a full 60.
    /// </summary>
    private void StartUpdatingDateCalculationFields()
    {
        if (ViewModel.Sections?.Where(s => s.IsOrphanedOneToManySection == false).SelectMany(s => s.Fields).ToList().OfType<DateCalculationField>().Any() == true)
        {
            _timer1 = Dispatcher.CreateTimer();
            _timer1.Interval = TimeSpan.FromSeconds(60 - DateTime.UtcNow.Second);
            _timer1.Tick += _timer1_Tick;
            _timer1.Start();
        }
    }

    /// <summary>
    /// The one-shot timer stops after its first tick, and the repeating one-minute timer takes over
    /// from that aligned moment.
    /// </summary>
    private void _timer1_Tick(object sender, EventArgs e)
    {
        _timer1.Stop();

        PopulateDateCalculationFields();

        _timer2 = Dispatcher.CreateTimer();
        _timer2.Interval = TimeSpan.FromMinutes(1);
        _timer2.Tick += _timer2_Tick;
        _timer2.Start();
    }

    private void _timer2_Tick(object sender, EventArgs e)
    {
        PopulateDateCalculationFields();
    }

    /// <summary>
    /// Skipped once the page is closed. The refresh is posted to the main thread because it updates
    /// field values bound to the UI.
    /// </summary>
    private void PopulateDateCalculationFields()
    {
        if (IsPageOpen)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ViewModel.PopulateDateCalculationFields(false, true);
            });
        }
    }

    /// <summary>
    /// Applies branching until nothing more changes. Each pass hides and then shows sections and
    /// fields from the current evaluation, and re-evaluates if any state changed, because hiding or
    /// revealing can change which rules match. The loop starts with hasHiddenElements true, so one
    /// pass always runs. Afterwards every section refreshes its calculated fields and header style,
    /// and it may scroll to the first newly shown element.
    /// </summary>
    private async Task ApplyBranching(bool isOnPageLoad = false, bool scrollToInput = true)
    {
        try
        {
            var elementsNewlyShown = new List<(string, string)>();
            var evaluationResult = ViewModel.EvaluateBranching(_isDoNotPublishSelected);
            var hasHiddenElements = true;
            var hasRevealedElements = false;

            while (hasHiddenElements || hasRevealedElements)
            {
                hasHiddenElements = false;
                hasRevealedElements = false;

                foreach (var toHide in evaluationResult.SectionsToHide)
                {
                    // All instances of the section are hidden concurrently. Each returns true if
                    // its visibility actually changed.
                    var sectionsToHide = FormContent.Children.OfType<DataCollectorSectionControl>().Where(c => c.SectionReferenceId == toHide).ToList();

                    var results = await Task.WhenAll(sectionsToHide.Select(async c => await c.HideSectionForBranchingRule()).ToList());

                    hasHiddenElements = results.Any(result => result) || hasHiddenElements;

                    if (sectionsToHide.Count > 1)
                    {
                        var all = sectionsToHide.All(s => s.Section.IsHiddenByBranching);

                        if (all)
                        {
                            // When every instance of a repeated section is hidden, each one goes
                            // through RemoveRepeatingSection. Each such call runs its own nested
                            // branching pass. The list is a snapshot, so indices stay valid while
                            // controls leave FormContent.
                            for (int i = 0; i < sectionsToHide.Count(); i++)
                            {
                                await RemoveRepeatingSection(sectionsToHide[i]);
                            }
                        }
                    }
                }

                foreach (var toHide in evaluationResult.FieldsToHide)
                {
                    // Instance IDs where this field is shown by a repeated-section rule are
                    // excluded from the hide, so a per-instance show wins over a general hide.
                    var repeatedSectionInstancesToSkip = evaluationResult.RepeatedFieldsToShow.Where(rfs => rfs.Item1 == toHide).Select(rfs => rfs.Item2);

                    var results = await Task.WhenAll(FormContent.Children.OfType<DataCollectorSectionControl>().Select(async c => await c.HideFieldForBranchingRule(toHide, repeatedSectionInstancesToSkip, isOnPageLoad)).ToList());

                    hasHiddenElements = results.Any(b => b) || hasHiddenElements;
                }

                foreach (var toShow in evaluationResult.SectionsToShow)
                {
                    // ToList runs ShowSectionForBranchingRule on every matching control before
                    // Any, so all instances are shown and Any does not stop at the first true.
                    var any = FormContent.Children.OfType<DataCollectorSectionControl>().Where(c => c.SectionReferenceId == toShow).Select(c => c.ShowSectionForBranchingRule()).ToList().Any(b => b);

                    if (any)
                    {
                        elementsNewlyShown.Add((toShow, ""));
                        hasRevealedElements = true;
                    }
                }

                foreach (var toShow in evaluationResult.FieldsToShow)
                {
                    var results = await Task.WhenAll(FormContent.Children.OfType<DataCollectorSectionControl>().Select(async c => await c.ShowFieldForBranchingRule(toShow)).ToList());

                    var any = results.Any(b => b);

                    if (any)
                    {
                        elementsNewlyShown.Add((toShow, ""));
                        hasRevealedElements = true;
                    }
                }

                foreach (var toShow in evaluationResult.RepeatedFieldsToShow)
                {
                    // Only the control whose InstanceID string equals the second tuple item is
                    // affected, and that instance ID is recorded for scrolling.
                    var results = await Task.WhenAll(FormContent.Children.OfType<DataCollectorSectionControl>().Where(c => c.Section.InstanceID.ToString() == toShow.Item2).Select(async c => await c.ShowFieldForBranchingRule(toShow.Item1)).ToList());

                    var any = results.Any(b => b);

                    if (any)
                    {
                        elementsNewlyShown.Add((toShow.Item1, toShow.Item2));
                        hasRevealedElements = true;
                    }
                }

                // Re-evaluated only after a change, so the pass that changes nothing ends the
                // loop.
                if (hasHiddenElements || hasRevealedElements)
                {
                    evaluationResult = ViewModel.EvaluateBranching(_isDoNotPublishSelected);
                }
            }

            foreach (var sectionControl in FormContent.Children.OfType<DataCollectorSectionControl>())
            {
                if (isOnPageLoad)
                {
                    // On page load, we don't need to highlight required fields that are hidden in red
                    sectionControl.ClearIsDirtyOfFields();
                }

                // Runs on every section after the loop, whether or not anything changed.
                sectionControl.SetCalculatedFieldsVisibility();
                sectionControl.SetHeaderStyles();
            }

            if (scrollToInput && elementsNewlyShown.Count != 0)
            {
                foreach (var sectionControl in FormContent.Children.OfType<DataCollectorSectionControl>())
                {
                    // Groups as (section newly shown and ScrollToFirstField succeeds) or
                    // ScrollToFirstIncludedField succeeds, so a section can also match through a
                    // newly shown field. The loop stops at the first control that scrolls.
                    if (elementsNewlyShown.Any(e => e.Item1 == sectionControl.SectionReferenceId) && sectionControl.ScrollToFirstField() || sectionControl.ScrollToFirstIncludedField(elementsNewlyShown))
                    {
                        break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    /// <summary>
    /// Resets the new-record flags and scrolls to the first section with an empty mandatory field.
    /// A mandatory file-from-site choice that is still empty counts as found first, so no section
    /// scrolls. ResetIsNewFlag still runs on every control.
    /// </summary>
    private void SetScrollTofirstEmptyMandatoryField()
    {
        try
        {
            ViewModel.IsNewRecord = false;

            var updatedSection = false;

            if (ViewModel.IsFileFromSiteEnabled && ViewModel.IsFileFromSiteMandatory) // This isn't bound to a section, handle it separately
            {
                // That row sits at the top of FormContent, so it comes before every section in
                // form order.
                updatedSection = ViewModel.SelectedFileFromSiteAppID == null;
            }

            foreach (var child in FormContent.Children.OfType<DataCollectorSectionControl>())
            {
                child.ResetIsNewFlag();

                if (updatedSection == false)
                {
                    if (child.ScrollToFirstEmptyMandatory())
                    {
                        updatedSection = true;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    /// <summary>
    /// Asks every section to unfocus its controls. The non-short-circuit &amp; still awaits each
    /// section after a false result, so every section is visited, and the result is true only if
    /// all return true.
    /// </summary>
    public async Task<bool> UnfocusAllEntryControls(BaseFieldControl source)
    {
        var result = true;

        foreach (var sectionControl in FormContent.Children.OfType<DataCollectorSectionControl>())
        {
            var intermediate = result;

            result = intermediate & await sectionControl.UnfocusAllControls(source);
        }

        return result;
    }

    /// <summary>
    /// True as soon as any section reports a running timer. The submit and send-to paths refuse to
    /// continue in that case.
    /// </summary>
    public bool HasRunningTimer()
    {
        foreach (var sectionControl in FormContent.Children.OfType<DataCollectorSectionControl>())
        {
            if (sectionControl.HasRunningTimer())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs branching first so the save sees current visibility. A selected user ID of 0 saves as a
    /// submission and passes 0 as the forward target. Any other ID saves without submitting and
    /// forwards to that user. A null ID saves nothing.
    /// </summary>
    private async Task SendToConfirmButtonPressed(object sender, EventArgs e)
    {
        await ApplyBranching(false, false);

        if (ViewModel.AllowFurtherUpdate == true)
        {
            if (HasRunningTimer() == false)
            {
                NumberValidationBehavior.PerformValidation = false;
                TextValidationBehavior.PerformValidation = false;

                var selectedId = ((SendToControl)sender).SelectedUserId;

                if (selectedId != null)
                {
                    await DoSave(selectedId == 0, selectedId);
                }
            }
            else
            {
                await DisplayAlert(AppResources.Alert, AppResources.CannotSubmitWithRunningTimer, AppResources.OK);
            }
        }
    }

    private void DisableAllTimers()
    {
        foreach (var sectionControl in FormContent.Children.OfType<DataCollectorSectionControl>())
        {
            sectionControl.DisableAllTimers();
        }
    }

    /// <summary>
    /// Returns a task completed later by DoSave with the saved result, or with null by the exit
    /// paths. A second call replaces the source, so only the most recently returned task is
    /// completed.
    /// </summary>
    public Task<DataCollectorSubmissionWithFields> GetFieldValue()
    {
        _taskCompletionSource = new TaskCompletionSource<DataCollectorSubmissionWithFields>();
        return _taskCompletionSource.Task;
    }

    /// <summary>
    /// Returning true tells the platform that the back press was handled by the page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        return DoBackAction();
    }

    private void BackButtonToolbar_Clicked(object sender, EventArgs e)
    {
        DoBackAction(true);
    }

    /// <summary>
    /// Validation behaviors are switched off first so leaving does not show validation errors. With
    /// unsaved submission or version changes, an action sheet is posted to the main thread and the
    /// method returns true at once, before the user has chosen. Choices are compared in upper case.
    /// Cancel turns validation back on, and an empty choice does nothing.
    /// </summary>
    private bool DoBackAction(bool isFromToolbar = false)
    {
        NumberValidationBehavior.PerformValidation = false;
        TextValidationBehavior.PerformValidation = false;

        if (ViewModel.HasSubmissionChanged || ViewModel.HasVersionChanged)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                string choice = await DependencyService.Get<IActionSheet>().UseActionSheet(this, AppResources.UnsavedChanges, AppResources.LeaveWithoutSavingWarning, null, AppResources.SaveAndExit, AppResources.ExitOnly, AppResources.Cancel);

                if (!string.IsNullOrEmpty(choice))
                {
                    if (choice.ToUpper() == AppResources.SaveAndExit.ToUpper())
                    {
                        await SaveAndExit();
                    }
                    else if (choice.ToUpper() == AppResources.ExitOnly.ToUpper())
                    {
                        var confirmed = await DisplayAlert(AppResources.Alert, AppResources.ConfirmExitOnly, AppResources.Yes, AppResources.No);

                        if (confirmed)
                        {
                            await ExitOnly(isFromToolbar);
                        }
                    }
                    else
                    {
                        // Cancel selected
                        NumberValidationBehavior.PerformValidation = true;
                        TextValidationBehavior.PerformValidation = true;
                    }
                }
            });
        }
        else
        {
            LocalDiagnostics.LogEvent("Closing Form page - No changes");

            DisableAllTimers();

            DependencyService.Get<IGeoLocationService>().StopGeoLocationListening();

            // The toolbar back on a modal page pops the modal without awaiting it, then falls
            // through to complete the task with null and return true.
            if (isFromToolbar && Navigation.ModalStack.Count > 0)
            {
                Navigation.PopModalAsync();
            }
            else
            {
                // The system back path lets the base handler run, completes the task with null,
                // and returns false so the platform carries out its own back navigation.
                base.OnBackButtonPressed();

                IsPageOpen = false;

                if (_taskCompletionSource != null)
                {
                    _taskCompletionSource.SetResult(null);
                    _taskCompletionSource = null;
                }

                return false;
            }

            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(null);
                _taskCompletionSource = null;
            }
        }

        // Reached on the toolbar path and on the unsaved-changes path. The latter marks the page
        // closed before the posted action sheet has an answer.
        IsPageOpen = false;

        return true;
    }

    /// <summary>
    /// Leaves without saving and deletes the draft. IsSubmissionSaved is set so the submission
    /// counts as saved. The base back handler runs only for the hardware back, and any modal on top
    /// is popped.
    /// </summary>
    private async Task ExitOnly(bool isFromToolbar)
    {
        DisableAllTimers();

        DependencyService.Get<IGeoLocationService>().StopGeoLocationListening();

        await ViewModel.DeleteDraftSubmission(ViewModel.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID);

        ViewModel.IsSubmissionSaved = true;

        if (!isFromToolbar)
        {
            base.OnBackButtonPressed();
        }

        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync();
        }

        LocalDiagnostics.LogEvent("Closing Form page - Exit only");

        if (_taskCompletionSource != null)
        {
            _taskCompletionSource.SetResult(null);
            _taskCompletionSource = null;
        }
    }

    /// <summary>
    /// Picks the save mode for Save and Exit. A linked child assigned to a user is saved and
    /// forwarded back to that user with IsParentAppSubmitted cleared. A synced child is submitted.
    /// A complete child whose collector has no mobile forwarding is submitted. Any other child is
    /// saved without submitting. A submission that is not a linked child is marked not forwarded
    /// and saved without submitting.
    /// </summary>
    private async Task SaveAndExit()
    {
        if (ViewModel.DataCollectorSubmission.IsLinkedAppChild)
        {
            if (ViewModel.DataCollectorSubmission.AssignedTo > 0)
            {
                ViewModel.DataCollectorSubmission.IsParentAppSubmitted = false;
                await DoSave(false, ViewModel.DataCollectorSubmission.AssignedTo);
            }
            else if (ViewModel.GetSyncStatus(ViewModel.DataCollectorSubmission) == SynchronisationStatus.Synced)
            {
                await DoSave(true);
                return;
            }
            else if (ViewModel.DataCollector.AllowMobileForwarding == false && await ViewModel.IsSubmissionComplete())
            {
                await DoSave(true);
            }
            else
            {
                await DoSave(false);
            }
        }
        else
        {
            ViewModel.IsNotForward = true;

            await DoSave(false);
        }
    }

    /// <summary>
    /// Branching runs first so completeness checks see current visibility. The choice defaults to
    /// Submit and only becomes an action sheet when forwarding is allowed and the submission is not
    /// one-to-many. A dismissed sheet returns null, which matches neither branch through the ?.
    /// comparison.
    /// </summary>
    private async void SubmitButtonToolbar_Clicked(object sender, EventArgs e)
    {
        await ApplyBranching(false, false);

        if (ViewModel.AllowFurtherUpdate == true)
        {
            if (HasRunningTimer() == false)
            {
                NumberValidationBehavior.PerformValidation = false;
                TextValidationBehavior.PerformValidation = false;

                string choice = AppResources.Submit;

                if (ViewModel.DataCollector.AllowMobileForwarding && ViewModel.DataCollectorSubmission.IsOneToManySubmission == false)
                {
                    choice = await DependencyService.Get<IActionSheet>().UseActionSheet(this, AppResources.Options, AppResources.SelectAnOption, null, AppResources.Forward, AppResources.Submit, AppResources.Cancel);
                }

                if (choice?.ToUpper() == AppResources.Submit.ToUpper())
                {
                    if (!ValidatePhotoFields())
                    {
                        return;
                    }

                    // A complete form is submitted after a warning about unsynced video. An
                    // incomplete one offers a partial save marked not forwarded, or on Dismiss
                    // scrolls to the first empty mandatory field and turns validation back on.
                    var submissionComplete = await ViewModel.IsSubmissionComplete();
                    if (submissionComplete == true)
                    {
                        if (await ViewModel.DoesSubmissionContainUnSyncedVideo())
                        {
                            await DisplayAlert(AppResources.Alert, AppResources.SubmissionContainsVideo, AppResources.OK);
                        }

                        await DoSave(true);
                    }
                    else
                    {
                        var confirmed = await DisplayAlert(AppResources.PartialSubmission, AppResources.PartialSubmission_WarningText, AppResources.Save, AppResources.Dismiss);

                        if (confirmed)
                        {
                            ViewModel.IsNotForward = true;

                            await DoSave(false);
                        }
                        else
                        {
                            SetScrollTofirstEmptyMandatoryField();

                            NumberValidationBehavior.PerformValidation = true;
                            TextValidationBehavior.PerformValidation = true;
                        }
                    }
                }
                else if (choice?.ToUpper() == AppResources.Forward.ToUpper())
                {
                    if (!ValidatePhotoFields())
                    {
                        return;
                    }

                    // When the collector requires mandatory fields before forwarding and some are
                    // missing, only a partial save is offered. Otherwise the forward page is
                    // pushed and its chosen user ID awaited. A null ID ends without saving.
                    if (ViewModel.DataCollector.ForwardRecordOnceMandatoryCompleted && await ViewModel.IsSubmissionComplete() == false)
                    {
                        var confirmed = await DisplayAlert(AppResources.PartialSubmission, AppResources.PartialSubmission_WarningText, AppResources.Save, AppResources.Dismiss);

                        if (confirmed)
                        {
                            await DoSave(false);
                        }
                        else
                        {
                            SetScrollTofirstEmptyMandatoryField();

                            NumberValidationBehavior.PerformValidation = true;
                            TextValidationBehavior.PerformValidation = true;
                        }
                    }
                    else
                    {
                        var dataCollectorSubmissionForwardViewModel = new DataCollectorSubmissionForwardViewModel(ViewModel.DataCollectorReference);
                        var page = DataCollectorSubmissionForwardPage.CreatePage(ViewModel.Title, dataCollectorSubmissionForwardViewModel);
                        await Navigation.PushModalAsync(page);

                        var result = await page.GetForwardedToUserId();

                        if (result != null)
                        {
                            await DoSave(false, result);
                        }
                    }
                }
            }
            else
            {
                await DisplayAlert(AppResources.Alert, AppResources.CannotSubmitWithRunningTimer, AppResources.OK);
            }
        }
    }

    /// <summary>
    /// Returns false when any photo field has fewer photos than its minimum. One alert is raised
    /// per such field, with the field name in the first format slot and the minimum count in the
    /// second.
    /// </summary>
    private bool ValidatePhotoFields()
    {
        var success = true;

        // mandatory photos
        var missingMinimumPhotoFields = ViewModel.ValidateMinPhotos();

        if (missingMinimumPhotoFields.Count > 0)
        {
            foreach (var missingField in missingMinimumPhotoFields)
            {
                var fieldName = missingField.Item1;
                var minCapture = missingField.Item2;
                var message = String.Format(AppResources.MinPhotosError, fieldName, minCapture);
                DisplayAlert(AppResources.Alert, message, AppResources.OK);
                success = false;
            }
        }

        return success;
    }

    /// <summary>
    /// Does nothing while the view model is busy. It fills date calculation fields for submission
    /// over all dates, stops timers and location listening, persists, and deletes the draft. Then
    /// it forwards when needed, completes the waiting task with the persisted result and pops the
    /// modal.
    /// </summary>
    private async Task DoSave(bool isSubmission, int? forwardToUserId = null)
    {
        if (ViewModel.IsBusy == false)
        {
            ViewModel.PopulateDateCalculationFields(isSubmit: true, todayOnly: false);

            DisableAllTimers();

            DependencyService.Get<IGeoLocationService>().StopGeoLocationListening();

            var success = await ViewModel.PersistSaveCommand(isSubmission, forwardToUserId);

            await ViewModel.DeleteDraftSubmission(ViewModel.DataCollectorSubmission.DataCollectorSubmissionLocalReferenceID);

            // Forwarding needs both a non-null save result and a target. An incomplete linked
            // child only has its assignee updated. Otherwise Status is set to 1 and a full forward
            // is done.
            if (success != null && forwardToUserId != null)
            {
                if (!await ViewModel.IsSubmissionComplete() && ViewModel.DataCollectorSubmission.IsLinkedAppChild)
                {
                    await ViewModel.Forward(forwardToUserId.Value, updateAssignedToOnly: true);
                }
                else
                {
                    ViewModel.DataCollectorSubmission.Status = 1;

                    await ViewModel.Forward(forwardToUserId.Value, updateAssignedToOnly: false);
                }
            }

            // Receives the same value PersistSaveCommand returned, including null.
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(success);
                _taskCompletionSource = null;
            }

            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }

            if (isSubmission)
            {
                if (success != null && ViewModel.OriginatesFromDocumentDistributor)
                {
                    await ToastService.ShowLongToastAsync(AppResources.SubmissionWillAppearInFolder);
                }

                LocalDiagnostics.LogEvent("Closing Form page - Submit");
            }
            else
            {
                LocalDiagnostics.LogEvent("Closing Form page - Save");
            }
        }
    }

    /// <summary>
    /// Builds a label of "name:" with an extra red " *" span for mandatory fields. For example,
    /// "Site" marked mandatory renders as "Site: *".
    /// </summary>
    private Label CreateFieldLabel(string fieldName, bool isMandatory)
    {
        FormattedString formattedString = new FormattedString();
        formattedString.Spans.Add(new Span
        {
            Text = fieldName + ":",
            Style = Microsoft.Maui.Controls.Application.Current.Resources["FormFieldRowLabel"] as Style
        });

        if (isMandatory)
        {
            formattedString.Spans.Add(new Span
            {
                Text = " *",
                Style = Microsoft.Maui.Controls.Application.Current.Resources["FormFieldRowLabelRed"] as Style
            });
        }

        return new Label
        {
            FormattedText = formattedString,
            LineBreakMode = Microsoft.Maui.LineBreakMode.WordWrap
        };
    }

    /// <summary>
    /// Adds the "publish record in" row. BuildForm calls this before any parent header or section
    /// is added, so the row is first in FormContent. Its value label is bound to
    /// SelectedFileFromSiteAppName, and the row is tappable only when further updates are allowed.
    /// </summary>
    private void AppendFileFromSiteSection()
    {
        var valueLabel = new Label
        {
            LineBreakMode = Microsoft.Maui.LineBreakMode.TailTruncation,
            Style = Microsoft.Maui.Controls.Application.Current.Resources["ListItemTextStyleFileFromSite"] as Style,
            BindingContext = ViewModel
        };

        valueLabel.SetBinding(Label.TextProperty, nameof(ViewModel.SelectedFileFromSiteAppName));

        var tapGesture = !ViewModel.AllowFurtherUpdate ? null : new TapGestureRecognizer
        {
            Command = new Command(async () =>
            {
                if (!_isBusy)
                {
                    _isBusy = true;

                    // Opens the picker for the current app, waits for the selection, and pops the
                    // picker if it is still on the modal stack. The choice is then persisted to
                    // the draft and branching re-runs, because the do-not-publish flag feeds every
                    // evaluation.
                    var selectOptionViewModel = await SelectOptionViewModel.SelectOptionViewModelForFileToSite(ViewModel.SelectedFileFromSiteAppID, ViewModel.SelectedFileFromSiteAppName);
                    var selectPage = new SelectOptionPage(selectOptionViewModel) { Title = AppResources.SelectDocumentApp };
                    await Navigation.PushModalAsync(selectPage);

                    var result = await selectPage.GetFieldValue();

                    // FirstOrDefault yields null when nothing was picked. The flag then becomes
                    // false and null is persisted.
                    var selectedApp = result.FirstOrDefault();

                    _isDoNotPublishSelected = selectedApp?.Title == AppResources.DoNotPublish;

                    if (Navigation.ModalStack.Count > 0)
                    {
                        await Navigation.PopModalAsync();
                    }

                    await ViewModel.PersistDraftSubmissionFileToSite(selectedApp);

                    await ApplyBranching(false, false);

                    _isBusy = false;
                }
            })
        };

        var layout = new StackLayout
        {
            BindingContext = ViewModel,
            Children =
        {
            CreateFieldLabel(AppResources.PublishRecordIn, ViewModel.IsFileFromSiteMandatory),
            valueLabel
        },
        };

        if (tapGesture != null)
        {
            layout.GestureRecognizers.Add(tapGesture);
        }

        // The row's style is bound to the view model's Instance property through the converter.
        var converter = new StackLayoutStyleConvertor();
        var binding = new Binding("Instance", converter: converter);
        layout.SetBinding(VisualElement.StyleProperty, binding);

        // The outer horizontal row pairs the field layout with a zero-width BoxView whose 60-unit
        // height sets the row's minimum height.
        FormContent.Children.Add(new StackLayout()
        {
            Spacing = -6,
            Padding = 0,
            Margin = 0.5,
            Orientation = StackOrientation.Horizontal,
            VerticalOptions = LayoutOptions.Start,
            Children =
        {
            layout,
            new BoxView()
            {
                HeightRequest = 60,
                WidthRequest = 0
            }
        },
        });
    }

    /// <summary>
    /// Auto-advance after a field is completed. It finds the section control by section ID and
    /// repeating index, finds the field in it by reference ID, then searches the fields after it
    /// and, if needed, the following sections for the first control CanAdvanceToControl accepts.
    /// That control is focused and scrolled into view. With sections S0 to S2 and the field at
    /// index 2 of S1, it checks the rest of S1, then S2 from its first field.
    /// </summary>
    public async Task MoveToNextControl(string id, Guid sectionId, int repeatingSectionIndex)
    {
        if (ViewModel.DataCollector.AutoAdvanceEnabled)
        {
            var controlIndex = -1;

            // Get the sections in the form in the order they appear

            var sectionControls = FormContent.Children.OfType<DataCollectorSectionControl>().ToList();

            var sectionsFoundIndex = sectionControls.FindIndex(f => f.Section.ID == sectionId && f.Section.RepeatingSectionIndex == repeatingSectionIndex);

            // FindIndex returns -1 when nothing matches, and controlIndex holds that -1.
            if (sectionsFoundIndex != controlIndex)
            {
                // Loop through the rest of the form from the section containing the field we are moving away from
                // We want an initial index of the section we are on to ensure that we will only jump onto the next one if moving forward (but we don't want an indexOutOfBounds exception)

                for (int i = sectionsFoundIndex; i < sectionControls.Count; i++)
                {
                    var fieldControls = sectionControls[i].FieldControls.Children.OfType<BaseFieldControl>().ToList();

                    // Matching also requires the same repeating index, so a field with the same
                    // reference ID in another instance is not taken as the starting point.
                    var fieldsFoundIndex = fieldControls.FindIndex(f => f.Field.DataCollectorField.DataCollectorFieldReferenceID == id && f.ParentSectionControl.Section.RepeatingSectionIndex == repeatingSectionIndex);

                    if (fieldsFoundIndex != controlIndex)
                    {
                        // We found the field we were looking for so check the rest of the fields until we find one we can jump to
                        for (int j = fieldsFoundIndex + 1; j < fieldControls.Count; j++)
                        {
                            var control = fieldControls[j];

                            if (CanAdvanceToControl(control))
                            {
                                await FocusControl(control);

                                control.ScrollToControl();

                                return;
                            }
                            // If the field is visible and can't be skipped to and doesn't have a value already, we don't want to skip past it
                            else if (control.IsVisible && control.Field.HasValue == false)
                            {
                                // A visible empty field that cannot be advanced to ends the scan
                                // of this section. The outer loop then goes on to the next
                                // section.
                                break;
                            }
                        }
                    }
                    // We are starting from the next section from the first field in it
                    else if (i != sectionsFoundIndex)
                    {
                        // we didn't find the field in this instance section, so we need to check the rest of the form fields
                        // Any sections that are "Repeating Collapsed" need to stop the loop and go to the next where the fields arent collapsed
                        for (int k = 0; k < fieldControls.Count; k++)
                        {
                            var control = fieldControls[k];

                            if (CanAdvanceToControl(control))
                            {
                                // An advanceable field inside a collapsed section is not focused.
                                // The scan of that section ends and the next section is tried.
                                if (control.ParentSectionControl.Section.IsCollapsed == false)
                                {
                                    await FocusControl(control);

                                    control.ScrollToControl();

                                    return;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            // If the field is visible and can't be skipped to and doesn't have a value already, we don't want to skip past it
                            else if (control.IsVisible && control.Field.HasValue == false)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Accepts only controls whose exact runtime type name is in the list, that are visible and
    /// empty, and whose parent section is not hidden by branching. A subclass with a different type
    /// name does not match.
    /// </summary>
    private bool CanAdvanceToControl(Microsoft.Maui.Controls.View control)
    {
        var fieldTypes = new List<string>()
    {
        "TextFieldControl",
        "NumberFieldControl",
        "CurrencyFieldControl",
        "SelectFieldControl",
        "MultiSelectFieldControl",
        "GlobalDataFieldFieldControl",
        "CascadingGlobalDataFieldFieldControl",
        "DateFieldControl",
        "LocationFieldControl",
        "SketchFieldControl",
        "TimeFieldControl",
        "PhotoFieldControl",
        "NoteFieldControl",
        "DateTimeFieldControl",
        "VideoFieldControl"
    };

        var currentName = control.GetType().Name;

        var checkControl = control as BaseFieldControl;

        if (control.IsVisible && fieldTypes.Contains(currentName) && checkControl.Field.HasValue == false && checkControl.ParentSectionControl.IsHiddenByBranching == false)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Entry-based controls receive keyboard focus. The other types run their own tap handler, as
    /// if the user had tapped them. Date, time and date-time controls are matched by interface, in
    /// the order listed here.
    /// </summary>
    private static async Task FocusControl(Microsoft.Maui.Controls.View control)
    {
        if (control is TextFieldControl)
        {
            ((TextFieldControl)control).FocusControl();
        }
        else if (control is NumberFieldControl)
        {
            ((NumberFieldControl)control).TextEntry.Focus();
        }
        else if (control is CurrencyFieldControl)
        {
            ((CurrencyFieldControl)control).TextEntry.Focus();
        }
        else if (control is SelectFieldControl)
        {
            await ((SelectFieldControl)control).OnTapped();
        }
        else if (control is MultiSelectFieldControl)
        {
            await ((MultiSelectFieldControl)control).OnTapped();
        }
        else if (control is GlobalDataFieldFieldControl)
        {
            await ((GlobalDataFieldFieldControl)control).OnTapped();
        }
        else if (control is CascadingGlobalDataFieldFieldControl)
        {
            await ((CascadingGlobalDataFieldFieldControl)control).HandleTap();
        }
        else if (control is IDateFieldControl)
        {
            await ((IDateFieldControl)control).OnTapped();
        }
        else if (control is LocationFieldControl)
        {
            await ((LocationFieldControl)control).OnTapped();
        }
        else if (control is SketchFieldControl)
        {
            await ((SketchFieldControl)control).OnTapped();
        }
        else if (control is ITimeFieldControl)
        {
            await ((ITimeFieldControl)control).OnTapped();
        }
        else if (control is PhotoFieldControl)
        {
            await ((PhotoFieldControl)control).OnTapped();
        }
        else if (control is NoteFieldControl)
        {
            await ((NoteFieldControl)control).OnTapped();
        }
        else if (control is IDateTimeFieldControl)
        {
            await ((IDateTimeFieldControl)control).OnTapped();
        }
        else if (control is VideoFieldControl)
        {
            await ((VideoFieldControl)control).OnTapped();
        }
    }

    #region Dispose

    /// <summary>
    /// Calls Dispose(true), suppresses finalization and then forces a garbage collection.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
        GC.Collect();
    }

    private bool _disposed = false;

    /// <summary>
    /// A repeated call returns at once through the flag. Unhooking the three section events and the
    /// confirm event drops the child controls' references to this page before each child is
    /// disposed. Children are cleared afterwards, and timer handlers are removed, with _timer2 also
    /// stopped.
    /// </summary>
    public void Dispose(bool disposing)
    {
        if (_disposed)
            return;

        if (disposing)
        {
            foreach (var child in FormContent.Children)
            {
                if (child is DataCollectorSectionControl)
                {
                    ((DataCollectorSectionControl)child).FieldValueChanged -= SectionControl_FieldValueChanged;
                    ((DataCollectorSectionControl)child).HeaderTapped -= SectionControl_HeaderTapped;
                    ((DataCollectorSectionControl)child).HeaderLongPressed -= SectionControl_HeaderLongPressed;
                    ((DataCollectorSectionControl)child).Dispose();
                }
                else if (child is SendToControl)
                {                    
                    ((SendToControl)child).ConfirmPressed -= SendToConfirmButtonPressed;
                    ((SendToControl)child).Dispose();
                }
            }
            FormContent.Children.Clear();
            if (_timer1 != null)
            {
                _timer1.Tick -= _timer1_Tick;
            }

            if (_timer2 != null)
            {
                _timer2.Stop();
                _timer2.Tick -= _timer2_Tick;
            }
            // Dispose managed resources.
            mainScrollView.Content = null;
            // The page content and the activity indicator's content are cleared along with the
            // scroll view's content.
            Content = null;
            actIndBackground.Content = null;
        }

        _disposed = true;
    }
    #endregion
}
