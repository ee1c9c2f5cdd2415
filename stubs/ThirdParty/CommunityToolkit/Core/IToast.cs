// Stand-in for CommunityToolkit.Maui.Core: IToast, a short message shown over the app.
namespace CommunityToolkit.Maui.Core;

public interface IToast
{
    string Text { get; }

    ToastDuration Duration { get; }

    Task Show(CancellationToken token = default);
}
