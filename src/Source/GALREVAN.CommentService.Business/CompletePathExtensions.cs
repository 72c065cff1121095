/*
 * Maintains CompletePath, a slash-separated chain of ids from the root comment down. A root gets
 * only its own id, while a child gets its parent's path with its own id appended, and the result
 * is lowercased.
 */
using GALREVAN.Framework.Entities.Interfaces;
namespace GALREVAN.CommentService.Business
{
    public static class CompletePathExtensions
    {
        public static void FillCompletePathInfo(this ICompletePathEntity current, ICompletePathEntity parent)
        {
            if (parent == null)
            {
                if (current != null)
                    current.CompletePath = ((IIdEntity)current).Id.ToString();
                return;
            }
            if (current != null && parent != null)
                current.CompletePath = ReplaceChildPath(current.CompletePath, ((IIdEntity)current).Id.ToString(), parent.CompletePath, ((IIdEntity)parent).Id.ToString()).ToLower();
        }

        private static string ReplaceChildPath(
          string currentPath,
          string currentName,
          string parentPath,
          string parentName)
        {
            // Empty segments and repeated ids are dropped. For example, parent path a/b with id c
            // gives a/b/c, and parent path a/b with id b stays a/b.
            var distinct = (parentPath + "/" + currentName).Split("/", StringSplitOptions.None).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct();
            return String.Join("/", distinct);
        }

    }
}
