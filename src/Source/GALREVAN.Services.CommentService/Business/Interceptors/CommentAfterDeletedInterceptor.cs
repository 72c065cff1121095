/*
 * After a comment is deleted, queues a Hangfire background job that recounts the replies still
 * under the deleted comment's parent and writes that count to the parent's TolalReply. Intercept
 * returns at once, and the recount runs later.
 */
using GALREVAN.Communication.Business;
using Hangfire;
using GALREVAN.CommentService.PublicApis;

namespace GALREVAN.CommentService.Business.Interceptors
{
    public class CommentAfterDeletedInterceptor : ICommentAfterDeletedInterceptor
    {
        protected readonly ICommentRepository _commentRepository;

        public int Order
        {
            get
            {
                return 100;
            }
        }

        public CommentAfterDeletedInterceptor(
            ICommentRepository commentRepository)
        {
            this._commentRepository = commentRepository;
        }

        public Task Intercept(Guid applicationId, Communication.Entities.CommentEntity deletedComment, GALREVAN.Framework.Business.RequestUser actor)
        {
            // Enqueue serializes the arguments, and the job runs later on an instance that
            // Hangfire creates.
            BackgroundJob.Enqueue(() => InterceptJob(applicationId, deletedComment, actor));
            return Task.CompletedTask;
        }

        /// <summary>
        /// The count filters by ParentId and ObjectId, so a parent with three replies gets 2 after
        /// one is deleted. The parent is saved through the repository rather than CommentService,
        /// so no after-saved interceptor runs for it.
        /// </summary>
        public async Task InterceptJob(Guid applicationId, Communication.Entities.CommentEntity deletedComment, GALREVAN.Framework.Business.RequestUser actor)
        {
            if (deletedComment.ParentId != null)
            {
                var parent = await _commentRepository.FindAsync(applicationId, deletedComment.ParentId.Value);
                var totalReply = await this._commentRepository.CountAsync(applicationId, new CommentQueryModel()
                {
                    ParentId = deletedComment.ParentId,
                    ObjectId = deletedComment.ObjectId
                });
                parent.TolalReply = totalReply;
                await _commentRepository.SaveAsync(applicationId, parent, actor.UserId);
            }
        }
    }
}
