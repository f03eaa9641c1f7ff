using System.Xml.Serialization;

namespace LANTARIX.MessageFormat
{
    /// <summary>
    /// header fields for EFTServer
    /// </summary>
    public class EFTServerXMLHeader
    {
        /// <summary>
        /// terminal ID
        /// </summary>
        public string TID { get; set; }
        /// <summary>
        /// MerchantID
        /// </summary>
        public string MID { get; set; }
        /// <summary>
        /// Message Type
        /// </summary>
        public string MTYPE { get; set; }
    }
}
