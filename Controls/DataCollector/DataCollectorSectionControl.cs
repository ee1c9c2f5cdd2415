/*
 * Renders one form section: a header row, optional tooltip text, a summary line shown only while
 * collapsed, and FieldControls, which holds one BaseFieldControl per field once InitialiseControl
 * has run. Field value changes are re-raised with this section's reference ID and can add a
 * repeating instance through the addRepeatingSection callback. The Add more and Remove labels also
 * go through the owner's callbacks. Branching works at two levels. Hiding the whole section
 * records the fields it hid in _fieldsHiddenWithSection, so showing it again restores exactly
 * those, while per-field rules act only on the matching controls. Collapse state, summary and
 * title style are kept in step with Section and the field values.
 */
using MitaNex.Mobile.Effects;
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Page = Microsoft.Maui.Controls.Page;

namespace MitaNex.Mobile.Controls.DataCollector;

public class DataCollectorSectionControl : StackLayout
{
    #region Fields

    private readonly DataCollectorSubmissionViewModel _viewModel;
    private readonly Action<string, string> _openToolTipPDFAction;
    /// <summary>
    /// Handed to every field control as CheckIfFieldUpdateIsAllowedFunction.
    /// </summary>
    private readonly Func<Field, object, Task<bool>> _checkIfFieldUpdateIsAllowed;
    private readonly Func<DataCollectorSectionControl, bool, Task> _addRepeatingSection;
    private readonly Func<DataCollectorSectionControl, bool, Task> _removeRepeatingSection;
    /// <summary>
    /// Controls made invisible only because the whole section was hidden by branching.
    /// ShowSectionForBranchingRule restores these and nothing else.
    /// </summary>
    private readonly List<BaseFieldControl> _fieldsHiddenWithSection = new List<BaseFieldControl>();
    private readonly Grid _header;
    private readonly Label _titleLabel;
    private readonly Label _collapseLabel;
    private readonly Label _addLabel;
    private readonly Label _removeLabel;
    private readonly Label _summaryLabel;
    /// <summary>
    /// Set by ShowRepeatingSectionIndicator. Numbering and the Remove label only appear when it is
    /// true.
    /// </summary>
    private bool _isRepeating;
    /// <summary>
    /// Shared by the Add more and Remove labels, so neither action can start while the other is
    /// running.
    /// </summary>
    private bool _isBusy;

    #endregion

    #region Events

    /// <summary>
    /// Re-raised from each field control with SectionReferenceId filled in.
    /// </summary>
    public event BaseFieldControl.FieldValueChangedEventHandler FieldValueChanged;

    public event EventHandler HeaderTapped;

    public event EventHandler HeaderLongPressed;

    #endregion

    #region Construction

