/*
 * Base for fields answered on the option page: builds a two-row grid of field label and wrapped
 * value text, bound through the binding the subclass passes, and a tap opens a SelectOptionPage.
 * Subclasses supply the options held now, the page's view model and how the chosen list becomes a
 * value. A choice whose reference IDs differ from those held is checked with IsUpdateAllowed, set
 * on the field, raised as a change and persisted to the draft. InitialiseControl adds the
 * linked-app layout below the grid when the field is a linked app.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;

namespace MitaNex.Mobile.Controls.DataCollector;

/// <summary>
/// A field answered by choosing options on the option page: select, multi-select and global data fields.
/// </summary>
public abstract class OptionsFieldControl : BaseFieldControl
{
    #region Fields

    private readonly StackLayout _container;
    /// <summary>
    /// Kept as a field so column 1 of the value row stays free for views added through
    /// AddBesideValue.
    /// </summary>
    private readonly Grid _grid;

    #endregion

    #region Construction

    protected OptionsFieldControl(Field field, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction,
        BindingBase valueBinding)
        : base(field, viewModel, readOnly, openToolTipPDFAction)
    {
        var valueLabel = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            Style = Application.Current.Resources[ValueLabelStyleName] as Style
        };

        valueLabel.SetBinding(Label.TextProperty, valueBinding);

        _grid = new Grid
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

        _grid.Add(CreateFieldLabel(field.FieldName, field.IsMandatory), 0, 0);
        _grid.Add(CreateValueView(valueLabel), 0, 1);
        _grid.Add(_minSizer, 0, 1);

        _container = new StackLayout { _grid };

        // Read-only controls get no tap handler here, and OnTapped refuses read-only as well.
        if (!ReadOnly)
        {
            _container.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await OnTapped())
            });
        }

        ConstructField(_container, field);
    }

    /// <summary>Shows a view at the right of the field's value.</summary>
    protected void AddBesideValue(View view)
    {
        _grid.Add(view, 1, 1);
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

    /// <summary>The options the field holds now.</summary>
    protected abstract IEnumerable<SelectOption> SelectedOptions { get; }

    protected abstract SelectOptionViewModel CreateOptionsViewModel();

    /// <summary>The field's value for the options chosen on the option page.</summary>
    protected abstract object ValueFor(List<SelectOption> chosen);

    public async Task OnTapped()
    {
        if (IsBusy || ReadOnly || !await UnfocusAllEntryControls())
        {
            return;
        }

        IsBusy = true;

        try
        {
            var page = new SelectOptionPage(CreateOptionsViewModel()) { Title = Field.FieldName };
            await Navigation.PushModalAsync(page);

            // A null result is treated as an empty choice, which counts as a change when the field
            // holds options.
            var chosen = await page.GetFieldValue() ?? new List<SelectOption>();

            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }

            var value = ValueFor(chosen);
            // The value is flattened to reference IDs whether it is a list, a single option or
            // null; e.g. a single select with chosen [A] gives value A and IDs {A}, and a null
            // value gives no IDs.
            var chosenReferences = (value as IEnumerable<SelectOption> ?? (value is SelectOption option ? [option] : [])).Select(o => o.ReferenceID);
            // Comparison is by set of reference IDs, so order and duplicates do not count: chosen
            // B,A against held A,B is unchanged and nothing is saved.
            var changed = !chosenReferences.ToHashSet().SetEquals(SelectedOptions.Select(o => o.ReferenceID));

            if (changed && await IsUpdateAllowed(value))
            {
                Field.SetValue(value);
                OnFieldValueChanged(new FieldValueChangedEventArgs(Field.DataCollectorField.DataCollectorFieldReferenceID, Field));
                await ViewModel.PersistDraftSubmission(Field);

                if (Field.HasValue)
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
        if ((!ReadOnly || forceIfReadonly) && Field.HasValue)
        {
            // Clearing raises no field-value change event.
            Field.ClearValue();
            await ViewModel.PersistDraftSubmission(Field);
        }
    }

    #endregion

    public override void Dispose()
    {
        base.Dispose();
        Children.Clear();
    }
}
