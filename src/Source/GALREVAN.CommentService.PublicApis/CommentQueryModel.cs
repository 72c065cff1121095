/*
 * Carries the optional filter, sort and paging values for a comment list or count request; the API
 * binds each property from the query string through [AsParameters].
 */
namespace GALREVAN.CommentService.PublicApis
{
    public class CommentQueryModel
    {
        public int? CurrentPage { get; set; }
        public int? PageSize { get; set; }
        public string Sort { get; set; }
        public string[] ListTextSearch { get; set; }
        public Guid? ObjectId { get; set; }
        public Guid? ParentId { get; set; }
        public string RelatedObjIds { get; set; }
        public bool? IsPublish { get; set; }
        public int[] ListStatus { get; set; }
        public bool? IsOwner { get; set; }
        public Guid? OwnerId { get; set; }
    }
}
