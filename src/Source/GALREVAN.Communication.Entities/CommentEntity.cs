/*
 * Holds one stored comment. The POST route binds this type straight from the request body, and
 * every read route returns it as JSON, so property names double as the wire format.
 */
using GALREVAN.Framework.Entities.Interfaces;

namespace GALREVAN.Communication.Entities
{
    public class CommentEntity : IIdEntity, ICompletePathEntity
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public Guid ObjectId { get; set; }
        public Guid? ParentId { get; set; }
        /// <summary>
        /// Holds ancestor ids joined by '/' and ending with this comment's own id, e.g.
        /// root/reply/deep for a second-level reply, as the tests expect.
        /// </summary>
        public string CompletePath { get; set; }
        public string Message { get; set; }
        public string MetadataContentObjs { get; set; }
        public string RelatedObjsJson { get; set; }
        public int TolalReply { get; set; }
        public bool IsPublish { get; set; }
        public int Status { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public DateTime LastModifiedOnDate { get; set; }
        public Guid CreatedByUserId { get; set; }
        public Guid LastModifiedByUserId { get; set; }
    }
}
