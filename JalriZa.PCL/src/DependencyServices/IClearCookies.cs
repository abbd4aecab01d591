/*
 * Contract with one parameterless method, ClearAllCookies, that returns nothing.
 */
namespace JalriZa.PCL.DependencyServices
{
    public interface IClearCookies
    {
        void ClearAllCookies();
    }
}
