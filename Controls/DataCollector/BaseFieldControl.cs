/*
 * Builds one form-field row for a data collector submission: a horizontal StackLayout that holds a
 * Field, the submission view model and a read-only flag, and gives subclasses helpers to build
 * name, tooltip and value grids and wrap them through ConstructField. Branching show and hide
 * write to both Field.IsHiddenByBranching and the control's visibility. Hiding clears the value,
 * and showing restores a cloned value, with the draft persisted through the view model. Alerts,
 * action sheets, unfocusing, scrolling and moving to the next control go through the
 * DataCollectorSubmissionDetailPage found by walking up Parent. Linked-app settings fall back from
 * field to section to data collector.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.Services;
using MitaNex.Mobile.Services.Interfaces;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;
using Microsoft.Maui.Controls.Shapes;
using Font = Microsoft.Maui.Font;
using Switch = Microsoft.Maui.Controls.Switch;

namespace MitaNex.Mobile.Controls.DataCollector;

public class BaseFieldControl : StackLayout
{
    /// <summary>
    /// A box 1 wide and 18 high that subclasses place beside their value view, so the row keeps a
    /// minimum height even when the value text is empty.
    /// </summary>
    protected readonly BoxView _minSizer;
    /// <summary>
    /// Called with (ToolTipPDFFilename, FieldName) when the PDF tooltip icon is tapped; when it is
    /// null, the tap does nothing.
    /// </summary>
    private readonly Action<string, string> _openToolTipPDFAction;
    public delegate void FieldValueChangedEventHandler(object sender, FieldValueChangedEventArgs args);

    public event FieldValueChangedEventHandler FieldValueChanged;

    /// <summary>
    /// Resolved from DependencyService on every access rather than cached.
    /// </summary>
    private static IToastService ToastService =>
        DependencyService.Get<IToastService>();

    public BaseFieldControl(Field field,
        DataCollectorSubmissionViewModel viewModel,
        bool readOnly,
        Action<string, string> openToolTipPDFAction)
    {
        Field = field;
        
        Spacing = 0;
        Padding = 0;
        Margin = DeviceInfo.Platform == DevicePlatform.iOS ? .5 : 1;
        Orientation = StackOrientation.Horizontal;
        VerticalOptions = LayoutOptions.Start;

        IsBusy = false;
        ViewModel = viewModel;
        // Fixed at construction: true if the caller asked for read-only or the field was locked
        // then. IsLocked, by contrast, reads Field.IsLocked live.
        ReadOnly = readOnly || field.IsLocked;

        _openToolTipPDFAction = openToolTipPDFAction;

        _minSizer = new BoxView { HeightRequest = 18, WidthRequest = 1 };
    }

    protected bool ReadOnly { get; private set; }

    public Field Field { get; private set; }

    protected DataCollectorSubmissionViewModel ViewModel { get; private set; }

    /// <summary>
    /// The setter keeps the model flag and the control's visibility in step, so a field hidden by
    /// branching is never visible.
    /// </summary>
    private bool IsHiddenByBranching
    {
        get => Field.IsHiddenByBranching;
        set
        {
            Field.IsHiddenByBranching = value;
            IsVisible = !value;
        }
    }

    /// <summary>
    /// Chosen from the live lock state each time it is read, so a style lookup after locking gets
    /// the locked style.
    /// </summary>
    protected string ValueLabelStyleName => !IsLocked
        ? "FormFieldRowInputTextLabel"
        : "FormFieldRowInputTextLocked";

    /// <summary>
    /// Finds the view model section whose ID, as a string, equals the field's section reference ID.
    /// It returns null when the field has no reference, the view model has no sections, or nothing
    /// matches.
    /// </summary>
    private MitaNex.Mobile.Models.Domain.Forms.Section Section
    {
        get
        {
            return Field.DataCollectorField.DataCollectorSectionReferenceID != null
                   && ViewModel.Sections != null
                   && ViewModel.Sections.Where(s =>
                       s.ID.ToString() == Field.DataCollectorField.DataCollectorSectionReferenceID).Any()
                ? ViewModel.Sections.Where(s =>
                        s.ID.ToString() == Field.DataCollectorField.DataCollectorSectionReferenceID)
                    .FirstOrDefault()
                : null;
        }
    }

    public DataCollectorSectionControl ParentSectionControl { get; set; }
    protected bool IsBusy { get; set; }

    /// <summary>
    /// Null while the control is not inside a DataCollectorSubmissionDetailPage.
    /// </summary>
    protected MitaNexScrollView ParentFormScrollView
    {
        get
        {
            var parentPage = GetParentPage();
            return parentPage?.mainScrollView;
        }
    }

    /// <summary>
    /// Optional veto hook awaited by IsUpdateAllowed with the field and the proposed value.
    /// </summary>
    public Func<Field, object, Task<bool>> CheckIfFieldUpdateIsAllowedFunction { get; set; }
    public bool IsLocked => Field.IsLocked;
    public LinkedAppControl LinkedAppControl { get; private set; }

    /// <summary>
    /// Returns true only when the field was hidden before the call. Only then does it try to
    /// restore a cloned value, and it persists the draft only when that restore reports a value was
    /// set. On a field that is already visible it just rewrites the flag.
    /// </summary>
    public virtual async Task<bool> ShowFieldForBranching()
    {
        var wasHiddenByBranching = IsHiddenByBranching;
        IsHiddenByBranching = false;
        if (wasHiddenByBranching)
        {
            if (SetValueFromCloneIfExists())
            {
                await ViewModel.PersistDraftSubmission(Field);
            }
        }

        return wasHiddenByBranching;
    }
    
    /// <summary>
    /// Returns true when hiding changes something: the field was visible, or it still held a value.
    /// A field that was already hidden and empty returns false.
    /// </summary>
    public virtual async Task<bool> HideFieldForBranching()
    {
        var changed = !IsHiddenByBranching || Field.HasValue;

        IsHiddenByBranching = true;

        // always clear value when hidden by branching
        await ClearValue(forceIfReadonly: true);

        // Runs after the clear, so locking is applied to the emptied field.
        Field.ApplyLocking();

        return changed;
    }

    public virtual bool SetValueFromCloneIfExists()
    {
        return Field.SetValueFromCloneIfExists();
    }

    /// <summary>
    /// The base does nothing. Subclasses clear their value; forceIfReadonly lets branching clear
    /// fields that are read-only.
    /// </summary>
    public virtual Task ClearValue(bool forceIfReadonly = false)
    {
        return Task.CompletedTask;
    }

    public virtual void OnFieldValueChanged(FieldValueChangedEventArgs args)
    {
        FieldValueChanged?.Invoke(this, args);
    }

    /// <summary>
    /// The base reports success without doing anything.
    /// </summary>
    public virtual Task<bool> UnfocusControl(
        BaseFieldControl source)
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// Defaults to true when no hook is set; otherwise it returns the hook's awaited answer.
    /// </summary>
    protected virtual async Task<bool> IsUpdateAllowed(object newValue)
    {
        var returnValue = true;
        if (CheckIfFieldUpdateIsAllowedFunction != null)
        {
            returnValue = await CheckIfFieldUpdateIsAllowedFunction.Invoke(Field, newValue);
        }

        return returnValue;
    }

    /// <summary>
    /// On the main thread after a 150 ms delay, this asks the scroll view for the Y that centres
    /// this control and clamps it. A negative Y becomes 0, and a Y past the end becomes content
    /// height minus viewport height. For example, with content 1000, viewport 400 and a centred Y
    /// of 800, 800+400 &gt; 1000 gives 600. It scrolls only when the result is above 0.
    /// </summary>
    public virtual void ScrollToControl()
    {
        try
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(150);

                if (ParentFormScrollView == null)
                {
                    LocalDiagnostics.LogEvent("ParentFormScrollView is null in BaseFieldControl.ScrollToControl()");
                }
                else
                {
                    var scrollPos = ParentFormScrollView.GetScrollPositionForElement(this, ScrollToPosition.Center);
                    var yPos = scrollPos.Y;

                    if (scrollPos.Y < 0)
                    {
                        yPos = 0;
                    }
                    else if (scrollPos.Y + ParentFormScrollView.Height > ParentFormScrollView.Content.Height)
                    {
                        yPos = ParentFormScrollView.Content.Height - ParentFormScrollView.Height;
                    }

                    if (yPos > 0)
                    {
                        await ParentFormScrollView.ScrollToAsync(0, yPos, true);
                    }
                }
            });
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    /// <summary>
    /// Builds "Name:" in the given style, or FormFieldRowLabel when none is given, and appends a
    /// red " *" span when mandatory. For example, a mandatory "Site" renders as "Site: *".
    /// </summary>
    public Label CreateFieldNameLabel(string fieldName, bool isMandatory, Style fieldNameLabelStyle = null)
    {
        var formattedText = new FormattedString();
        formattedText.Spans.Add(new Span
        {
            Text = fieldName + ":",
            Style = fieldNameLabelStyle ?? Application.Current.Resources["FormFieldRowLabel"] as Style
        });

        if (isMandatory)
        {
            formattedText.Spans.Add(new Span
            {
                Text = " *",
                Style = Application.Current.Resources["FormFieldRowLabelRed"] as Style
            });
        }

        return new Label{FormattedText=formattedText, LineBreakMode = LineBreakMode.WordWrap};
    }

    /// <summary>
    /// A tooltip icon whose tap forwards the field's PDF filename and name to the action passed in
    /// the constructor.
    /// </summary>
    private Image CreateFieldPdfTooltipImage()
    {
        var image = new Image
        {
            Source = "tooltip_information_icon.png",
            HeightRequest = 27,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(0, 0, 0, 2)
        };

        image.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                if (_openToolTipPDFAction != null)
                {
                    _openToolTipPDFAction(Field.ToolTipPDFFilename, Field.FieldName);
                }
            })
        });

        return image;
    }

    private Label CreateFieldTooltipLabel()
    {
        var label = new Label
        {
            Text = Field.ToolTipText,
            Style = Application.Current.Resources["FormFieldRowTooltipLabel"] as Style
        };

        return label;
    }

    /// <summary>
    /// Always false for a linked-app child submission. Otherwise it is true if the field, its
    /// section or the data collector is marked as a linked app.
    /// </summary>
    public bool IsLinkedApp =>
        !ViewModel.DataCollectorSubmission.IsLinkedAppChild &&
        (Field.DataCollectorField.IsLinkedApp || Section?.IsLinkedApp == true || ViewModel.DataCollector.IsLinkedApp);

    /// <summary>
    /// These linked-app values take the first non-null setting from field, then section, then data
    /// collector.
    /// </summary>
    public int? LinkedAppFormId => Field.DataCollectorField.LinkedAppFormId ??
                                   Section?.LinkedAppFormId ?? ViewModel.DataCollector.LinkedAppFormId;

    public string? LinkedAppResponseFieldValue => Field.DataCollectorField.LinkedAppResponseFieldValue ??
                                                  Section?.LinkedAppResponseFieldValue ??
                                                  ViewModel.DataCollector.LinkedAppResponseFieldValue;

    public string? LinkedAppText => Field.DataCollectorField.LinkedAppLinkedText ?? Section?.LinkedAppLinkedText ??
                                    ViewModel.DataCollector.LinkedAppLinkedText;

    /// <summary>
    /// Takes the comma-separated list from the first level that has one, drops empty entries and
    /// parses the rest as Guids. For example, "a,,b" yields two Guids. Guid.Parse throws on any
    /// malformed entry.
    /// </summary>
    public Guid[] LinkedAppSummaryFields => (Field.DataCollectorField.LinkedAppSummaryLabelFields ??
                                             Section?.LinkedAppSummaryLabelFields ??
                                             ViewModel.DataCollector.LinkedAppSummaryLabelFields).Split(",").Where(s =>
        !string.IsNullOrEmpty(s)).Select(s => Guid.Parse(s)).ToArray();

    /// <summary>
    /// Single-row grid: the PDF icon goes in the auto-width column 0 and the tooltip text in column
    /// 1, each only when present.
    /// </summary>
    protected virtual View CreateCascadingGlobalDataFieldTooltip()
    {
        var gridLayout = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star },
            },
            ColumnSpacing = 5
        };

        if (!string.IsNullOrEmpty(Field.ToolTipText))
        {
            gridLayout.Add(CreateFieldTooltipLabel(), 1, 0);
        }

        if (!string.IsNullOrEmpty(Field.ToolTipPDFFilename))
        {
            gridLayout.Add(CreateFieldPdfTooltipImage(), 0, 0);
        }


        return gridLayout;
    }

    /// <summary>
    /// Two-row grid: the name label sits at row 0, column 1, with the PDF icon to its left in
    /// column 0. The tooltip text sits under the name at row 1, column 1.
    /// </summary>
    protected virtual View CreateFieldLabel(string fieldName, bool isMandatory, Style fieldNameLabelStyle = null,
        double columnSpacing = 5, double pTopMargin = 0)
    {
        var gridLayout = new Grid
        {
            Margin = new Thickness(0, pTopMargin, 0, 0),
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            },
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star },
            },
            ColumnSpacing = columnSpacing
        };

        gridLayout.Add(CreateFieldNameLabel(fieldName, isMandatory, fieldNameLabelStyle), 1, 0);

        if (!string.IsNullOrEmpty(Field.ToolTipPDFFilename))
        {
            gridLayout.Add(CreateFieldPdfTooltipImage(), 0, 0);
        }

        if (!string.IsNullOrEmpty(Field.ToolTipText))
        {
            gridLayout.Add(CreateFieldTooltipLabel(), 1, 1);
        }


        return gridLayout;
    }

    /// <summary>
    /// When the field has a PDF tooltip, a blank placeholder image fills column 0, so the value is
    /// pushed right into column 1 as the name label is beside the icon.
    /// </summary>
    protected virtual View CreateValueView(IView view)
    {
        var gridLayout = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star },
            },
            ColumnSpacing = 5
        };

        if (!string.IsNullOrEmpty(Field.ToolTipPDFFilename))
        {
            gridLayout.Add(new Image
            {
                Source = "tooltip_information_empty.png",
                HeightRequest = 18,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 2)
            }, 0, 0);
        }

        gridLayout.Add(view, 1, 0);

        return gridLayout;
    }

    /// <summary>
    /// Returns true when no parent page exists, since there is nothing to unfocus; otherwise it
    /// returns the page's result, with this control passed as the source.
    /// </summary>
    protected async Task<bool> UnfocusAllEntryControls()
    {
        return GetParentPage() == null || await GetParentPage().UnfocusAllEntryControls(this);
    }

    /// <summary>
    /// False while the control is not attached to a submission page.
    /// </summary>
    protected bool IsPageOpen()

    {
        return GetParentPage()?.IsPageOpen ?? false;
    }

    protected Location LastKnownLocation =>
        DependencyService.Get<IGeoLocationService>().LastKnownLocation;

    /// <summary>
    /// Shows a toast, sets ViewModel.IsBusy and starts GPS listening. Exceptions are logged, not
    /// rethrown, and IsBusy is not reset here.
    /// </summary>
    protected async Task EnsurePageIsListeningGeoLocationAsync(bool continuousGPSEnabled = false)
    {
        try
        {
            await ToastService.ShowShortToastAsync("Obtaining GPS");
            ViewModel.IsBusy = true;
            await DependencyService.Get<IGeoLocationService>().StartGeoLocationListeningAsync(continuousGPSEnabled);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    protected void StopListeningGeoLocation()
    {
        DependencyService.Get<IGeoLocationService>().StopGeoLocationListening();
    }

    /// <summary>
    /// Completes without showing anything when the control has no parent page.
    /// </summary>
    public async Task DisplayAlert(string title, string message, string accept)
    {
        await (GetParentPage()?.DisplayAlert(title, message, accept) ?? Task.CompletedTask);
    }

    /// <summary>
    /// Returns false, as if cancelled, when there is no parent page.
    /// </summary>
    protected async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
    {
        var page = GetParentPage();
        var val = await (page?.DisplayAlert(title, message, accept, cancel) ?? Task.FromResult(false));
        return val;
    }

    /// <summary>
    /// Returns null when there is no parent page.
    /// </summary>
    protected async Task<string> DisplayActionSheet(string title, string cancel, string destruction,
        params string[] buttons)
    {
        return await (GetParentPage()?.DisplayActionSheet(title, cancel, destruction, buttons) ?? Task.FromResult<string>(null));
    }

    /// <summary>
    /// Sets the field as the container's BindingContext, so subclass bindings such as "Value"
    /// resolve against the field. It adds the container and then a 60-high, zero-width box that
    /// sets the row's minimum height.
    /// </summary>
    protected virtual void ConstructField(StackLayout containerLayout, MitaNex.Mobile.Models.Domain.Forms.Field field)
    {
        var boxView = new BoxView
        {
            HeightRequest = 60,
            WidthRequest = 0
        };


        // Styles the container from the field's "Instance" property through
        // StackLayoutStyleConvertor.
        AddStackLayoutStyleBinding(containerLayout);

        containerLayout.BindingContext = field;
        // Marks the field's dirty flag through the view model.
        ViewModel.SetFieldlDirtyFlag(field);

        Children.Add(containerLayout);
        Children.Add(boxView);
    }

    /// <summary>
    /// Wraps the given views in a new vertical StackLayout, attaches any gesture recognizers (null
    /// means none), then delegates to the container overload.
    /// </summary>
    protected virtual void ConstructField(IList<View> children, IList<TapGestureRecognizer> gestureRecognizers,
        Field field)
    {
        var containerLayout = new StackLayout();

        foreach (var view in children)
        {
            containerLayout.Children.Add(view);
        }


        if (gestureRecognizers != null)
        {
            foreach (var gestureRecognizer in gestureRecognizers)
            {
                containerLayout.GestureRecognizers.Add(gestureRecognizer);
            }
        }

        ConstructField(containerLayout, field);
    }

    private void AddStackLayoutStyleBinding(StackLayout stacklayout)
    {
        var styleConvertor = new Converters.StackLayoutStyleConvertor();
        stacklayout.SetBinding(VisualElement.StyleProperty,
            new Binding("Instance") { Converter = styleConvertor });
    }

    /// <summary>
    /// Walks the Parent chain upward; null until the control is placed inside a
    /// DataCollectorSubmissionDetailPage.
    /// </summary>
    private DataCollectorSubmissionDetailPage GetParentPage()
    {
        var parent = Parent;
        while (parent != null)
        {
            if (parent is DataCollectorSubmissionDetailPage)
            {
                return parent as DataCollectorSubmissionDetailPage;
            }

            parent = parent.Parent;
        }

        return null;
    }

    /// <summary>
    /// Returns a horizontal layout holding the option's PDF icon, initially hidden, so the caller
    /// must set IsVisible to show it.
    /// </summary>
    protected virtual StackLayout CreateSelectOptionPdfTooltip(GlobalDataFieldField globalDataFieldField)
    {
        var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
        var layoutImage = CreateSelectOptionPdfTooltipImage(globalDataFieldField);

        stackLayout.Children.Add(layoutImage);
        stackLayout.IsVisible = false;

        return stackLayout;
    }

    /// <summary>
    /// LinkedAppControl is assigned before InitialiseControl is awaited, so the property is already
    /// non-null while initialisation is still running.
    /// </summary>
    protected virtual async Task CreateLinkedAppLayout()
    {
        LinkedAppControl = new LinkedAppControl(Field, ViewModel, this);
        await LinkedAppControl.InitialiseControl();
    }

    private Image CreateSelectOptionPdfTooltipImage(GlobalDataFieldField globalDataFieldField)
    {
        var layoutImage = new Image
        {
            Source = "tooltip_information_icon.png",
            HeightRequest = 27,
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(0, 0, 0, 2)
        };

        layoutImage.GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(() =>
            {
                OpenSelectOptionTooltipPDF(globalDataFieldField.Value, Field.FieldName, globalDataFieldField);
            })
        });

        return layoutImage;
    }

    /// <summary>
    /// Acts only when the view model is not busy. On the main thread it goes through every option
    /// and, for each one with a PdfUrl, ensures the download and pushes a modal viewer titled with
    /// the field name, so several PDF options open one after another.
    /// </summary>
    private void OpenSelectOptionTooltipPDF(List<SelectOption> options, string title,
        GlobalDataFieldField globalDataFieldField)
    {
        if (!ViewModel.IsBusy)
        {
            try

            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    foreach (var option in options)
                    {
                        if (!string.IsNullOrEmpty(option.PdfUrl))
                        {
                            ViewModel.IsBusy = true;
                            
                            var viewModel = TooltipDocumentViewModel.ForGlobalDataFieldOption(option.PdfUrl);

                            LocalDiagnostics.LogEvent($"Opening Tooltip Document: {option.PdfUrl}");

                            // The callback passed in shows a please-wait toast. A false result
                            // means the document could not be obtained, and a no-connection toast
                            // is shown.
                            if (await viewModel.EnsureDownloadAsync(ShowDynamicTooltipDocumentDownloadRequiredMessage))
                            {
                                ViewModel.IsBusy = false;
                                var viewPdfPage = new ToolTipPDFViewPage(viewModel) { Title = title };
                                await Navigation.PushModalAsync(viewPdfPage);
                            }
                            else
                            {
                                ViewModel.IsBusy = false;
                                await ToastService.ShowLongToastAsync(AppResources.UnableToOpenDoc_NoConnection);
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }

            ViewModel.IsBusy = false;
        }
    }

    private async Task ShowDynamicTooltipDocumentDownloadRequiredMessage()
    {
        await ToastService.ShowLongToastAsync(AppResources.PleaseWaitDocumentDownloading);
    }

    /// <summary>
    /// Does nothing unless both a parent page and the field's section are found. Otherwise it
    /// passes the field reference ID, section ID and repeating-section index to the page on the
    /// main thread.
    /// </summary>
    public void MoveToNextControl()
    {
        var parentPage = GetParentPage();

        if (parentPage != null && Section != null)
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await parentPage.MoveToNextControl(Field.DataCollectorField.DataCollectorFieldReferenceID, Section.ID, Field.RepeatingSectionIndex);
            });
        }
    }

    /// <summary>
    /// The base has nothing to release; subclasses extend it.
    /// </summary>
    public virtual void Dispose()
    {
    }
}
