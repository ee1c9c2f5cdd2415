/*
 * Checks two bindings without starting the app: SelectableData.IsSelected against a CheckBox, and
 * NullableDateTimeConverter between a DatePicker and Configuration.LastSyncDateTime.
 */
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Database;

namespace MitaNex.Mobile.Tests;

public class BindingTests
{
    [Fact]
    public void Selectable_item_follows_its_check_box_both_ways()
    {
        var user = new SelectableData<string> { Data = "jane.smith" };
        var checkBox = new CheckBox { BindingContext = user };
        // Binding by path alone takes IsChecked's default mode, which is two-way in MAUI, so both
        // directions are tested.
        checkBox.SetBinding(CheckBox.IsCheckedProperty, nameof(SelectableData<string>.IsSelected));

        checkBox.IsChecked = true;
        Assert.True(user.IsSelected);

        user.IsSelected = false;
        Assert.False(checkBox.IsChecked);
    }

    [Fact]
    public void Nullable_date_converter_keeps_an_unset_date_null_through_a_date_picker()
    {
        var configuration = new Configuration();
        var picker = new DatePicker { BindingContext = configuration };
        picker.SetBinding(DatePicker.DateProperty, new Binding(nameof(Configuration.LastSyncDateTime), BindingMode.TwoWay, new NullableDateTimeConverter()));

        // With LastSyncDateTime null, the picker shows its MinimumDate, and that display value
        // must not be written back as a date.
        Assert.Equal(picker.MinimumDate, picker.Date);
        Assert.Null(configuration.LastSyncDateTime);

        picker.Date = new DateTime(2026, 12, 10);
        Assert.Equal(new DateTime(2026, 12, 10), configuration.LastSyncDateTime);
    }
}
