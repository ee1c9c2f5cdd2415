// Stand-in for the MitaNex API server: a user account; the password is kept only as a salted hash.
using System.Security.Cryptography;
using System.Text;

namespace MitaNex.Server.Store;

internal sealed class ApiUser
{
    private const int Iterations = 10_000;

    private byte[] _salt;
    private byte[] _passwordHash;

    public int UserId { get; set; }

    public string Username { get; set; }

    public string FirstName { get; set; }

    public string Surname { get; set; }

    public string MobileNumber { get; set; }

    public string DocumentReadMessage { get; set; }

    public string PhotoCompression { get; set; }

    public bool CanAssignAppsFromMobile { get; set; }

    public bool CanEditDeleteData { get; set; }

    public bool BypassStartOfDay { get; set; }

    public bool SendSupportLog { get; set; }

    public int? DeviceLogoutTimeMinutes { get; set; }

    public int? VideoMaxLengthInSeconds { get; set; }

    public string FullName => $"{FirstName} {Surname}".Trim();

    public void SetPassword(string password)
    {
        _salt = RandomNumberGenerator.GetBytes(16);
        _passwordHash = Hash(password, _salt);
    }

    public bool CheckPassword(string password)
    {
        return password != null && _passwordHash != null
            && CryptographicOperations.FixedTimeEquals(_passwordHash, Hash(password, _salt));
    }

    private static byte[] Hash(string password, byte[] salt)
    {
        return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, Iterations, HashAlgorithmName.SHA256, 32);
    }
}
