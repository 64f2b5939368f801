// Stand-in for the Community.VisualStudio.Toolkit command attribute: marks a command class with its command id.
namespace Community.VisualStudio.Toolkit;

/// <summary>
/// Places a command class under a command set and id. With the id alone, the command set is the GUID of the
/// package that creates the command.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public sealed class CommandAttribute : Attribute
{
    public CommandAttribute(int id)
        : this(Guid.Empty, id)
    {
    }

    public CommandAttribute(string guid, int id)
        : this(new Guid(guid), id)
    {
    }

    private CommandAttribute(Guid guid, int id)
    {
        Guid = guid;
        Id = id;
    }

    /// <summary>The command set; empty means the package's own GUID.</summary>
    public Guid Guid { get; }

    public int Id { get; }

    /// <summary>
    /// Registers the command in the package's container as a singleton, so other classes can take it as a
    /// dependency; the menu then runs that same instance.
    /// </summary>
    public bool Inject { get; set; }
}
