using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Business;
using GALREVAN.CommentService.PublicApis;

namespace GALREVAN.Communication.Business
{
    /// <summary>
    /// Defines the <see cref="ICommentService" />
    /// </summary>
    public interface ICommentService
    {
        /// <summary>
        /// Defines the Message_CommentNotFound
        /// </summary>
        public const string Message_CommentNotFound = "CommentNotFound";

        /// <summary>
        /// The FindAsync
        /// </summary>
        /// <param name="id">The id<see cref="Guid"/></param>
        /// <returns>The <see cref="Task{CommentEntity}"/></returns>
        Task<CommentEntity> FindAsync(Guid applicationId, Guid id);

        /// <summary>
        /// Paged list filtered by queryModel. Null PageSize and CurrentPage default to 20 and 1.
        /// </summary>
        Task<Pagination<CommentEntity>> GetAllAsync(Guid applicationId, CommentQueryModel queryModel);

        /// <summary>
        /// Counts with the same filters as GetAllAsync.
        /// </summary>
        Task<int> CountAsync(Guid applicationId, CommentQueryModel queryModel);
        /// <summary>
        /// The SaveAsync
        /// </summary>
        /// <param name="comment">The comment<see cref="CommentEntity"/></param>
        /// <returns>The <see cref="Task{CommentEntity}"/></returns>
        Task<CommentEntity> SaveAsync(Guid applicationId, CommentEntity comment, RequestUser actor);

        /// <summary>
        /// Throws ArgumentException("CommentNotFound") when absent. Delete interceptors run only
        /// after the delete succeeds.
        /// </summary>
        Task<CommentEntity> DeleteAsync(Guid applicationId, Guid id, RequestUser actor);

        /// <summary>
        /// All or nothing, and no delete interceptors run.
        /// </summary>
        Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);

    }
}
