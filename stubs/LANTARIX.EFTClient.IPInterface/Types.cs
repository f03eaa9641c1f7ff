// Replacement for the outside LANTARIX.EFTClient.IPInterface library (stubs/): the enums and
// value types the bridge uses, with values of this replacement's own.
using System.Collections.Generic;
using System.Linq;
using LANTARIX.MessageFormat;

namespace LANTARIX.EFTClient.IPInterface
{
    /// <summary>
    /// Character-coded; Undefined casts to '\0', meaning no terminal transaction type.
    /// </summary>
    public enum TransactionType
    {
        Undefined = 0,
        Purchase = 'P',
        Refund = 'R',
        Authorisation = 'A',
        Finalise = 'F',
        Reversal = 'V',
        Void = 'X',
        Tip = 'T'
    }

    public enum TerminalApplication
    {
        Default,
        Unknown,
        SoltevanCloud
    }

    public enum SettlementType
    {
        DefaultAsync
    }

    public enum StatusType
    {
        Default
    }

    public enum PanSource
    {
        File,
        Key
    }

    public enum ReceiptPrintModeType
    {
        Off
    }

    public enum EFTPOSKey
    {
        Key0,
        Clear
    }

    public class TxnFlags
    {
        /// <summary>
        /// How the card was read: 'S' swiped, 'K' keyed, 'E' chip, 'C' contactless.
        /// </summary>
        public char CardEntry { get; set; }
    }

    /// <summary>
    /// Purchase-analysis data: named tags.
    /// </summary>
    public class PadField
    {
        public List<PadTag> Tags { get; set; } = new List<PadTag>();

        public void Add(PadTag tag)
        {
            Tags.Add(tag);
        }

        public bool HasTag(string name)
        {
            return GetTag(name) != null;
        }

        public PadTag GetTag(string name)
        {
            return Tags.FirstOrDefault(t => t.Name == name);
        }
    }
}