    public DataCollectorSectionControl(Section section,
        DataCollectorSubmissionViewModel viewModel,
        Action<string, string> openToolTipPDFAction,
        Func<Field, object, Task<bool>> checkIfFieldUpdateIsAllowed,
        Func<DataCollectorSectionControl, bool, Task> addRepeatingSection,
        Func<DataCollectorSectionControl, bool, Task> removeRepeatingSection)
    {
        Section = section;
        _viewModel = viewModel;
        _openToolTipPDFAction = openToolTipPDFAction;
        _checkIfFieldUpdateIsAllowed = checkIfFieldUpdateIsAllowed;
        _addRepeatingSection = addRepeatingSection;
        _removeRepeatingSection = removeRepeatingSection;

        Spacing = 0;
        Padding = 0;
        Margin = 0;
        AutomationId = section.Title;

        _titleLabel = new Label
        {
            Text = section.Title,
            Style = Application.Current.Resources["FormSectionHeaderText"] as Style,
            LineBreakMode = LineBreakMode.WordWrap,
            VerticalOptions = LayoutOptions.Center
        };

        _collapseLabel = new Label
        {
            Style = Application.Current.Resources["FormFieldActionText"] as Style,
            VerticalOptions = LayoutOptions.Center
        };

        // Both action labels start hidden. EnableFurtherSections and
        // RefreshRepeatingSectionIndicator decide when they show.
        _addLabel = CreateActionLabel(AppResources.AddMore, OnAddTapped);
        _removeLabel = CreateActionLabel(AppResources.Remove, OnRemoveTapped);

        // Columns are the optional tooltip icon, the title taking the free width, then Remove, Add
        // more and the +/- collapse sign.
        _header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto }
            },
            ColumnSpacing = 8,
            Padding = new Thickness(10, 12),
            BackgroundColor = Application.Current.Resources["MitaNexBackgroundGrey"] as Color
        };

        if (!string.IsNullOrEmpty(section.ToolTipPDFFilename))
        {
            var toolTipImage = new Image
            {
                Source = Constants.Icons.ToolTipInformation,
                HeightRequest = 27
            };

            toolTipImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => _openToolTipPDFAction?.Invoke(Section.ToolTipPDFFilename, Section.Title))
            });

            _header.Add(toolTipImage, 0, 0);
        }

        _header.Add(_titleLabel, 1, 0);
        _header.Add(_removeLabel, 2, 0);
        _header.Add(_addLabel, 3, 0);
        _header.Add(_collapseLabel, 4, 0);
        // A header tap only raises HeaderTapped, and the owner decides what happens.
        _header.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() => HeaderTapped?.Invoke(this, EventArgs.Empty))
        });
        _header.Effects.Add(new LongPressedEffect());
        // A long press on the header goes through the effect's command and raises
        // HeaderLongPressed.
        LongPressedEffect.SetCommand(_header, new Command(RaiseHeaderLongPressed));

        Children.Add(_header);

        if (!string.IsNullOrEmpty(section.ToolTipText))
        {
            Children.Add(new Label
            {
                Text = section.ToolTipText,
                Style = Application.Current.Resources["FormFieldRowTooltipLabel"] as Style,
                Margin = new Thickness(10, 0, 10, 5)
            });
        }

        _summaryLabel = new Label
        {
            Style = Application.Current.Resources["FormFieldRowText"] as Style,
            LineBreakMode = LineBreakMode.WordWrap,
            Margin = new Thickness(10, 0, 10, 5),
            IsVisible = false
        };

        Children.Add(_summaryLabel);

        FieldControls = new StackLayout { Spacing = 0, Padding = 0, Margin = 0 };
        Children.Add(FieldControls);
    }

    #endregion

    #region Properties

    public Section Section { get; }

    public string SectionReferenceId => Section.ID.ToString();

    public bool IsHiddenByBranching => Section.IsHiddenByBranching;

    public StackLayout FieldControls { get; }

    private IEnumerable<BaseFieldControl> Controls => FieldControls.Children.OfType<BaseFieldControl>();

    /// <summary>
    /// Read-only when the submission allows no further updates or this is an orphaned one-to-many
    /// section. This governs the field controls and the Add more and Remove labels.
    /// </summary>
    private bool ReadOnly => !_viewModel.AllowFurtherUpdate || Section.IsOrphanedOneToManySection;

    #endregion

    #region Building

    public async Task InitialiseControl()
    {
        try
        {
            // The stored repeat record for this instance, matched on InstanceID text, supplies its
            // index. Without one, the section keeps its current RepeatingSectionIndex.
            var repeatedSection = _viewModel.DataCollectorSubmissionRepeatedSections?
                .FirstOrDefault(r => r.DataCollectorSubmissionSectionInstanceID == Section.InstanceID.ToString());

            if (repeatedSection != null)
            {
                Section.RepeatingSectionIndex = repeatedSection.OrderIndex;
            }

            foreach (var field in Section.Fields)
            {
                // The index is copied to each field before its control is created.
                field.RepeatingSectionIndex = Section.RepeatingSectionIndex;

                var control = await field.CreateControl(_viewModel, ReadOnly, _openToolTipPDFAction);
                control.ParentSectionControl = this;
                control.CheckIfFieldUpdateIsAllowedFunction = _checkIfFieldUpdateIsAllowed;
                control.FieldValueChanged += FieldControl_FieldValueChanged;
                control.AutomationId = field.FieldName;

                // A field hidden by configuration or by branching still gets a control; it is just
                // invisible.
                if (field.DataCollectorField.IsHidden || field.IsHiddenByBranching)
                {
                    control.IsVisible = false;
                }

                FieldControls.Children.Add(control);
            }

            // Collapse state is applied after all controls exist, so the summary sees every field.
            SetCollapsed(Section.CollapseOnMobile);
            SetHeaderStyles();
        }
        catch (Exception ex)
        {
            // An exception stops building, and controls added so far remain.
            Logging.LogException(ex);
        }
    }

    public void ShowRepeatingSectionIndicator()
    {
        _isRepeating = true;
        RefreshRepeatingSectionIndicator();
    }

    public void EnableFurtherSections()
    {
        _addLabel.IsVisible = !ReadOnly;
        RefreshRepeatingSectionIndicator();
    }

    public void DisableFurtherSections()
    {
        _addLabel.IsVisible = false;
        RefreshRepeatingSectionIndicator();
    }

    private void RefreshRepeatingSectionIndicator()
    {
        // Counts instances of this section by ID. Example: with three instances, index 1 shows
        // "Title (2)". With a single instance there is no number and no Remove, so the last
        // instance can't be removed from here.
        var instanceCount = _viewModel.Sections.Count(s => s.ID == Section.ID);

        _titleLabel.Text = _isRepeating && instanceCount > 1
            ? $"{Section.Title} ({Section.RepeatingSectionIndex + 1})"
            : Section.Title;

        _removeLabel.IsVisible = _isRepeating && instanceCount > 1 && !ReadOnly;
    }

    #endregion

    #region Collapsing

    public async Task<bool?> ToggleCollapsing(bool unfocusControls, bool? collapse = null)
    {
        // Returns null when a control refused to lose focus and nothing changed; otherwise returns
        // the new collapsed state.
        if (unfocusControls && !await UnfocusAllControls(null))
        {
            return null;
        }

        // With no explicit state, the section flips.
        var isCollapsed = collapse ?? !Section.IsCollapsed;
        SetCollapsed(isCollapsed);

        return isCollapsed;
    }

    public Task ExpandCollapsedSection()
    {
        // Only fields that aren't calculated can expand it; calculated values alone don't.
        if (Section.IsCollapsed && Section.Fields.Any(f => f.HasValue && !IsCalculated(f)))
        {
            SetCollapsed(false);
        }

        return Task.CompletedTask;
    }

    public async Task ToggleCollapsingAddRepeatingSection()
    {
        if (Section.IsCollapsed)
        {
            // Expands without unfocusing, then scrolls to the first visible field.
            await ToggleCollapsing(false, false);
        }

        ScrollToFirstField();
    }

    /// <summary>
    /// Section.IsCollapsed, FieldControls visibility, the +/- sign and the summary are always
    /// updated together here.
    /// </summary>
    private void SetCollapsed(bool isCollapsed)
    {
        Section.IsCollapsed = isCollapsed;
        FieldControls.IsVisible = !isCollapsed;
        _collapseLabel.Text = isCollapsed ? "+" : "-";
        RefreshSummary();
    }

    private void RefreshSummary()
    {
        // Example: two summary fields showing Red and Large give "Red, Large". Empty fields and
        // fields hidden by branching are left out.
        var summary = string.Join(", ", Section.Fields
            .Where(f => f.DataCollectorField.IncludeInSectionSummary && f.HasValue && !f.IsHiddenByBranching)
            .Select(f => f.TextValueForSummary));

        _summaryLabel.Text = summary;
        // Shown only while collapsed and only when there is text.
        _summaryLabel.IsVisible = Section.IsCollapsed && !string.IsNullOrEmpty(summary);
    }

    #endregion

    #region Branching

    public async Task<bool> HideSectionForBranchingRule()
    {
        // Newly hiding the section counts as a change by itself.
        var changed = !Section.IsHiddenByBranching;

        Section.IsHiddenByBranching = true;
        IsVisible = false;

        foreach (var control in Controls)
        {
            // Read before hiding, so a field already hidden by its own rule isn't recorded and
            // stays hidden when the section returns.
            var wasHidden = control.Field.IsHiddenByBranching;

            // Changes reported by calculated fields don't count toward the result.
            if (await control.HideFieldForBranching() && !IsCalculated(control.Field))
            {
                changed = true;
            }

            // The Contains check stops repeated hides from recording a control twice.
            if (!wasHidden && !_fieldsHiddenWithSection.Contains(control))
            {
                _fieldsHiddenWithSection.Add(control);
            }
        }

        return changed;
    }

    public bool ShowSectionForBranchingRule()
    {
        // Returns false and does nothing when the section isn't hidden.
        if (!Section.IsHiddenByBranching)
        {
            return false;
        }

        Section.IsHiddenByBranching = false;
        IsVisible = true;

        foreach (var control in _fieldsHiddenWithSection)
        {
            control.Field.IsHiddenByBranching = false;
            // Restored fields still respect the configured IsHidden flag.
            control.IsVisible = !control.Field.DataCollectorField.IsHidden;
        }

        // Cleared so the next section hide records afresh.
        _fieldsHiddenWithSection.Clear();

        return true;
    }

    public async Task<bool> HideFieldForBranchingRule(string fieldReferenceId, IEnumerable<string> repeatedSectionInstancesToSkip, bool isOnPageLoad)
    {
        // Instances listed by InstanceID text are left untouched.
        if (repeatedSectionInstancesToSkip?.Contains(Section.InstanceID.ToString()) == true)
        {
            return false;
        }

        var changed = false;

        foreach (var control in ControlsFor(fieldReferenceId))
        {
            // Once a field's own rule hides it, a later section show must not bring it back, so it
            // is dropped from the restore list.
            _fieldsHiddenWithSection.Remove(control);

            if (await control.HideFieldForBranching())
            {
                changed = true;
            }
        }

        return changed;
    }

    public async Task<bool> ShowFieldForBranchingRule(string fieldReferenceId)
    {
        // While the whole section is hidden, a field rule shows nothing here and the call reports
        // no change.
        if (Section.IsHiddenByBranching)
        {
            return false;
        }

        var changed = false;

        foreach (var control in ControlsFor(fieldReferenceId))
        {
            if (await control.ShowFieldForBranching())
            {
                changed = true;
            }

            // A field hidden by configuration stays invisible even after its branching rule shows
            // it.
            if (control.Field.DataCollectorField.IsHidden)
            {
                control.IsVisible = false;
            }
        }

        return changed;
    }

    public void ClearIsDirtyOfFields()
    {
        // Only fields without a value are passed to the view model's dirty-flag method.
        foreach (var field in Section.Fields.Where(f => !f.HasValue))
        {
            _viewModel.SetFieldlDirtyFlag(field);
        }
    }

    public void SetCalculatedFieldsVisibility()
    {
        foreach (var control in Controls.Where(c => IsCalculated(c.Field)))
        {
            // A calculated control is shown only when it has a value and neither branching nor
            // configuration hides it.
            control.IsVisible = !control.Field.IsHiddenByBranching
                && !control.Field.DataCollectorField.IsHidden
                && control.Field.HasValue;
        }
    }

    public void SetHeaderStyles()
    {
        // The title turns red only while the section is expanded and some field is highlighted as
        // mandatory. A collapsed section keeps the normal header style.
        var hasMissingMandatory = !Section.IsCollapsed && Section.Fields.Any(f => f.HighlightAsMandatory);

        _titleLabel.Style = Application.Current.Resources[hasMissingMandatory ? "FormFieldRowTextRed" : "FormSectionHeaderText"] as Style;
        RefreshSummary();
    }

    public async Task ClearField(string fieldReferenceId)
    {
        foreach (var control in ControlsFor(fieldReferenceId))
        {
            // Clears even read-only controls, then raises the change event. The event comes back
            // through FieldControl_FieldValueChanged and is re-raised to the owner.
            await control.ClearValue(true);
            control.OnFieldValueChanged(new FieldValueChangedEventArgs(fieldReferenceId, control.Field));
        }
    }

    public async Task PopulateFromClonedIfExists()
    {
        BaseFieldControl lastChanged = null;

        foreach (var control in Controls)
        {
            // Each field that took a cloned value is saved to the draft at once.
            if (control.SetValueFromCloneIfExists())
            {
                await _viewModel.PersistDraftSubmission(control.Field);
                lastChanged = control;
            }
        }

        // A single change event is raised, for the last control that took a cloned value, or none
        // if no control did.
        lastChanged?.OnFieldValueChanged(new FieldValueChangedEventArgs(lastChanged.Field.DataCollectorField.DataCollectorFieldReferenceID, lastChanged.Field));
    }

    private IEnumerable<BaseFieldControl> ControlsFor(string fieldReferenceId)
    {
        // Materialised with ToList, so the callers' loops run over a fixed list across their
        // awaits.
        return Controls.Where(c => c.Field.DataCollectorField.DataCollectorFieldReferenceID == fieldReferenceId).ToList();
    }

    private static bool IsCalculated(Field field)
    {
        // The three field types whose values are computed.
        return field is CalculationField or DateCalculationField or SetValueField;
    }

    /// <summary>
    /// Exceptions are caught here because this handler is async void and nothing awaits it.
    /// </summary>
    private async void FieldControl_FieldValueChanged(object sender, FieldValueChangedEventArgs args)
    {
        try
        {
            args.SectionReferenceId = SectionReferenceId;
            FieldValueChanged?.Invoke(this, args);
            SetHeaderStyles();

            // An instance is added automatically only when the trigger option was picked, this is
            // the last instance of the section in the view model, and the view model still allows
            // another.
            if (IsRepeatTrigger(args.Field)
                && _viewModel.Sections.LastOrDefault(s => s.ID == Section.ID) == Section
                && _viewModel.AllowFurtherRepeatingSection(Section.ID))
            {
                await _addRepeatingSection(this, false);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    private bool IsRepeatTrigger(Field field)
    {
        if (string.IsNullOrEmpty(Section.RepeatSectionWhenOptionSelected) || field is not SelectField selectField || selectField.Value == null)
        {
            return false;
        }

        // Only the first space-separated token of the setting is compared, ignoring case, with the
        // selected option's ReferenceID text. For a setting "X Y", only X matters.
        var optionReference = Section.RepeatSectionWhenOptionSelected.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];

        return string.Equals(selectField.Value.ReferenceID.ToString(), optionReference, StringComparison.OrdinalIgnoreCase);
    }

    #endregion

    #region Scrolling and focus

    public bool ScrollToFirstField()
    {
        var control = Controls.FirstOrDefault(c => c.IsVisible);

        if (IsHiddenByBranching || Section.IsCollapsed || control == null)
        {
            return false;
        }

        control.ScrollToControl();
        return true;
    }

    public bool ScrollToFirstIncludedField(List<(string, string)> elementsNewlyShown)
    {
        if (IsHiddenByBranching || Section.IsCollapsed)
        {
            return false;
        }

        // Each entry pairs a field reference ID with a section instance ID. An empty instance ID
        // matches the field in any instance.
        var control = Controls.FirstOrDefault(c => c.IsVisible && elementsNewlyShown.Any(e =>
            e.Item1 == c.Field.DataCollectorField.DataCollectorFieldReferenceID
            && (string.IsNullOrEmpty(e.Item2) || e.Item2 == Section.InstanceID.ToString())));

        if (control == null)
        {
            return false;
        }

        control.ScrollToControl();
        return true;
    }

    public void ResetIsNewFlag()
    {
        foreach (var field in Section.Fields)
        {
            field.IsNewRecord = false;
        }

        SetHeaderStyles();
    }

    public bool ScrollToFirstEmptyMandatory()
    {
        if (IsHiddenByBranching || Section.IsCollapsed)
        {
            return false;
        }

        // Locked fields are skipped even when mandatory and empty.
        var control = Controls.FirstOrDefault(c => c.IsVisible && c.Field.IsMandatory && !c.Field.HasValue && !c.Field.IsLocked);

        if (control == null)
        {
            return false;
        }

        control.ScrollToControl();
        return true;
    }

    public async Task<bool> UnfocusAllControls(BaseFieldControl source)
    {
        var result = true;

        foreach (var control in Controls)
        {
            // With &= the awaited call on the right always runs, so every control is asked to
            // unfocus even after one has refused. The result is true only if all agreed.
            result &= await control.UnfocusControl(source);
        }

        return result;
    }

    #endregion

    #region Timers

    public bool HasRunningTimer()
    {
        // Timers hidden by branching don't count as running.
        return Controls.OfType<TimerFieldControl>().Any(c => c.IsRunning && !c.Field.IsHiddenByBranching);
    }

    public void DisableAllTimers()
    {
        foreach (var control in Controls.OfType<TimerFieldControl>())
        {
            control.StopTicking();
        }
    }

    public Task ConnectExistingTimersInSection()
    {
        foreach (var control in Controls.OfType<TimerFieldControl>())
        {
            control.ConnectExistingTimer();
        }

        return Task.CompletedTask;
    }

    #endregion

    #region Header actions

    public void RaiseHeaderLongPressed()
    {
        HeaderLongPressed?.Invoke(this, EventArgs.Empty);
    }

    private Label CreateActionLabel(string text, Func<Task> action)
    {
        var label = new Label
        {
            Text = text,
            Style = Application.Current.Resources["FormFieldActionText"] as Style,
            VerticalOptions = LayoutOptions.Center,
            IsVisible = false
        };

        label.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(async () =>
            {
                // Ignores taps while an action from either label is still running.
                if (_isBusy)
                {
                    return;
                }

                _isBusy = true;

                try
                {
                    // Errors from the action are logged, and finally resets _isBusy either way.
                    await action();
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex);
                }
                finally
                {
                    _isBusy = false;
                }
            })
        });

        return label;
    }

    private async Task OnAddTapped()
    {
        if (!await UnfocusAllControls(null))
        {
            return;
        }

        var copyFieldData = false;

        // The New or Copy choice is offered only when some copyable field has a value and a parent
        // page is found. Otherwise a blank instance is added.
        if (Section.Fields.Any(f => f.DataCollectorField.IsCopyable && f.HasValue) && GetParentPage() is Page page)
        {
            var choice = await page.DisplayActionSheet(AppResources.AddMore, AppResources.Cancel, null, AppResources.New, AppResources.Copy);

            // Cancelling or dismissing the sheet adds nothing.
            if (choice != AppResources.New && choice != AppResources.Copy)
            {
                return;
            }

            copyFieldData = choice == AppResources.Copy;
        }

        LocalDiagnostics.LogEvent($"Adding repeating section {SectionReferenceId} (copy: {copyFieldData})");
        await _addRepeatingSection(this, copyFieldData);
    }

    private async Task OnRemoveTapped()
    {
        // Without a parent page, the instance is removed without asking for confirmation.
        if (GetParentPage() is Page page
            && !await page.DisplayAlert(AppResources.ConfirmRemove, AppResources.AreYouSure_ClearSection, AppResources.Yes, AppResources.No))
        {
            return;
        }

        await _removeRepeatingSection(this, false);
    }

    private Page GetParentPage()
    {
        var parent = Parent;

        // Walks up the Parent chain; returns null when the control isn't inside a page.
        while (parent != null && parent is not Page)
        {
            parent = parent.Parent;
        }

        return parent as Page;
    }

    #endregion

    public void Dispose()
    {
        foreach (var control in Controls)
        {
            // Each control's handler is detached before the control is disposed.
            control.FieldValueChanged -= FieldControl_FieldValueChanged;
            control.Dispose();
        }

        _fieldsHiddenWithSection.Clear();
        FieldControls.Children.Clear();
    }
}
