using System;
using LANTARIX.Util;
namespace LANTARIX.MessageFormat
{
    /// <summary>
    /// Header structure used in frame message
    /// </summary>
    public class CLNPHeader
    {
        #region variable field
        private byte _id;
        private byte _headerLength;
        private byte _version;
        private byte _lifetime;
        private byte _controlFlag;
        private int _messageLength;
        private byte[] _checksum;
        private byte _destinationLength;
        private string _destination;
        private byte _sourceLength;
        private string _source;
        #endregion

        /// <summary>
        /// default constructor for the CLNPHeader
        /// </summary>
        public CLNPHeader()
        {
            _id = 0x81;
            _headerLength = 0x15;
            _version = 0x01;
            //Lifetime source by EFT LAN
            _lifetime = 0x14;
            //Control flag comes from Eth-Port
            _controlFlag = 0x3c;
            _messageLength = 0;
            _checksum = new byte[2];
            _destinationLength = 0x05;
            _destination = "00000000";
            _sourceLength = 0x05;
            _source = "00000000";
        }

        /// <summary>
        /// packing the header with the message length
        /// </summary>
        /// <param name="messageLength">length of the payload passed to ccv link</param>
        /// <returns>packed header bytes</returns>
        public byte[] Pack(int messageLength)
        {
            byte[] headerByte = new byte[0x15];
            headerByte[0] = _id;
            headerByte[1] = _headerLength;
            headerByte[2] = _version;
            headerByte[3] = _lifetime;
            headerByte[4] = _controlFlag;
            int totalLength = _headerLength + messageLength;
            headerByte[5] = (byte)(totalLength / 0x100);
            headerByte[6] = (byte)(totalLength % 0x100);
            headerByte[7] = _checksum[0];
            headerByte[8] = _checksum[1];
            headerByte[9] = _destinationLength;
            string address = _destination.Trim();
            // An ID of fewer than 10 hex digits is zero-padded to 8 digits and prefixed with "49",
            // so "1" becomes "4900000001", which is 5 bytes.
            if (address.Length < 10)
            { address = "49" + address.PadLeft(8, '0'); }
            Conversions.HexStringToByteArray(address, headerByte, 0x0a);
            headerByte[15] = _sourceLength;
            address = _source.Trim();
            if (address.Length < 10)
            { address = "49" + address.PadLeft(8, '0'); }
            Conversions.HexStringToByteArray(address, headerByte, 0x10);
            return headerByte;
        }

        /// <summary>
        /// unpack the message passed by EFT
        /// </summary>
        /// <param name="src">receive message</param>
        /// <param name="offset">offset on the receive message where the data begins i.e. header</param>
        /// <returns>true on success and false on fail</returns>
        public bool Unpack(byte[] src, int offset)
        {
            try
            {
                _id = src[offset];
                offset++;

                _headerLength = src[offset];
                offset++;

                _version = src[offset];
                offset++;

                _lifetime = src[offset];
                offset++;

                _controlFlag = src[offset];
                offset++;

                // Big-endian, high byte first. The value read here is the total length including
                // the header, not only the payload.
                _messageLength = src[offset] * 0x100;
                offset++;

                _messageLength = _messageLength + src[offset];
                offset++;

                _checksum = new byte[2];
                _checksum[0] = src[offset];
                offset++;

                _checksum[1] = src[offset];
                offset++;

                _destinationLength = src[offset];
                offset++;

                if (!Conversions.ByteArrayToHexString(src, offset, _destinationLength, out _destination))
                {
                    return false;
                }

                // Moves by the length byte read from the message, so an address of any length is
                // skipped.
                offset += _destinationLength;
                _sourceLength = src[offset];
                offset++;

                if (!Conversions.ByteArrayToHexString(src, offset, _sourceLength, out _source))
                {
                    return false;
                }
                offset += _sourceLength;
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// header length for the payload
        /// </summary>
        public byte HeaderLength
        {
            get { return _headerLength; }
            set { _headerLength = value; }
        }

        /// <summary>
        /// CLNP version number 01
        /// </summary>
        public byte Version
        {
            get { return _version; }
            set { _version = value; }
        }

        /// <summary>
        /// life time for the CLNP packet
        /// </summary>
        public byte Lifetime
        {
            get { return _lifetime; }
            set { _lifetime = value; }
        }

        /// <summary>
        /// Control flag ; ide-port for the CLNP packet
        /// </summary>
        public byte ControlFlag
        {
            get { return _controlFlag; }
            set { _controlFlag = value; }
        }

        /// <summary>
        /// message length for payload
        /// </summary>
        public int MessageLength
        {
            get { return _messageLength; }
            set { _messageLength = value; }
        }

        /// <summary>
        /// Checksum for CLNP that is 2byte long and default to 0
        /// </summary>
        public byte[] Checksum
        {
            get { return _checksum; }
            set { _checksum = value; }
        }

        /// <summary>
        /// Length of the Destination field by default 5 bytes
        /// </summary>
        public byte DestinationLength
        {
            get { return _destinationLength; }
            set { _destinationLength = value; }
        }

        /// <summary>
        /// The Destination Id e.g. for integrated 4900000001
        /// </summary>
        public string Destination
        {
            get { return _destination; }
            set { _destination = value??""; }
        }

        /// <summary>
        /// Length of the Source field by default 5 bytes
        /// </summary>
        public byte SourceLength
        {
            get { return _sourceLength; }
            set { _sourceLength = value; }
        }

        /// <summary>
        /// The Source Id e.g. for integrated 4900000004
        /// </summary>
        public string Source
        {
            get { return _source; }
            set { _source = value??""; }
        }

        /// <summary>
        /// id as defined in ccv spec by default initialized in constructor as 129
        /// </summary>
        public byte Id
        {
            get { return _id; }
            set { _id = value; }
        }
    }
}
