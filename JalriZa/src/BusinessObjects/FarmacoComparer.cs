using System.Collections.Generic;

namespace JalriZa.BusinessObjects
{
    /// <summary>
    /// Two drugs are the same when they have the same AIC code.
    /// </summary>
    public class FarmacoComparer : IEqualityComparer<Farmaco>
    {
        public bool Equals(Farmaco x, Farmaco y)
        {
            return x?.AIC == y?.AIC;
        }

        public int GetHashCode(Farmaco obj)
        {
            return obj?.AIC?.GetHashCode() ?? 0;
        }
    }
}
