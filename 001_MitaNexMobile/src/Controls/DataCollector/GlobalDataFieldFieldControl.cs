using MitaNex.Mobile.Converters;
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;

namespace MitaNex.Mobile.Controls.DataCollector;

public class GlobalDataFieldFieldControl : BaseFieldControl
{
    #region Fields

    private readonly GlobalDataFieldField _globalDataFieldField;
    private readonly StackLayout _container;

    #endregion

    #region Construction

    public GlobalDataFieldFieldControl(GlobalDataFieldField globalDataFieldField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(globalDataFieldField, viewModel, readOnly, openToolTipPDFAction)
    {
        _globalDataFieldField = globalDataFieldField;

        var valueLabel = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            Style = Application.Current.Resources[ValueLabelStyleName] as Style
        };

        valueLabel.SetBinding(Label.TextProperty, new Binding(nameof(GlobalDataFieldField.Value), converter: new MultiSelectConvertor()));

        var optionPdfTooltip = CreateSelectOptionPdfTooltip(globalDataFieldField);
        optionPdfTooltip.SetBinding(IsVisibleProperty, new Binding(nameof(GlobalDataFieldField.Value), converter: new SelectOptionPdfTooltipVisibleConverter()));

        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto }
            },
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            }
        };

        grid.Add(CreateFieldLabel(globalDataFieldField.FieldName, globalDataFieldField.IsMandatory), 0, 0);
        grid.Add(CreateValueView(valueLabel), 0, 1);
        grid.Add(_minSizer, 0, 1);
        grid.Add(optionPdfTooltip, 1, 1);

        _container = new StackLayout { grid };

        if (!ReadOnly)
        {
            _container.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await OnTapped())
            });
        }

        ConstructField(_container, globalDataFieldField);
    }

    public async Task InitialiseControl()
    {
        if (IsLinkedApp)
        {
            await CreateLinkedAppLayout();
            _container.Children.Add(LinkedAppControl);
        }
    }

    #endregion

    #region Selection

    public async Task OnTapped()
    {
        if (IsBusy || ReadOnly || !await UnfocusAllEntryControls())
        {
            return;
        }

        IsBusy = true;

        try
        {
            var page = new SelectOptionPage(new SelectOptionViewModel(_globalDataFieldField)) { Title = _globalDataFieldField.FieldName };
            await Navigation.PushModalAsync(page);

            var result = await page.GetFieldValue() ?? new List<SelectOption>();

            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }

            var changed = !result.Select(o => o.ReferenceID).ToHashSet().SetEquals(_globalDataFieldField.Value?.Select(o => o.ReferenceID) ?? []);

            if (changed && await IsUpdateAllowed(result))
            {
                _globalDataFieldField.Value = result.Count > 0 ? result : null;
                OnFieldValueChanged(new FieldValueChangedEventArgs(_globalDataFieldField.DataCollectorField.DataCollectorFieldReferenceID, _globalDataFieldField));
                await ViewModel.PersistDraftSubmission(_globalDataFieldField);

                if (_globalDataFieldField.HasValue)
                {
                    MoveToNextControl();
                }
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        if ((!ReadOnly || forceIfReadonly) && _globalDataFieldField.HasValue)
        {
            _globalDataFieldField.ClearValue();
            await ViewModel.PersistDraftSubmission(_globalDataFieldField);
        }
    }

    #endregion

    public override void Dispose()
    {
        base.Dispose();
        Children.Clear();
    }
}
