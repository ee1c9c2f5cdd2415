/*
 * Stores the command and its parameter as attached properties on any bindable view, where the
 * platform long-press effect can read them. The static Get and Set pairs let XAML and code set
 * these values on a view.
 */
using System.Windows.Input;

namespace MitaNex.Mobile.Effects
{
    /// <summary>
    /// Runs a command when the element is pressed and held. The platform effect registered for it detects the press.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        /// <summary>
        /// The registered name "Command" matches the GetCommand and SetCommand suffix, which lets
        /// XAML resolve LongPressedEffect.Command; it defaults to null.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);

        public static ICommand GetCommand(BindableObject view)
        {
            return (ICommand)view.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject view, ICommand value)
        {
            view.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(BindableObject view)
        {
            return view.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(BindableObject view, object value)
        {
            view.SetValue(CommandParameterProperty, value);
        }
    }
}
