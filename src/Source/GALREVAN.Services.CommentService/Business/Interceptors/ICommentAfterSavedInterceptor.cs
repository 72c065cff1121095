/*
 * Post-save hook that CommentService runs after each save, in ascending Order, with the saved
 * comment and the acting user.
 */
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Business;

namespace GALREVAN.CommentService.Business.Interceptors
{
    /// <summary>
    /// Defines the <see cref="ICommentAfterSavedInterceptor" />
    /// </summary>
    public interface ICommentAfterSavedInterceptor
    {
        int Order { get; }

        Task Intercept(Guid applicationId, CommentEntity comment, RequestUser actor);

    }
}
