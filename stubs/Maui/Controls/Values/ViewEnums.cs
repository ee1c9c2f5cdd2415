// Stand-in for MAUI: the enums views and layouts are configured with.
namespace Microsoft.Maui
{
    public enum ScrollOrientation
    {
        Vertical,
        Horizontal,
        Both,
        Neither,
    }

    public enum ScrollBarVisibility
    {
        Default,
        Always,
        Never,
    }

    public enum Aspect
    {
        AspectFit,
        AspectFill,
        Fill,
        Center,
    }
}

namespace Microsoft.Maui.Controls
{
    public enum ScrollToPosition
    {
        MakeVisible,
        Start,
        Center,
        End,
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal,
    }

    public enum SelectionMode
    {
        None,
        Single,
        Multiple,
    }

    public enum SeparatorVisibility
    {
        Default,
        None,
    }

    public enum ListViewCachingStrategy
    {
        RetainElement = 0,
        RecycleElement = 1,
        RecycleElementAndDataTemplate = 3,
    }

    public enum ToolbarItemOrder
    {
        Default,
        Primary,
        Secondary,
    }

    public enum FlyoutLayoutBehavior
    {
        Default,
        SplitOnLandscape,
        Split,
        Popover,
        SplitOnPortrait,
    }

    public enum EditorAutoSizeOption
    {
        Disabled,
        TextChanges,
    }

    public enum SwipeMode
    {
        Reveal,
        Execute,
    }
}

namespace Microsoft.Maui.Layouts
{
    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = XProportional | YProportional,
        SizeProportional = WidthProportional | HeightProportional,
        All = PositionProportional | SizeProportional,
    }
}
