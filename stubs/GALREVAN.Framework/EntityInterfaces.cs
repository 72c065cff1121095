// Stand-in for the maker's framework (GALREVAN.Framework.*), which can't be had.
namespace GALREVAN.Framework.Entities.Interfaces
{
    public interface IIdEntity
    {
        Guid Id { get; }
    }

    public interface ICompletePathEntity
    {
        string CompletePath { get; set; }
    }
}
