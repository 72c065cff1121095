// Stand-in for the maker's framework (GALREVAN.Framework.*), which can't be had.
namespace GALREVAN.Framework.Common
{
    public class Pagination<T>
    {
        public List<T> Content { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalRecords { get; set; }
    }
}
