/*
 * After a comment is saved, queues a Hangfire job that recounts the replies under the comment's
 * parent and stores the count in the parent's TolalReply. Top-level comments cause no update.
 */
using GALREVAN.Communication.Business;
using Hangfire;
using GALREVAN.CommentService.PublicApis;
using GALREVAN.Communication.Entities;

namespace GALREVAN.CommentService.Business.Interceptors
{
    public class CommentAfterSavedInterceptor : ICommentAfterSavedInterceptor
    {
        protected readonly ICommentRepository _commentRepository;

        public int Order
        {
            get
            {
                return 100;
            }
        }

        public CommentAfterSavedInterceptor(
            ICommentRepository commentRepository)
        {
            this._commentRepository = commentRepository;
        }

        public virtual Task Intercept(Guid applicationId, CommentEntity comment, GALREVAN.Framework.Business.RequestUser actor)
        {
            BackgroundJob.Enqueue(() => InterceptJob(applicationId, comment, actor));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs after the save has committed, so the new reply is counted; a new reply to a parent
        /// with two replies makes the count 3. Saving the parent through the repository rather than
        /// CommentService stops this interceptor from queueing again for the parent.
        /// </summary>
        public async Task InterceptJob(Guid applicationId, CommentEntity comment, GALREVAN.Framework.Business.RequestUser actor)
        {
            if (comment.ParentId != null)
            {
                var parent = await _commentRepository.FindAsync(applicationId, comment.ParentId.Value);
                var totalReply = await _commentRepository.CountAsync(applicationId, new CommentQueryModel()
                {
                    ParentId = comment.ParentId,
                    ObjectId = comment.ObjectId
                });
                parent.TolalReply = totalReply;
                await _commentRepository.SaveAsync(applicationId, parent, actor.UserId);
            }
        }
    }
}
