/*
 * Builds the list of options shown by a selection view, with each option wrapped in an IsSelected
 * flag. Three constructors turn single-select, multi-select and global data field form fields into
 * that list, marking the options that match the field's current value by ReferenceID. The static
 * factory instead builds a single-select list of document distributor apps followed by a
 * do-not-publish entry. It then marks the chosen app, adding it as a deprecated entry when it is
 * not among the loaded apps.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using System.Collections.ObjectModel;
using Command = Microsoft.Maui.Controls.Command;

namespace MitaNex.Mobile.ViewModels
{
    public class SelectOptionViewModel : BaseViewModel
    {
        /// <summary>
        /// GenerateFileToSiteOptions replaces this collection wholesale rather than updating it in
        /// place.
        /// </summary>
        public ObservableCollection<SelectableData<SelectOption>> SelectOptions { get; set; }
        public bool AllowMultiSelect { get; set; }
        public string StyleName { get; set; }
        public string FieldName { get; set; }
        public string ToolTipText { get; set; }

        public SelectOptionViewModel()
        {
        }

        public SelectOptionViewModel(SelectField selectField)
        {
            AllowMultiSelect = false;

            // Preselects options whose ReferenceID equals the current value's; option order
            // follows selectField.Options.
            SelectOptions = new ObservableCollection<SelectableData<SelectOption>>(
                selectField.Options.Select(o => new SelectableData<SelectOption>
                {
                    Data = o,
                    IsSelected = selectField?.Value?.ReferenceID == o.ReferenceID
                }));

            // Null values become empty strings, so bindings never receive null.
            FieldName = selectField.FieldName ?? string.Empty;
            ToolTipText = selectField.ToolTipText ?? string.Empty;
        }

        public SelectOptionViewModel(MultiSelectField selectField)
        {
            AllowMultiSelect = true;

            SelectOptions = new ObservableCollection<SelectableData<SelectOption>>(
                selectField.Options.Select(o => new SelectableData<SelectOption>
                {
                    Data = o,
                    IsSelected = selectField?.Value != null && selectField.Value.Select(x => x.ReferenceID).Contains(o.ReferenceID)
                }));

            FieldName = selectField.FieldName ?? string.Empty;
            ToolTipText = selectField.ToolTipText ?? string.Empty;
        }

        public SelectOptionViewModel(GlobalDataFieldField selectField)
        {
            // Unlike the other two constructors, this one takes multi-selection from the field
            // itself.
            AllowMultiSelect = selectField.AllowMultiSelect;

            SelectOptions = new ObservableCollection<SelectableData<SelectOption>>(
                selectField.Options.Select(o => new SelectableData<SelectOption>
                {
                    Data = o,
                    IsSelected = selectField?.Value != null && selectField.Value.Select(x => x.ReferenceID).Contains(o.ReferenceID)
                }));

            FieldName = selectField.FieldName ?? string.Empty;
            ToolTipText = selectField.ToolTipText ?? string.Empty;
        }

        public static async Task<SelectOptionViewModel> SelectOptionViewModelForFileToSite(int? selectedApp, string selectAppName)
        {
            var vm = new SelectOptionViewModel();
            vm.AllowMultiSelect = false;

            await vm.GenerateFileToSiteOptions(selectedApp);

            // With selectedApp 0, the appended do-not-publish entry (ID 0) is matched and
            // selected; with null, nothing is selected.
            if (selectedApp is { })
            {
                var selectedOption = vm.SelectOptions.Where(o => o.Data.ID == selectedApp).FirstOrDefault();

                if (selectedOption is { })
                {
                    selectedOption.IsSelected = true;
                }
                else
                {
                    // Keeps a previously chosen app visible and selected even when it is no longer
                    // in the user's app list, placed first and flagged deprecated.
                    vm.SelectOptions.Insert(0, new SelectableData<SelectOption>
                    {
                        Data = new SelectOption()
                        {
                            ID = (int)selectedApp,
                            Title = selectAppName,
                            IsDeprecated = true
                        },
                        IsSelected = true
                    });
                }
            }

            vm.StyleName = "ListItemTextStyleBlue";

            return vm;
        }

        public async Task GenerateFileToSiteOptions(int? selectedApp)
        {
            var userApps = await UserDatabase.GetAppListItemsAsync();

            // Keeps only document distributor apps, all unselected and ordered by title.
            var selectableData = userApps
                .Where(a => a.AppType == AppType.DocumentDistributor)
                .Select(a => new SelectableData<SelectOption>
                {
                    Data = new SelectOption()
                    {
                        ID = a.AppID,
                        Title = a.AppName,
                        IsDeprecated = false
                    },
                    IsSelected = false
                })
                .OrderBy(a => a.Data.Title);

            SelectOptions = new ObservableCollection<SelectableData<SelectOption>>(selectableData);

            // Added after sorting, so the do-not-publish entry always ends the list whatever its
            // title.
            SelectOptions.Add(new SelectableData<SelectOption>()
            {
                Data = new SelectOption()
                {
                    ID = 0,
                    Title = AppResources.DoNotPublish,
                    IsDeprecated = false
                }
            });
        }
    }
}
