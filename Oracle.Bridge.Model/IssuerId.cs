/*
 * Models card issuers as singleton instances, each with a name and a two-digit code. The
 * constructor registers every instance in a static lookup keyed by its lowercased name, so both
 * the explicit string cast and Get resolve names case-insensitively. Get first maps a numeric key
 * to a fixed issuer and only falls back to the name when the key has no case, returning just the
 * code string.
 */
using System;
using System.Collections.Generic;

namespace Oracle.Bridge.Model
{
    public sealed class IssuerId
    {
        // This is the collection of valid enum values. Whenever an enum is created it is added to this collection
        // so do not move or remove this variable/property.
        private static readonly Dictionary<string, IssuerId> instances = new Dictionary<string, IssuerId>();

        public static readonly IssuerId Debit = new IssuerId("Debit", "00");
        public static readonly IssuerId VISA = new IssuerId("VISA", "01");
        public static readonly IssuerId MasterCard = new IssuerId("MasterCard", "02");
        public static readonly IssuerId AmericanExpress = new IssuerId("AmericanExpress", "03");
        public static readonly IssuerId DinersClub = new IssuerId("DinersClub", "04");
        public static readonly IssuerId JCB = new IssuerId("JCB", "05");
        public static readonly IssuerId ChinaUnionPayCredit = new IssuerId("ChinaUnionPayCredit", "06");
        public static readonly IssuerId PrivateLabelCard = new IssuerId("PrivateLabelCard", "07");
        public static readonly IssuerId Others = new IssuerId("Others", "08");
        public static readonly IssuerId ChinaUnionPayDebit = new IssuerId("ChinaUnionPayDebit", "09");
        public static readonly IssuerId DebitSMS = new IssuerId("DebitSMS", "10");
        public static readonly IssuerId BankCard = new IssuerId("BankCard", "11");
        public static readonly IssuerId Discover = new IssuerId("Discover", "12");
        public static readonly IssuerId PayPal = new IssuerId("PayPal", "13");
        public static readonly IssuerId NotUsed14 = new IssuerId("NotUsed14", "14");
        public static readonly IssuerId NotUsed15 = new IssuerId("NotUsed15", "15");
        public static readonly IssuerId UKDM = new IssuerId("UKDM", "16");
        public static readonly IssuerId VISAElectron = new IssuerId("VISAElectron", "17");
        public static readonly IssuerId VISADebit = new IssuerId("VISADebit", "18");
        public static readonly IssuerId Maestro = new IssuerId("Maestro", "19");
        public static readonly IssuerId VPay = new IssuerId("VPay", "20");
        public static readonly IssuerId Alliance = new IssuerId("Alliance", "21");
        public static readonly IssuerId ECChip = new IssuerId("ECChip", "22");
        public static readonly IssuerId GiroCard = new IssuerId("GiroCard", "23");
        public static readonly IssuerId MasterCardDebit = new IssuerId("MasterCardDebit", "24");
        public static readonly IssuerId WeChatPay = new IssuerId("WeChatPay", "25");
        public static readonly IssuerId AliPay = new IssuerId("AliPay", "26");

        private IssuerId(string name, string value)
        {
            Value = value;
            Name = name;
            // Keys by lowercased name, unlike EntryMode, which keys by code; so a code string such
            // as "01" is not a valid key here.
            instances[name.ToLower()] = this;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Looks up by name ignoring case, e.g. "visa" or "Visa" gives VISA; null, empty or unknown
        /// input throws InvalidCastException with a message.
        /// </summary>
        public static explicit operator IssuerId(string str)
        {

            if (string.IsNullOrEmpty(str))
                throw new InvalidCastException("Null or empty input");

            if (instances.TryGetValue(str.ToLower(), out var result))
            {
                return result;
            }

            throw new InvalidCastException($"'{str}' is not a known IssuerId");
        }

        /// <summary>
        /// The numeric key wins over the name: key 4 returns "01" whatever the name says, and keys
        /// 7, 9 and 11 all return the JCB code "05". Any other key, such as 0 or 10, falls through
        /// to the name.
        /// </summary>
        public static string Get(int key, string name)
        {

            switch (key)
            {
                case 1: return Debit.Value;
                case 2: return BankCard.Value;
                case 3: return MasterCard.Value;
                case 4: return VISA.Value;
                case 5: return AmericanExpress.Value;
                case 6: return DinersClub.Value;
                case 8: return PrivateLabelCard.Value;
                case 7:
                case 9:
                case 11: return JCB.Value;
            }

            // Strips spaces and lowercases the name so it matches the lookup keys, e.g. "American
            // Express" becomes "americanexpress" and yields "03"; a null name becomes an empty
            // key.
            var k = name == null ? string.Empty : name.Replace(" ", "").ToLower();

            // An empty or unmatched name defaults to the Debit code "00" rather than failing.
            if (!instances.ContainsKey(k))
                return Debit.Value;

            return instances[k].Value;


        }

        // The public porperties shouldn't change because of "case statements" in switch expressions / statements.
        public string Name { get; }
        public string Value { get; }
    }
}
