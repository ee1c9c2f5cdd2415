using MitaNex.Mobile.Interfaces;

namespace MitaNex.Mobile.Repository;

public partial class MitaNexDatabase : IDatabase
{
}
