/*
 * Exposes the comment operations by delegating to the repository. After a single save or delete,
 * it runs the registered interceptors in ascending Order, awaiting each one in turn. Reads and
 * bulk delete pass straight through.
 */
using GALREVAN.Communication.DB;
using GALREVAN.Framework.Common;
using GALREVAN.CommentService.PublicApis;
using GALREVAN.Communication.Entities;
using GALREVAN.Framework.Business;
using GALREVAN.CommentService.Business.Interceptors;

namespace GALREVAN.Communication.Business
{
    public class CommentService : ICommentService
    {

        protected readonly ICommentRepository _commentRepository;
        /// <summary>
        /// Both interceptor lists come from the constructor and may be empty, in which case saves
        /// and deletes run no follow-up work.
        /// </summary>
        protected readonly IEnumerable<ICommentAfterSavedInterceptor> _commentAfterSavedInterceptors;
        protected readonly IEnumerable<ICommentAfterDeletedInterceptor> _commentAfterDeletedInterceptors;

        public CommentService(
            ICommentRepository commentRepository,
            IEnumerable<ICommentAfterSavedInterceptor> commentAfterSavedInterceptors,
            IEnumerable<ICommentAfterDeletedInterceptor> commentAfterDeletedInterceptors)
        {
            _commentRepository = commentRepository;
            _commentAfterSavedInterceptors = commentAfterSavedInterceptors;
            _commentAfterDeletedInterceptors = commentAfterDeletedInterceptors;

        }

        public virtual Task<Pagination<CommentEntity>> GetAllAsync(Guid applicationId, CommentQueryModel queryModel)
        {
            return _commentRepository.GetAllAsync(applicationId, queryModel);
        }

        public virtual Task<int> CountAsync(Guid applicationId, CommentQueryModel queryModel)
        {
            return _commentRepository.CountAsync(applicationId, queryModel);
        }
        public virtual Task<CommentEntity> FindAsync(Guid applicationId, Guid id)
        {
            return _commentRepository.FindAsync(applicationId, id);
        }

        public virtual async Task<CommentEntity> SaveAsync(Guid applicationId, CommentEntity comment, Framework.Business.RequestUser actor)
        {
            // The save completes before any interceptor runs, so interceptors see committed state.
            // The repository's return value is not used; the caller's own object is returned.
            await _commentRepository.SaveAsync(applicationId, comment, actor.UserId);
            foreach (var item in _commentAfterSavedInterceptors.OrderBy(x => x.Order))
            {
                // An interceptor that throws stops the remaining ones, but the save has already
                // been committed.
                await item.Intercept(applicationId, comment, actor);
            }

            return comment;
        }

        public virtual async Task<CommentEntity> DeleteAsync(Guid applicationId, Guid id, Framework.Business.RequestUser actor)
        {

            // With CommentRepository, a missing id throws here, before any interceptor runs.
            var result =  await _commentRepository.DeleteAsync(applicationId, id);
            foreach (var item in _commentAfterDeletedInterceptors.OrderBy(x => x.Order))
            {
                await item.Intercept(applicationId, result, actor);
            }
            return result;
            
        }

        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // No after-deleted interceptors run for bulk deletes.
            return await _commentRepository.DeleteManyAsync(applicationId, deleteIds);
        }
    }
}
