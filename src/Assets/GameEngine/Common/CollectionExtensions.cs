using System.Collections;

namespace Assets.GameEngine.Common
{
    internal static class CollectionExtensions
    {
        /// <summary>
        /// A missing collection counts as empty.
        /// </summary>
        public static int GetCountSafe(this ICollection collection)
        {
            return collection?.Count ?? 0;
        }
    }
}
