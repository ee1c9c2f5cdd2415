/*
 * Shows a form field whose value is one flat list of SelectOption items spread over several
 * ordered columns, each item tagged with the CascadingColumnId it belongs to. The constructor
 * builds a header and one row per column, and each row's label shows only that column's picks out
 * of the shared value. A row tap or HandleTap runs SelectColumn. SelectColumn asks the user
 * database which options the picks in earlier columns allow, shows them on a modal
 * SelectOptionPage, and writes back the earlier picks plus the new ones. Each accepted change
 * raises FieldValueChanged and saves the draft through the view model. InitialiseControl has to be
 * awaited after construction for linked-app content to appear.
 */
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;

namespace MitaNex.Mobile.Controls.DataCollector;

public class CascadingGlobalDataFieldFieldControl : BaseFieldControl
{
    #region Fields

    private readonly GlobalDataFieldField _globalDataFieldField;
    private readonly List<CascadingColumn> _columns;
    private readonly StackLayout _container;

    #endregion

    #region Construction

    public CascadingGlobalDataFieldFieldControl(GlobalDataFieldField globalDataFieldField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(globalDataFieldField, viewModel, readOnly, openToolTipPDFAction)
    {
        _globalDataFieldField = globalDataFieldField;
        // Columns are kept sorted by SortOrder, and every parent and child rule below relies on
        // that. With no cascading columns there are no rows, and HandleTap does nothing.
        _columns = globalDataFieldField.CascadingColumns?.OrderBy(c => c.SortOrder).ToList() ?? new List<CascadingColumn>();

        var optionPdfTooltip = CreateSelectOptionPdfTooltip(globalDataFieldField);
        // The option PDF tooltip's visibility follows the field's Value through the converter.
        optionPdfTooltip.SetBinding(IsVisibleProperty, new Binding(nameof(GlobalDataFieldField.Value), converter: new SelectOptionPdfTooltipVisibleConverter()));

        var header = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto }
            }
        };

        header.Add(CreateFieldNameLabel(globalDataFieldField.FieldName, globalDataFieldField.IsMandatory), 0, 0);
        header.Add(optionPdfTooltip, 1, 0);

        _container = new StackLayout { header, CreateCascadingGlobalDataFieldTooltip() };

        foreach (var column in _columns)
        {
            _container.Children.Add(CreateColumnRow(column));
        }

        _container.Children.Add(_minSizer);

        ConstructField(_container, globalDataFieldField);
    }

    public async Task InitialiseControl()
    {
        if (IsLinkedApp)
        {
            // The linked-app content is appended after the column rows and _minSizer.
            await CreateLinkedAppLayout();
            _container.Children.Add(LinkedAppControl);
        }
    }

    private View CreateColumnRow(CascadingColumn column)
    {
        // This column's option reference IDs let the converter pick its own entries out of the
        // combined Value.
        var columnOptionReferences = _globalDataFieldField.Options
            .Where(o => o.CascadingColumnId == column.ColumnId)
            .Select(o => o.ReferenceID)
            .ToList();

        var valueLabel = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            Style = Application.Current.Resources[ValueLabelStyleName] as Style
        };

        valueLabel.SetBinding(Label.TextProperty, new Binding(nameof(GlobalDataFieldField.Value), converter: new CascadingMultiSelectConverter(columnOptionReferences)));

        var row = new StackLayout
        {
            AutomationId = column.Title,
            Children =
            {
                CreateFieldNameLabel(column.Title, false, Application.Current.Resources["FormFieldRowLabelBlue"] as Style),
                CreateValueView(valueLabel)
            }
        };

        // Read-only rows get no tap handler.
        if (!ReadOnly)
        {
            row.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () => await SelectColumn(column))
            });
        }

        return row;
    }

    #endregion

    #region Selection

    public async Task HandleTap()
    {
        // Opens the first column with nothing selected, or the first column when all are filled.
        // Example: columns A, B and C with only A filled opens B.
        var column = _columns.FirstOrDefault(c => !SelectedIn(c).Any()) ?? _columns.FirstOrDefault();

        if (column != null)
        {
            await SelectColumn(column);
        }
    }

    private IEnumerable<SelectOption> SelectedIn(CascadingColumn column)
    {
        // A null Value means nothing is selected in any column.
        return _globalDataFieldField.Value?.Where(o => o.CascadingColumnId == column.ColumnId) ?? Enumerable.Empty<SelectOption>();
    }

    private async Task SelectColumn(CascadingColumn column)
    {
        // IsBusy stops a second tap from opening another picker while one is open. A control that
        // won't give up focus also cancels the tap.
        if (IsBusy || ReadOnly || !await UnfocusAllEntryControls())
        {
            return;
        }

        IsBusy = true;

        try
        {
            var parentColumns = _columns.Where(c => c.SortOrder < column.SortOrder).ToList();
            var selectedParents = parentColumns.SelectMany(SelectedIn).ToList();

            // Parents are sorted, so Last() is the column directly above, and it must have a pick.
            // Example: tapping C while B is empty does nothing. The first column has no parents
            // and always opens.
            if (parentColumns.Count > 0 && !selectedParents.Any(o => o.CascadingColumnId == parentColumns.Last().ColumnId))
            {
                return;
            }

            // The returned dictionary is keyed by option ReferenceID. Only its keys are offered,
            // and its values set their display order.
            var available = await ViewModel.UserDatabase.GetCascadingOptionsForColumnAndSelectedParentsAsync(
                column.SortOrder,
                _columns.ToDictionary(c => c.SortOrder, c => c.ColumnId),
                selectedParents.Select(o => o.ReferenceID));

            var selectOptionViewModel = new SelectOptionViewModel
            {
                AllowMultiSelect = _globalDataFieldField.AllowMultiSelect,
                FieldName = column.Title,
                ToolTipText = _globalDataFieldField.ToolTipText ?? string.Empty,
                SelectOptions = new ObservableCollection<SelectableData<SelectOption>>(_globalDataFieldField.Options
                    .Where(o => available.ContainsKey(o.ReferenceID))
                    .OrderBy(o => available[o.ReferenceID])
                    .Select(o => new SelectableData<SelectOption>
                    {
                        Data = o,
                        IsSelected = SelectedIn(column).Any(s => s.ReferenceID == o.ReferenceID)
                    }))
            };

            var page = new SelectOptionPage(selectOptionViewModel) { Title = column.Title };
            await Navigation.PushModalAsync(page);

            // A null result from the page counts as an empty selection.
            var result = await page.GetFieldValue() ?? new List<SelectOption>();

            // The page is only popped if something is still on the modal stack.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }

            // The same set of reference IDs as before, order ignored, means nothing changed, so
            // there is no save and no event.
            if (result.Select(o => o.ReferenceID).ToHashSet().SetEquals(SelectedIn(column).Select(o => o.ReferenceID)))
            {
                return;
            }

            // The new value keeps picks from earlier columns only, so picking again in a column
            // drops every pick in the columns after it. Example: with A, B and C filled, changing
            // B leaves A plus the new B picks, and C empty.
            var newValue = selectedParents.Concat(result).Select(o => new SelectOption(o)).ToList();

            if (newValue.Count > 0)
            {
                // The PDF URL looked up for the whole chain of reference IDs is stored on the last
                // item only.
                newValue.Last().PdfUrl = await ViewModel.UserDatabase.GetCascadingGlobalDataOptionPdfUrlAsync(newValue.Select(o => o.ReferenceID).ToList());
            }

            if (await IsUpdateAllowed(newValue))
            {
                // An empty list is stored as null.
                _globalDataFieldField.Value = newValue.Count > 0 ? newValue : null;
                OnFieldValueChanged(new FieldValueChangedEventArgs(_globalDataFieldField.DataCollectorField.DataCollectorFieldReferenceID, _globalDataFieldField));
                await ViewModel.PersistDraftSubmission(_globalDataFieldField);

                // Focus moves to the next control once every column has a pick.
                if (_columns.All(c => SelectedIn(c).Any()))
                {
                    MoveToNextControl();
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, and finally still clears IsBusy.
            Logging.LogException(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        // forceIfReadonly lets a caller clear a read-only field. No FieldValueChanged is raised
        // here; DataCollectorSectionControl.ClearField raises it after calling this.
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
