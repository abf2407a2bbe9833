/*
 * Reads an Integer or Long leaf widened to long. A null node or any other type, even Short,
 * returns the default, which is -1 unless one is given.
 */
namespace vsmPanel.Transport
{
  public static class ExpressNodeExtensions
  {
    public static long GetValueAsLong(this ExpressNode self, long @default = -1)
    {
      switch (self?.Type)
      {
        case EExpress.eeExpressType_Integer:
          return self.GetValue<int>();

        case EExpress.eeExpressType_Long:
          return self.GetValue<long>();
      }

      return @default;
    }
  }
}
