/*
 * Character lengths for response fields: each amount and the balance use 12, the alternate
 * transaction reference 64.
 */
namespace Oracle.Bridge.Model
{
    public static class OracleRespFieldLens
    {
        public const int CashBackAmount = 12;
        public const int OtherAmount = 12;
        public const int TipAmount = 12;
        public const int TransAmount = 12;
        public const int Balance = 12;
        public const int AlternateTransRef = 64;
    }
}
