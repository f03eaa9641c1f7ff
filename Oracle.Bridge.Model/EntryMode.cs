/*
 * Models a closed set of entry modes as singleton instances, each pairing a display name with a
 * two-digit code. Every instance registers itself in a static lookup keyed by its code, so the
 * explicit string cast can turn a code back into its instance. Get takes a single-character key
 * plus a signature flag and returns only the code string, not an instance.
 */
using System;
using System.Collections.Generic;

namespace Oracle.Bridge.Model
{
    public sealed class EntryMode
    {

        private readonly string name;
        private readonly string value;

        // This is the collection of valid entry modes. Whenever an entry mode is created it is added to this collection
        // so do not move or remove this variable/property.
        private static readonly Dictionary<string, EntryMode> instances = new Dictionary<string, EntryMode>();

        /// <summary>
        /// Each of these initializers calls the private constructor, which writes into the lookup;
        /// they run in textual order after the lookup has been created.
        /// </summary>
        public static readonly EntryMode EMVFallback = new EntryMode("EMVFallback", "10");
        public static readonly EntryMode ProximityMagneticStripeSignVerify = new EntryMode("ProximityMagneticStripeSignVerify", "11");
        public static readonly EntryMode ProximityMagneticStripeNoCVM = new EntryMode("ProximityMagneticStripeNoCVM", "12");
        public static readonly EntryMode ProximityICCSignVerify = new EntryMode("ProximityICCSignVerify", "13");
        public static readonly EntryMode ProximityICCPINVerify = new EntryMode("ProximityICCPINVerify", "14");
        public static readonly EntryMode ProximityICCCustDeviceVerify = new EntryMode("ProximityICCCustDeviceVerify", "15");
        public static readonly EntryMode ProximityICCNoCVM = new EntryMode("ProximityICCNoCVM", "16");
        public static readonly EntryMode SwipeNoPINSignVerify = new EntryMode("SwipeNoPINSignVerify", "17");
        public static readonly EntryMode SwipeWithPIN = new EntryMode("SwipeWithPIN", "18");
        public static readonly EntryMode SwipeNoCVM = new EntryMode("SwipeNoCVM", "19");
        public static readonly EntryMode ManualEntrySignVerify = new EntryMode("ManualEntrySignVerify", "20");
        public static readonly EntryMode ManualEntryNoCVM = new EntryMode("ManualEntryNoCVM", "21");
        public static readonly EntryMode EMVSignVerify = new EntryMode("EMVSignVerify", "22");
        public static readonly EntryMode EMVPINVerify = new EntryMode("EMVPINVerify", "23");
        public static readonly EntryMode EMVPINSignVerify = new EntryMode("EMVPINSignVerify", "24");
        public static readonly EntryMode ICCNoCVM = new EntryMode("ICCNoCVM", "25");
        public static readonly EntryMode EWalletPayment = new EntryMode("EWalletPayment", "26");

        /// <summary>
        /// Registers the instance under its code, not its name; a second instance with the same
        /// code would replace the first in the lookup.
        /// </summary>
        private EntryMode(string name, string value)
        {
            this.value = value;
            this.name = name;
            instances[value] = this;
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Converts a code back to its instance, e.g. (EntryMode)"23" gives EMVPINVerify, while a
        /// name such as "EMVPINVerify" or an unknown code throws InvalidCastException; a null
        /// string makes the dictionary lookup throw ArgumentNullException.
        /// </summary>
        public static explicit operator EntryMode(string str)
        {
            if (instances.TryGetValue(str, out var result))
            {
                return result;
            }

            throw new InvalidCastException();
        }

        /// <summary>
        /// Picks a code from the key and the signature flag: Get('E', true) gives "22" and Get('E')
        /// gives "23"; each listed key lands on a different mode per flag value, except '0', which
        /// gives "10" either way.
        /// </summary>
        public static string Get(char? key, bool signatureReq = false)
        {

            if (signatureReq)
            {
                switch (key)
                {
                    case 'S': return SwipeNoPINSignVerify.Value;
                    case 'K': return ManualEntrySignVerify.Value;
                    case 'E': return EMVSignVerify.Value;
                    case 'C': return ProximityICCSignVerify.Value;
                    case '0': return EMVFallback.Value;
                }
            }
            else
            {
                switch (key)
                {
                    case 'S': return SwipeWithPIN.Value;
                    case 'K': return ManualEntryNoCVM.Value;
                    case 'E': return EMVPINVerify.Value;
                    case 'C': return ICCNoCVM.Value;
                    case '0': return EMVFallback.Value;
                }
            }
            // A null key or any character not listed above also ends here with "10".
            return EMVFallback.Value;
        }

        // The public properties shouldn't change because of "case statements" in switch expressions / statements.
        public string Name { get { return name; } }
        public string Value { get { return value; } }
    }
}
