/*
 * A ScrollView exposing a public SetScrollY delegate for other code to assign and invoke.
 */
namespace MitaNex.Mobile.Controls;

public class MitaNexScrollView : ScrollView
{
    public Action<double> SetScrollY;
}
