/*
 * Wrapper that holds an array of update entries under a property named root.
 */
namespace JalriZa.Backend.AppVersion.Model
{
    class RootObject
    {
        public Aggiornamento[] root { get; set; }
    }
}
