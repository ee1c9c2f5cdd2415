/*
 * Defines an exception type that adds nothing to Exception beyond forwarding the standard message
 * and inner-exception constructors.
 */
namespace MitaNex.Mobile.API
{
    public class APIException : Exception
    {
        public APIException() { }
        public APIException(string message) : base(message) { }
        public APIException(string message, System.Exception innerException) : base(message, innerException) { }

    }
}
