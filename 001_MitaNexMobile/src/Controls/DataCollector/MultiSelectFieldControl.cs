using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;

namespace MitaNex.Mobile.Controls.DataCollector;

public class MultiSelectFieldControl : BaseFieldControl
{
    #region Fields

    private readonly MultiSelectField _selectField;
    private readonly StackLayout _container;

    #endregion

    #region Construction

    public MultiSelectFieldControl(MultiSelectField selectField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(selectField, viewModel, readOnly, openToolTipPDFAction)
    {
        _selectField = selectField;

        var valueLabel = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            Style = Application.Current.Resources[ValueLabelStyleName] as Style
        };

        valueLabel.SetBinding(Label.TextProperty, nameof(MultiSelectField.TextValue));

        var grid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            }
        };

        grid.Add(CreateFieldLabel(selectField.FieldName, selectField.IsMandatory), 0, 0);
        grid.Add(CreateValueView(valueLabel), 0, 1);
        grid.Add(_minSizer, 0, 1);

        _container = new StackLayout { grid };

        if (!ReadOnly)
        {
            _container.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await OnTapped())
            });
        }

        ConstructField(_container, selectField);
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
            var page = new SelectOptionPage(new SelectOptionViewModel(_selectField)) { Title = _selectField.FieldName };
            await Navigation.PushModalAsync(page);

            var result = await page.GetFieldValue();

            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }

            var selected = result ?? new List<SelectOption>();
            var changed = !selected.Select(o => o.ReferenceID).ToHashSet().SetEquals(_selectField.Value?.Select(o => o.ReferenceID) ?? []);

            if (changed && await IsUpdateAllowed(selected))
            {
                _selectField.Value = selected;
                OnFieldValueChanged(new FieldValueChangedEventArgs(_selectField.DataCollectorField.DataCollectorFieldReferenceID, _selectField));
                await ViewModel.PersistDraftSubmission(_selectField);

                if (_selectField.HasValue)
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
        if ((!ReadOnly || forceIfReadonly) && _selectField.HasValue)
        {
            _selectField.Value = null;
            await ViewModel.PersistDraftSubmission(_selectField);
        }
    }

    #endregion

    public override void Dispose()
    {
        base.Dispose();
        Children.Clear();
    }
}
