/*
 * Key names for stored values, numbered from zero in declaration order.
 */
namespace JalriZa
{
    public enum StoreKeys
    {
        FirstRegistration,
        RVE15,
        RVE18,
        TokenTime
    }
}
