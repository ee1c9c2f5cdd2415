/*
 * Holds a settable IAPIClient instance for code that needs API access.
 */
namespace MitaNex.Mobile.API
{
    public class APIClientService
    {
        public MitaNex.Mobile.Interfaces.IAPIClient API { get; set; }
    }
}
