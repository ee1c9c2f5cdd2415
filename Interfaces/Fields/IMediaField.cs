/*
 * Contract for a media field that only reports whether it holds a value.
 */
namespace MitaNex.Mobile.Interfaces.Fields
{
    internal interface IMediaField
    {
        bool HasValue { get; }
    }
}
