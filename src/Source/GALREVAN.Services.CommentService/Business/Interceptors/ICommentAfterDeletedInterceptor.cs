/*
 * Post-delete hook that CommentService runs after a single-comment delete, in ascending Order,
 * with the deleted entity and the acting user.
 */
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Business;

namespace GALREVAN.CommentService.Business.Interceptors
{
    /// <summary>
    /// Defines the <see cref="ICommentAfterDeletedInterceptor" />
    /// </summary>
    public interface ICommentAfterDeletedInterceptor
    {
        int Order { get; }

        Task Intercept(Guid applicationId, Communication.Entities.CommentEntity deletedComment, RequestUser actor);

    }
}
