/*
 * Treats two matrix items as equal only when both exist and share the same column X and row Y. An
 * item missing either coordinate never matches another item, and the hash code stays consistent
 * with that rule.
 */
namespace vsmPanel.Presentation.Controls
{
    public class ComparerMatrixItem : IEqualityComparer<IMatrixItemViewModel>
    {
        public static bool CanStrictlyCompare(IMatrixItemViewModel? a, IMatrixItemViewModel? b)
        {
            return a != null
                && b != null
                && a.X.HasValue
                && b.X.HasValue
                && a.Y.HasValue
                && b.Y.HasValue;
        }

        public static bool Similar(IMatrixItemViewModel? a, IMatrixItemViewModel? b)
        {
            if (CanStrictlyCompare(a, b))
            {
                return a?.X == b?.X
                    && a?.Y == b?.Y;
            }
            else
            {
                return false;
            }
        }

        public bool Equals(IMatrixItemViewModel? x, IMatrixItemViewModel? y)
        {
            return Similar(x, y);
        }

        public int GetHashCode(IMatrixItemViewModel? obj)
        {
            if (obj != null)
            {
                if (obj.X.HasValue && obj.Y.HasValue)
                {
                    // XOR gives equal cells equal hashes; (2,3) and (3,2) both hash to 1 and are
                    // then told apart by Equals.
                    return obj.X.Value ^ obj.Y.Value;
                }
                else if (obj.X.HasValue)
                {
                    return obj.X.GetHashCode();
                }

                // Only Y or neither coordinate is set here; a Nullable<int> without a value hashes
                // to 0, the same as a null item.
                return obj.Y.GetHashCode();
            }

            return 0;
        }
    }
}
