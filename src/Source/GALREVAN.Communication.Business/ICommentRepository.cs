/*
 * Contract for comment storage, with every operation scoped by an application id. CommentService
 * and the reply-count interceptors use it.
 */
using GALREVAN.Communication.Entities;
using LinqKit;
using GALREVAN.Framework.Common;
using GALREVAN.CommentService.PublicApis;

namespace GALREVAN.Communication.Business;
/// <summary>
/// Defines the <see cref="ICommentRepository" />
/// </summary>
public interface ICommentRepository
{
    Task<Pagination<CommentEntity>>
          GetAllAsync(Guid applicationId, CommentQueryModel queryModel);

    /// <summary>
    /// Takes the same filter as GetAllAsync. The interceptors count replies by passing ParentId and
    /// ObjectId.
    /// </summary>
    Task<int> CountAsync(Guid applicationId, CommentQueryModel queryModel);

    /// <summary>
    /// Reads a single comment; in CommentRepository the read goes through the cache.
    /// </summary>
    Task<CommentEntity> FindAsync(Guid applicationId, Guid id);
    /// <summary>
    /// The SaveAsync
    /// </summary>
    /// <param name="comment">The comment<see cref="CommentEntity"/></param>
    /// <returns>The <see cref="Task{CommentEntity}"/></returns>
    Task<CommentEntity> SaveAsync(Guid applicationId, CommentEntity comment, Guid actorId);

    Task<CommentEntity> DeleteAsync(Guid applicationId, Guid id);

    Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds);
}
