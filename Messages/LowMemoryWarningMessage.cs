/*
 * Defines an empty message whose type alone carries the signal; it holds no data.
 */
namespace MitaNex.Mobile.Messages;

public class LowMemoryWarningMessage
{
}
