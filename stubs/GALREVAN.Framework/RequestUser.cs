// Stand-in for the maker's framework (GALREVAN.Framework.*), which can't be had.
namespace GALREVAN.Framework.Business
{
    public class RequestUser
    {
        public Guid UserId { get; set; }
    }
}
