// Stand-in for MAUI: the virtual view interfaces the handlers are typed by.
namespace Microsoft.Maui;

public interface IEntry : IView
{
}

public interface IEditor : IView
{
}

public interface ISearchBar : IView
{
}

public interface IWebView : IView
{
}

public interface IDatePicker : IView
{
    DateTime Date { get; set; }

    DateTime MinimumDate { get; }

    DateTime MaximumDate { get; }
}

public interface ITimePicker : IView
{
    TimeSpan Time { get; set; }
}
