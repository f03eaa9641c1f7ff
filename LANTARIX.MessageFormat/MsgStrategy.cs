/*
 * Carries a message as separate header and data byte arrays, and lets pack and unpack strategies
 * turn one payload into a list of payloads. The default strategies hand the payload to their child
 * when one is set; otherwise they return it alone in a one-item list, so they either pass it along
 * a chain or end it. Cloning a default strategy also clones its child through the child's own
 * Clone.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LANTARIX.MessageFormat
{
    /// <summary>
    /// Describes the msg payload the given time
    /// </summary>
    public class MsgStrategyPayload
    {
        private byte[] _header;
        private byte[] _data;

        public MsgStrategyPayload()
            : this(null, 0, 0, null, 0, 0)
        { }
        public MsgStrategyPayload(byte[] data)
            : this(null, 0, 0, data, 0, data.Length)
        { }
        public MsgStrategyPayload(byte[] header, byte[] data)
            : this(header, 0, header.Length, data, 0, data.Length)
        { }
        /// <summary>
        /// Copies each slice into a new array, so later changes to the caller's arrays do not reach
        /// the payload. A null array becomes an empty one, which keeps Header and Data non-null
        /// after construction.
        /// </summary>
        public MsgStrategyPayload(byte[] header, int headerOffset, int headerLength, byte[] data, int dataOffset, int dataLength)
        {
            if (header != null)
            {
                _header = new byte[headerLength];
                Buffer.BlockCopy(header, headerOffset, _header, 0, headerLength);
            }
            else
                _header = new byte[0];
            if (data != null)
            {
                _data = new byte[dataLength];
                Buffer.BlockCopy(data, dataOffset, _data, 0, dataLength);
            }
            else
                _data = new byte[0];
        }
        /// <summary>
        /// Returns the post header as the final payload
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            // Header bytes come first, then data; a 2-byte header and 3-byte data give 5 bytes.
            byte[] bytes = new byte[_header.Length + _data.Length];
            Buffer.BlockCopy(Header, 0, bytes, 0, Header.Length);
            Buffer.BlockCopy(Data, 0, bytes, Header.Length, Data.Length);
            return bytes;
        }

        public string GetString(Encoding encoding)
        {
            return encoding.GetString(GetBytes());
        }

        public void AddHeaderPrefix(byte[] b)
        {
            AddHeaderPrefix(b, 0, b.Length);
        }
        public void AddHeaderSuffix(byte[] b)
        {
            AddHeaderSuffix(b, 0, b.Length);
        }
        /// <summary>
        /// Builds a new header array with the slice first, so prefix [X] on header [A, B] gives [X,
        /// A, B]. The suffix form puts the slice after the header instead.
        /// </summary>
        public void AddHeaderPrefix(byte[] b, int offset, int length)
        {
            byte[] header = new byte[Header.Length + length];
            Buffer.BlockCopy(b, offset, header, 0, length);
            Buffer.BlockCopy(Header, 0, header, length, Header.Length);
            _header = header;
        }
        public void AddHeaderSuffix(byte[] b, int offset, int length)
        {
            byte[] header = new byte[Header.Length + length];
            Buffer.BlockCopy(Header, 0, header, 0, Header.Length);
            Buffer.BlockCopy(b, offset, header, Header.Length, length);
            _header = header;
        }

        public byte[] Header
        {
            get { return _header; }
            // Unlike the constructor, the setters keep the given array without copying it.
            set { _header = value; }
        }

        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public int Length { get { return Header.Length + Data.Length; } }
    }

    public class MsgPackStrategyDefault : IMsgPackStrategy, ICloneable
    {
        private IMsgPackStrategy _child;

        IMsgPackStrategy IMsgPackStrategy.Child
        {
            get { return _child; }
            set { _child = value; }
        }

        /// <summary>
        /// Returns the child's result unchanged; with no child, the payload itself comes back as
        /// the only item.
        /// </summary>
        List<MsgStrategyPayload> IMsgPackStrategy.Pack(MsgStrategyPayload msg)
        {
            if (_child != null)
                return _child.Pack(msg);

            return new List<MsgStrategyPayload>(1) { msg };
        }

        object ICloneable.Clone()
        {
            MsgPackStrategyDefault msg = new MsgPackStrategyDefault();
            // The child is cloned rather than shared by reference.
            if (_child != null)
                msg._child = (IMsgPackStrategy)_child.Clone();
            return msg;

        }
    }

    public class MsgUnpackStrategyDefault : IMsgUnpackStrategy, ICloneable
    {
        private IMsgUnpackStrategy _child;

        IMsgUnpackStrategy IMsgUnpackStrategy.Child
        {
            get { return _child; }
            set { _child = value; }
        }

        List<MsgStrategyPayload> IMsgUnpackStrategy.Unpack(MsgStrategyPayload msg)
        {
            // Same pass-through rule as packing: the child's result, or the payload alone.
            if (_child != null)
                return _child.Unpack(msg);

            return new List<MsgStrategyPayload>(1) { msg };
        }

        object ICloneable.Clone()
        {
            MsgUnpackStrategyDefault msg = new MsgUnpackStrategyDefault();
            if (_child != null)
                msg._child = (IMsgUnpackStrategy)_child.Clone();
            return msg;
        }
    }
}
