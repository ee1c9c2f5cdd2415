/*
 * Builds every page and view that the app assembly registers through its XAML resource attributes,
 * and checks that a page's named elements, bindings and translated text reach the screen. Create
 * hand-builds arguments for four editor pages. For every other type it calls the constructor with
 * the fewest parameters and fills each argument from Argument. Construction failures are collected
 * rather than thrown, so a single run reports every broken type.
 */
using System.Reflection;
using Microsoft.Maui.Controls.Xaml;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;

namespace MitaNex.Mobile.Tests;

/// <summary>
/// Every page and view of the build opens: its .xaml loads with the app's resources in place (a XAML error is a broken screen).
/// </summary>
[Collection("App")]
public class XamlPagesTests : IClassFixture<AppServer>
{
    private readonly AppServer _server;

    public XamlPagesTests(AppServer server)
    {
        _server = server;
    }

    [Fact]
    public void Every_page_and_view_loads_its_xaml()
    {
        using var session = AppSession.Start(_server);
        session.SignIn();

        var failures = new List<string>();
        // Each XAML file compiled into the assembly adds a XamlResourceIdAttribute naming its
        // type. App is left out because it is the application itself.
        var types = typeof(App).Assembly.GetCustomAttributes<XamlResourceIdAttribute>().Select(a => a.Type).Where(t => t != typeof(App)).ToList();
        foreach (var type in types)
        {
            try
            {
                Assert.NotNull(Create(type));
            }
            catch (Exception ex)
            {
                // Invoking a constructor through reflection wraps its exception in a
                // TargetInvocationException, so the inner message is reported when there is one.
                failures.Add($"{type.Name}: {(ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message}");
            }
        }

        // The lower bound stops the test from passing trivially if the attribute scan finds few
        // types.
        Assert.True(types.Count >= 30, $"only {types.Count} pages and views are in the build");
        Assert.Empty(failures);
    }

    [Fact]
    public void A_page_gets_its_named_elements_bindings_and_translated_text_from_its_xaml()
    {
        using var session = AppSession.Start(_server);

        // LoginPage.xaml: x:Name fields with translated text and placeholders
        var login = session.Run("show");
        Assert.Contains("[UsernameEntry] entry \"\" (placeholder \"Username\")", login);
        Assert.Contains("[SignInButton] button \"Sign In\"", login);

        // AppListView.xaml inside MainPagePhone.xaml: the list and the sync message bound to the view model
        var home = session.SignIn();
        // The count of 3 is the number of apps the signed-in user sees.
        Assert.Contains("[appList] list, 3 items:", home);
        Assert.Matches(@"\[SyncStatus\] ""Last updated: \d", home);
    }

    private static object Create(Type type)
    {
        // the form's editor pages are opened for a field of the record being filled in
        var submission = Guid.NewGuid().ToString();
        // Each field gets a fresh reference id, its control type as the title and the enum value
        // as FieldType.
        DataCollectorField Field(DataCollectorControlType kind) => new() { DataCollectorFieldReferenceID = Guid.NewGuid().ToString(), Title = kind.ToString(), FieldType = (int)kind };
        switch (type.Name)
        {
            case nameof(DrawingPage):
                return new DrawingPage(new DrawingViewModel(new SketchField(Field(DataCollectorControlType.SketchOrSignature), submission, null)), false);
            case nameof(VideoPage):
                var response = new DataCollectorSubmissionField { DataCollectorSubmissionLocalReferenceID = submission, DataCollectorSubmissionFieldReferenceID = Guid.NewGuid().ToString() };
                return new VideoPage(new VideoField(Field(DataCollectorControlType.Video), null, response, [new DataCollectorSubmissionMedia { FileName = "video.mp4", Suffix = "mp4" }]));
            case nameof(ImageCarouselPage):
                var photos = new PhotoField(Field(DataCollectorControlType.Photo), null, submission, null);
                return new ImageCarouselPage(new ImageCarouselViewModel(photos), new DataCollectorSubmissionViewModel(1), photos, false);
            case nameof(SelectOptionPage):
                return new SelectOptionPage(new SelectOptionViewModel());
        }

        // Picks the constructor with the fewest parameters. When several have the same count,
        // First keeps the one listed first.
        var constructor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
        return constructor.Invoke(constructor.GetParameters().Select(p => Argument(p.ParameterType)).ToArray());
    }

    private static object Argument(Type type)
    {
        // Strings get a real title, arrays are empty, value types get their defaults, and every
        // other reference type is null.
        if (type == typeof(string))
        {
            return "Site Inspection";
        }
        if (type.IsArray)
        {
            return Array.CreateInstance(type.GetElementType(), 0);
        }
        if (type.IsValueType)
        {
            return Activator.CreateInstance(type);
        }
        return null;
    }
}
