/*
 * Lists transaction type codes as string constants and answers whether a given code is one of
 * them. The check is driven by reflection over the class's own public constants, built once into a
 * code-to-name dictionary on first use, so adding a new constant here is enough to make
 * IsKnownType accept it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oracle.Bridge.Model
{
    public static class OracleTransactionType
    {

        public const string PreAuthorization            = "05";
        public const string ManualAuthorization         = "37";
        public const string IncrementalAuthorization    = "06";
        public const string AuthorizationRelease        = "16";
        public const string Purchase                    = "01";
        public const string SaleAndCash                 = "02";
        public const string SalesCompletion             = "07";
        public const string SalesAdjustment             = "12";
        public const string Refund                      = "03";
        public const string Void                        = "08";
        public const string VoidOfRefund                = "39";
        public const string Reversal                    = "04";
        public const string TransactionInquiry          = "20";
        public const string BalanceInquiry              = "27";
        public const string Settlement                  = "10";
        public const string UpdateTokenBulk             = "42";
        public const string IsOnline                    = "41";
        public const string QuickChipInit               = "44";
        public const string QuickChipCancel             = "46";
        public const string GiftSVCActivateIssue        = "29";
        public const string GiftSVCRedeem               = "30";
        public const string GiftSVCVoid                 = "31";
        public const string GiftSVCReload               = "28";
        public const string GiftSVCCashOut              = "32";
        public const string LineItemAdvice              = "43";
        public const string CheckAuthorization          = "51";
        public const string VoidCheckAuthorization      = "52";
        public const string GetToken                    = "23";
        public const string GetTokenBulk                = "25";
        public const string GetPANBulk                  = "26";
        public const string SaleEnd                     = "45";
        public const string ReadNonPCICard              = "50";
        public const string CancelCurrent               = "53";
        public const string GetCustomerVerification     = "60";
        public const string GetSignature                = "61";
        public const string GetNumericField             = "62";
        public const string GetAlphaNumericField        = "63";
        public const string GetDateField                = "64";
        public const string GetButtonSelection          = "65";
        public const string GetRadioButton              = "66";
        public const string DisplayMessage              = "67";
        public const string DisplayQRCode               = "68";
        public const string CancelQRCode                = "69";


        /// <summary>
        /// Null or empty input returns false before the dictionary is touched; matching is exact
        /// and case-sensitive, so "01" is known but " 01" or "1" is not.
        /// </summary>
        public static bool IsKnownType(string? txnCode)
        {
            return !string.IsNullOrEmpty(txnCode) && _knownTransactionCodes.Value.ContainsKey(txnCode);
        }

        /// <summary>
        /// Collects public static fields that are compile-time constants (IsLiteral) and not
        /// readonly (IsInitOnly), which picks only the const strings above, and maps each value to
        /// its field name, e.g. "01" to "Purchase".
        /// </summary>
        static Dictionary<string, string> CreateKnownTypesDictionary()
        {
            var seedList = typeof(OracleTransactionType).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.FlattenHierarchy)
                            .Where(f => f.IsLiteral && !f.IsInitOnly).ToList();

            var dict = new Dictionary<string, string>();
            seedList.ForEach(constant =>
            {
                // Dictionary.Add throws ArgumentException if two constants share a value, so every
                // new constant needs a code not already used; the error would surface on the first
                // IsKnownType call.
                dict.Add(constant.GetValue(null)!.ToString()!, constant.Name);
            });

            return dict;
        }

        /// <summary>
        /// Defers building the dictionary until IsKnownType first runs; the default Lazy mode
        /// builds it once even under concurrent calls and caches an exception thrown by the
        /// builder.
        /// </summary>
        private static readonly Lazy<Dictionary<string, string>> _knownTransactionCodes =
            new Lazy<Dictionary<string, string>>(CreateKnownTypesDictionary);
    }
}
