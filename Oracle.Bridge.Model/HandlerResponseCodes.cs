/*
 * Codes returned when a request is unlicensed or undecryptable.
 */
namespace Oracle.Bridge.Model
{
    public static class HandlerResponseCodes
    {
        public const string UNLICENSED = "O1";
        public const string UNABLE_TO_DECRYPT = "O2";
    }
}
