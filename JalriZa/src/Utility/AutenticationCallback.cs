/*
 * Carries an authentication outcome: a value, a query parameter, a validity flag and an error
 * message.
 */
namespace JalriZa.Utility
{
    class AutenticationCallback
    {
        public string Value { get; set; }
        public string QueryParamenter { get; set; }
        public bool ValidAuthentication { get; set; }
        public string ErrorMessage { get; set; }
    }
}
