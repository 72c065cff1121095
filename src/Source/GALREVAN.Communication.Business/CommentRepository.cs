/*
 * Stores comments in the communication database, filtering every query by application id, and
 * caches single comments under a key built from application and id. Counts and pages share one
 * filter builder, while FindAsync reads through the cache. Writes stamp audit fields, compute
 * CompletePath from the parent, save, and only then evict cache keys, so the next FindAsync
 * reloads from the database.
 */
using GALREVAN.Communication.Business;
using GALREVAN.Communication.Entities;
using GALREVAN.Communication.DB;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.DB.Extensions;
using GALREVAN.CommentService.PublicApis;
using GALREVAN.CommentService.Business;
using LinqKit;
using Microsoft.EntityFrameworkCore;
namespace GALREVAN.Communication.Business
{
    public class CommentRepository : ICommentRepository
    {
        /// <summary>
        /// Common prefix of the per-comment keys and of the master key removed on every write.
        /// </summary>
        private const string CachePrefix = "Comment-";
        private readonly ICacheService _cacheService;
        private readonly CommunicationDbContext _dataContext;


        public CommentRepository(
            CommunicationDbContext dataContext,
            ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        public virtual async Task<int> CountAsync(Guid applicationId, CommentQueryModel queryModel)
        {
            var queryParameter = BuildQueryExpression(applicationId, queryModel);
            return await queryParameter.CountAsync();
        }

        public virtual async Task<Pagination<CommentEntity>> GetAllAsync(Guid applicationId, CommentQueryModel queryModel)
        {
            var queryParameter = BuildQueryExpression(applicationId, queryModel);
            var order = string.Empty;
            // With no sort or "-CreatedOnDate", results are ordered newest first here. Any other
            // Sort string is handed to GetPagedAsync instead of being applied.
            if (string.IsNullOrWhiteSpace(queryModel.Sort) || queryModel.Sort.Equals("-CreatedOnDate"))
                queryParameter = queryParameter.OrderByDescending(x => x.CreatedOnDate);
            else
                order = queryModel.Sort;
            // Value is safe on both paging fields because BuildQueryExpression has just filled
            // them with defaults.
            return await queryParameter.GetPagedAsync(queryModel.CurrentPage.Value, queryModel.PageSize.Value, order);
        }

        public virtual async Task<CommentEntity> FindAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(applicationId, id);

            // On a cache miss the loader matches both application and id, so an id that belongs to
            // another application is not found.
            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dataContext.Comments.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);

            });
        }

        public virtual async Task<CommentEntity> SaveAsync(Guid applicationId, CommentEntity comment, Guid actorId)
        {
            var currentTime = DateTime.UtcNow;
            // A comment whose Id matches no row in this application, such as Guid.Empty, takes the
            // insert branch.
            var existingComment = await this._dataContext.Comments.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == comment.Id);

            if (existingComment == null)
            {
                // A fresh id is always generated here, so a caller-supplied id that matched
                // nothing is discarded.
                comment.Id = Guid.NewGuid();
                comment.CreatedOnDate = currentTime;
                comment.LastModifiedOnDate = currentTime;
                comment.ApplicationId = applicationId;
                comment.CreatedByUserId = actorId;
                // Must run after the id is assigned, because the path ends with this comment's own
                // id.
                await FillCompletePathInfo(applicationId, comment);
                this._dataContext.Comments.Add(comment);
            }
            else
            {
                // Updates copy only Message, MetadataContentObjs and TolalReply from the caller.
                // Other incoming fields such as ParentId, Status or IsPublish keep their stored
                // values.
                existingComment.LastModifiedOnDate = currentTime;
                existingComment.LastModifiedByUserId = actorId;
                existingComment.Message = comment.Message;

                existingComment.MetadataContentObjs = comment.MetadataContentObjs;
                existingComment.TolalReply = comment.TolalReply;
                // The path is rebuilt from the stored row's ParentId, so it picks up the parent's
                // current path.
                await FillCompletePathInfo(applicationId, existingComment);
            }

            await this._dataContext.SaveChangesAsync();
            // Eviction runs only after the save succeeds. On update, comment.Id equals the stored
            // id because the lookup matched on it.
            InvalidCache(applicationId, comment.Id);
            return comment;
        }

        /// <summary>
        /// ParentId decides between root and child. For a child, the parent is read through
        /// FindAsync and may come from the cache; if that lookup yields null, the comment gets a
        /// root path.
        /// </summary>
        public virtual async Task FillCompletePathInfo(Guid applicationId, CommentEntity comment)
        {
            if (comment.ParentId == null)
                CompletePathExtensions.FillCompletePathInfo(comment, null);
            else
            {
                CommentEntity parent = await this.FindAsync(applicationId, comment.ParentId.Value);
                CompletePathExtensions.FillCompletePathInfo(comment, parent);
            }
        }

        public virtual async Task<CommentEntity> DeleteAsync(Guid applicationId, Guid id)
        {
            var comment = await this._dataContext.Comments.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            if (comment == null)
            {
                throw new ArgumentException(ICommentService.Message_CommentNotFound);
            }

            this._dataContext.Comments.Remove(comment);

            await this._dataContext.SaveChangesAsync();
            InvalidCache(applicationId, comment.Id);
            return comment;
        }

        public virtual async Task<bool> DeleteManyAsync(Guid applicationId, Guid[] deleteIds)
        {
            // All removals share one transaction and one SaveChangesAsync, so either every listed
            // comment is deleted or none is. An empty array commits nothing and returns true.
            using (var transaction = this._dataContext.Database.BeginTransaction())
            {
                try
                {
                    foreach (var id in deleteIds)
                    {
                        var comment = await this._dataContext.Comments.FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
                        if (comment == null)
                        {
                            throw new ArgumentException(ICommentService.Message_CommentNotFound);
                        }
                        _dataContext.Comments.Remove(comment);
                        // Cache keys are evicted before the save; if the save fails, the entries
                        // are simply reloaded on the next read.
                        InvalidCache(applicationId, id);
                    }
                    await this._dataContext.SaveChangesAsync();
                    transaction.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    // Any failure, including a missing id, is rethrown as ArgumentException
                    // carrying only the original message. The uncommitted transaction rolls back
                    // when it is disposed.
                    throw new ArgumentException(ex.Message);
                }

            }

        }

        /// <summary>
        /// CountAsync and GetAllAsync share this builder, so a count matches its pages. It writes
        /// the paging defaults (20 per page, page 1) back into queryModel. Filters that are null,
        /// empty or Guid.Empty are skipped, and the remaining filters are ANDed.
        /// </summary>
        protected virtual IQueryable<CommentEntity> BuildQueryExpression(Guid applicationId, CommentQueryModel queryModel)
        {
            queryModel.PageSize = queryModel.PageSize ?? 20;
            queryModel.CurrentPage = queryModel.CurrentPage ?? 1;
            var expressionQuery = this._dataContext.Comments.Where(q => q.ApplicationId == applicationId);

            if (queryModel.ListTextSearch != null && queryModel.ListTextSearch.Any())
            {
                var predicate = PredicateBuilder.New<CommentEntity>();
                foreach (var item in queryModel.ListTextSearch)
                {
                    // Search terms are ORed as case-insensitive substrings of RelatedObjsJson. For
                    // example, terms abc and Def match rows containing either abc or def.
                    predicate = predicate.Or(x => x.RelatedObjsJson.ToLower().Contains(item.ToLower()));
                }
                expressionQuery = expressionQuery.Where(predicate);
            }
            if (queryModel.ObjectId != null && queryModel.ObjectId != Guid.Empty)
                expressionQuery = expressionQuery.Where(q => q.ObjectId.Equals(queryModel.ObjectId));
           
            if (queryModel.ParentId != null && queryModel.ParentId != Guid.Empty)
                expressionQuery = expressionQuery.Where(q => q.ParentId.Equals(queryModel.ParentId));
            // Unlike the text search, this is a raw substring test on the JSON with no
            // lowercasing.
            if (!String.IsNullOrEmpty(queryModel.RelatedObjIds))
                expressionQuery = expressionQuery.Where(q => q.RelatedObjsJson.Contains(queryModel.RelatedObjIds));
            if (queryModel.IsPublish != null)
                expressionQuery = expressionQuery.Where(q => q.IsPublish == queryModel.IsPublish);
            if (queryModel.ListStatus != null && queryModel.ListStatus.Any())
            {
                var predicate = PredicateBuilder.New<CommentEntity>();
                foreach (var status in queryModel.ListStatus)
                {
                    predicate = predicate.Or(q => q.Status == status);
                }
                expressionQuery = expressionQuery.Where(predicate);
            }

            // The owner filter applies only when IsOwner has any value and OwnerId is set. The
            // value of IsOwner itself is not read.
            if (queryModel.IsOwner != null)
            {
                if (queryModel.OwnerId != null)
                    expressionQuery = expressionQuery.Where(q => q.CreatedByUserId == queryModel.OwnerId);
            }
            return expressionQuery;
        }
        /// <summary>
        /// Removes the item key and also the master key Comment-*; what that second key covers
        /// depends on the cache service.
        /// </summary>
        private void InvalidCache(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(applicationId, id);
            var cacheMasterKey = BuildCacheMasterKey();
            _cacheService.Remove(cacheKey);
            _cacheService.Remove(cacheMasterKey);
        }
        private string BuildCacheKey(Guid applicationId, Guid id)
        {
            return CachePrefix + applicationId.ToString() + "-" + id.ToString();
        }

        private string BuildCacheMasterKey()
        {
            return $"{CachePrefix}*";
        }
    }
}
