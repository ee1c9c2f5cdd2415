// Stand-in for the MitaNex API server: everything the server knows, in memory (seeded by SeedLoader).
using System.Security.Cryptography;
using MitaNex.Mobile.Models.API.RequestModel;
using MitaNex.Mobile.Models.API.ResponseModel;

namespace MitaNex.Server.Store;

internal sealed class ApiStore
{
    public const int PageSize = 50;

    private readonly Dictionary<string, Resource> _resources;
    private readonly Dictionary<string, ApiUser> _tokens = new(StringComparer.Ordinal);

    public ApiStore()
    {
        _resources = ResourceCatalog.Declare(this).ToDictionary(r => r.Name, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Held by every request while it reads or changes the store.</summary>
    public object Gate { get; } = new();

    public HashSet<string> ApiKeys { get; } = new(StringComparer.Ordinal);

    public int MinimumPasswordLength { get; set; } = 8;

    public VersionRelease MobileVersion { get; set; } = new();

    public List<ApiUser> Users { get; } = new();

    /// <summary>Documents by reference (library documents, tooltip documents), served to signed-in users.</summary>
    public Dictionary<Guid, StoredFile> Files { get; } = new();

    /// <summary>Public files at MediaUploads/{reference}{.suffix}: uploaded form media, global data field option PDFs.</summary>
    public Dictionary<Guid, StoredFile> MediaUploads { get; } = new();

    /// <summary>scheme://host:port the server is reached at, for the URLs it hands out.</summary>
    public string PublicBaseAddress { get; set; } = string.Empty;

    public Resource this[string name] => _resources[name];

    public bool TryGetResource(string name, out Resource resource)
    {
        return _resources.TryGetValue(name, out resource);
    }

    public Entry Add(string resource, object model, DateTime? modified = null, int? userId = null)
    {
        var entry = new Entry(model, modified ?? DateTime.UtcNow, userId);
        _resources[resource].Entries.Add(entry);
        return entry;
    }

    public int NextId(string resource, string key)
    {
        return _resources[resource].Entries.Select(e => Convert.ToInt32(e.Get(key) ?? 0)).DefaultIfEmpty(0).Max() + 1;
    }

    public ApiUser FindUser(string username)
    {
        return Users.FirstOrDefault(u => string.Equals(u.Username, username?.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    public string IssueToken(ApiUser user)
    {
        var token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        _tokens[token] = user;
        return token;
    }

    public ApiUser UserOfToken(string token)
    {
        return token != null && _tokens.TryGetValue(token, out var user) ? user : null;
    }

    public bool MayUseForm(ApiUser user, object formReferenceId)
    {
        return FormPermission(user, formReferenceId) != null;
    }

    public bool MayUseLibrary(ApiUser user, object documentDistributorId)
    {
        return LibraryAssignment(user, documentDistributorId) != null;
    }

    /// <summary>The user's permission on a form (its Modified is when it was granted).</summary>
    public Entry FormPermission(ApiUser user, object formReferenceId)
    {
        var reference = formReferenceId?.ToString();
        return reference == null
            ? null
            : this["AppUserPermissions"].Entries.FirstOrDefault(e => e.Matches("UserId", user.UserId.ToString()) && e.Matches("AppId", reference));
    }

    /// <summary>The user's assignment to a document library (its Modified is when it was made).</summary>
    public Entry LibraryAssignment(ApiUser user, object documentDistributorId)
    {
        var id = documentDistributorId?.ToString();
        return id == null
            ? null
            : this["DocumentDistributorAssignments"].Entries.FirstOrDefault(e => e.Matches("UserId", user.UserId.ToString()) && e.Matches("DocumentDistributorId", id));
    }

    /// <summary>Lets a user use a form (an AppUserPermission).</summary>
    public void GrantForm(FormModel form, int userId, DateTime? modified = null)
    {
        if (!this["AppUserPermissions"].Entries.Any(e => e.Matches("AppId", form.FormReferenceId.ToString()) && e.Matches("UserId", userId.ToString())))
        {
            Add("AppUserPermissions", new AppUserPermissionModel { AppId = form.FormReferenceId.ToString(), UserId = userId }, modified)
                .With("FormId", form.FormId)
                .With("FormReferenceId", form.FormReferenceId);
        }
    }

    /// <summary>Lets a user use a document library.</summary>
    public void AssignLibrary(int documentDistributorId, int userId, DateTime? modified = null)
    {
        if (LibraryAssignment(new ApiUser { UserId = userId }, documentDistributorId) == null)
        {
            Add("DocumentDistributorAssignments", new DocumentDistributorAssignmentRequestModel { DocumentDistributorId = documentDistributorId, UserId = userId }, modified);
        }
    }

    /// <summary>Makes a server-relative URL ("MediaUploads/x.pdf") absolute.</summary>
    public string AbsoluteUrl(string url)
    {
        if (string.IsNullOrEmpty(url) || Uri.IsWellFormedUriString(url, UriKind.Absolute))
        {
            return url;
        }
        return PublicBaseAddress.TrimEnd('/') + "/" + url.TrimStart('/');
    }
}

internal sealed class VersionRelease
{
    public string MinimumVersion { get; set; } = "1.0.0";

    public string LatestVersion { get; set; } = "1.0.0";

    public string UpgradeMessage { get; set; }
}

internal sealed record StoredFile(string FileName, string MimeType, byte[] Content);
