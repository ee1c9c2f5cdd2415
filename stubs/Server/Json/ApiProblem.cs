// Stand-in for the MitaNex API server: a refused request, answered as {"Message": ...} with its status.
namespace MitaNex.Server.Json;

internal sealed class ApiProblem : Exception
{
    public ApiProblem(int status, string message) : base(message)
    {
        Status = status;
    }

    public int Status { get; }
}
