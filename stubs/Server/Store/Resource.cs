// Stand-in for the MitaNex API server: one resource (api/{Name}) and what its id and reference filters mean.
namespace MitaNex.Server.Store;

internal sealed class Resource
{
    public Resource(string name)
    {
        Name = name;
    }

    public string Name { get; }

    /// <summary>The key GET api/{Name}/{id} looks up.</summary>
    public string OwnId { get; init; }

    /// <summary>The key ?id= filters on.</summary>
    public string Id { get; init; }

    /// <summary>The keys ?referenceId= filters on (any of them may match).</summary>
    public string[] References { get; init; } = [];

    /// <summary>Each record belongs to one user and only that user sees it.</summary>
    public bool PerUser { get; init; }

    /// <summary>Who else may see a record (null: every signed-in user).</summary>
    public Func<Entry, ApiUser, bool> Visible { get; init; }

    /// <summary>When a record last changed for a user, if not its own Modified (e.g. a form newly granted to the user).</summary>
    public Func<Entry, ApiUser, DateTime> ChangedFor { get; init; }

    public List<Entry> Entries { get; } = new();

    public IEnumerable<Entry> VisibleTo(ApiUser user)
    {
        return Entries.Where(e => (!PerUser || e.UserId == user.UserId) && (Visible == null || Visible(e, user)));
    }

    public DateTime Changed(Entry entry, ApiUser user)
    {
        return ChangedFor?.Invoke(entry, user) ?? entry.Modified;
    }
}
