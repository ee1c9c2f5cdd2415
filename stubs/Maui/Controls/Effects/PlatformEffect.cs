// Stand-in for MAUI: PlatformEffect, the platform side of an effect, given the element's platform view as Control.
namespace Microsoft.Maui.Controls
{
    public abstract class PlatformEffectBase : Effect
    {
        internal abstract void SetPlatformViews(object container, object control);

        internal override void Attach(Element element)
        {
            var platformView = (element as VisualElement)?.PlatformView;
            // Container and Control get the same view here; MAUI gives Container the handler's
            // wrapping view when one exists.
            SetPlatformViews(platformView, platformView);
            base.Attach(element);
        }
    }

    public abstract class PlatformEffect<TContainer, TControl> : PlatformEffectBase
        where TContainer : class
        where TControl : class
    {
        public TContainer Container { get; private set; }

        public TControl Control { get; private set; }

        internal override void SetPlatformViews(object container, object control)
        {
            Container = container as TContainer;
            Control = control as TControl;
        }
    }
}

namespace Microsoft.Maui.Controls.Platform
{
    public abstract class PlatformEffect : PlatformEffect<Android.Views.ViewGroup, Android.Views.View>
    {
    }
}
