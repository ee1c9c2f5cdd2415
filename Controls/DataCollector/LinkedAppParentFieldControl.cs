/*
 * Draws a grey header block for a linked child form. It shows the parent view model's title, then
 * one label that pairs the parent field's name with its text value. Everything is set once in the
 * constructor, so later changes to the parent field or view model are not shown.
 */
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Controls.DataCollector;

public class LinkedAppParentFieldControl : StackLayout
{
    public LinkedAppParentFieldControl(Field parentField, DataCollectorSubmissionViewModel parentViewModel)
    {
        Spacing = 2;
        Padding = new Thickness(10, 8);
        BackgroundColor = Application.Current.Resources["MitaNexBackgroundGrey"] as Color;

        Children.Add(new Label
        {
            Text = parentViewModel.Title,
            Style = Application.Current.Resources["FormSectionHeaderText"] as Style,
            LineBreakMode = LineBreakMode.WordWrap
        });

        // The name and value are two spans in one formatted label, so they can carry separate
        // styles while wrapping as a single text.
        var formattedText = new FormattedString();
        formattedText.Spans.Add(new Span
        {
            Text = parentField.FieldName + ": ",
            Style = Application.Current.Resources["FormFieldRowLabel"] as Style
        });
        formattedText.Spans.Add(new Span
        {
            Text = parentField.TextValue,
            Style = Application.Current.Resources["FormFieldRowText"] as Style
        });

        Children.Add(new Label { FormattedText = formattedText, LineBreakMode = LineBreakMode.WordWrap });
    }
}
