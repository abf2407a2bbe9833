/*
 * Compares matrix items by column X alone and ignores row Y, so items in the same column count as
 * equal; a null item or a missing X never matches.
 */
namespace vsmPanel.Presentation.Controls
{
    public class ComparerOnlyColumnMatrixItem : IEqualityComparer<IMatrixItemViewModel>
    {
        public static bool MatchColumns(IMatrixItemViewModel? a, int x)
        {
            return a is { X: not null } && a.X == x;
        }

        public static bool MatchColumns(IMatrixItemViewModel? a, IMatrixItemViewModel? b)
        {
            return a is { X: not null } 
                && b is { X: not null }
                && a.X == b.X;
        }

        public bool Equals(IMatrixItemViewModel? x, IMatrixItemViewModel? y)
        {
            return MatchColumns(x, y);
        }

        public int GetHashCode(IMatrixItemViewModel? obj)
        {
            if (obj != null)
            {
                // A missing X hashes to 0, matching the null-item case below, so every equal pair
                // shares a hash.
                return obj.X.GetHashCode();
            }

            return 0;
        }
    }
}
