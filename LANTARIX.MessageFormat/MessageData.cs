using LANTARIX.Util;
using System;
using System.IO;
using System.Xml.Serialization;

namespace LANTARIX.MessageFormat
{
    /// <summary>
    /// MessgeData build data mesg in a data buffer
    /// </summary>
    public class MessageData
    {
        #region private field
        private byte[] data;
        private int dataLength;
        private bool bcd;
        private int bcdLength;
        #endregion

        #region contructors

        /// <summary>
        /// overloaded constructor uses a default size
        /// </summary>
        public MessageData() : this(2048)
        {
        }

        /// <summary>
        /// overloaded constructor with provision for packing the message
        /// </summary>
        /// <param name="size"></param>
        public MessageData(int size)
        {
            data = new byte[size];
            dataLength = 0;
        }

        /// <summary>
        /// overloaded constructors builds message data and stream
        /// by setting the stream
        /// </summary>
        /// <param name="stream">stream to be set as data</param>
        public MessageData(Stream stream)
        {
            // Reads until the buffer is full or the stream ends; Length takes the count actually
            // read.
            data = new byte[stream.Length];
            dataLength = stream.ReadAtLeast(data, data.Length, false);
        }

        /// <summary>
        /// overloaded construtor accepts message data
        /// </summary>
        /// <param name="message">MessageData which needs to be set</param>
        /// <param name="offset">The offset from where data starts</param>
        public MessageData(MessageData message, int offset) : this(message.Length - offset)
        {
            Append(message, offset, message.Length - offset);
        }

        /// <summary>
        /// overloaded constructor to append byte array messages
        /// </summary>
        /// <param name="message">message buffer with data to be appended</param>
        /// <param name="offset">the offset from which the data starts in the buffer</param>
        /// <param name="length">the length of the message</param>
        public MessageData(MessageData message, int offset, int length) : this(length)
        {
            Append(message, offset, length);
        }

        /// <summary>
        /// the overloaded constructor
        /// </summary>
        /// <param name="message">a byte array buffer</param>
        /// <param name="offset">the offset from which the data starts in the buffer</param>
        /// <param name="length">the length of the message</param>
        public MessageData(byte[] message, int offset, int length) : this(length)
        {
            Append(message, offset, length);
        }

        /// <summary>
        /// the overloaded constructor
        /// </summary>
        /// <param name="message">a string data</param>
        public MessageData(string message) : this(message == null ? 0 : message.Length)
        {
            Append(message);
        }
        #endregion

        /// <summary>
        /// reset the data buffer
        /// sets the data length to zero
        /// </summary>
        public void Clear()
        {
            // Only resets the write position; old bytes stay in RawData.
            dataLength = 0;
        }

        /// <summary>
        /// Appends single byte to message buffer
        /// sets the byte value by incrementing the data length
        /// </summary>
        /// <param name="val">byte value to be set</param>
        public void Append(byte val)
        {
            // The capacity never grows, so writing past the array size throws
            // IndexOutOfRangeException.
            data[dataLength++] = val;
        }

        /// <summary>
        /// Appends the buffer with known byte value
        /// repeatedly with count
        /// </summary>
        /// <param name="val">byte value used to insert</param>
        /// <param name="count">the number of times the same value value to be inserted</param>
        public void Append(byte val, int count)
        {
            for (int i = 0; i < count; i++)
                Append(val);
        }

        /// <summary>
        /// Appends a buffer with another buffer
        /// </summary>
        /// <param name="bytes">bytes that will be appended</param>
        /// <param name="offset">the offset from which</param>
        /// <param name="length">the length..</param>
        public void Append(byte[] bytes, int offset, int length)
        {
            for (int i = 0; i < length; i++)
                Append(bytes[offset + i]);
        }

        /// <summary>
        /// To append a MessageData with another message data
        /// </summary>
        /// <param name="message">the message which will be appended</param>
        /// <param name="offset">the offset from which</param>
        /// <param name="length">the length of the data</param>
        public void Append(MessageData message, int offset, int length)
        {
            for (int i = 0; i < length; i++)
                Append(message.RawData[offset + i]);
        }

        public void Append(MessageData msg)
        {
            for (int i = 0; i < msg.Length; i++)
                Append(msg.RawData[i]);
        }

        /// <summary>
        /// Appends string to the message
        /// </summary>
        /// <param name="str">string data to be appended</param>
        public void Append(string str)
        {
            if (str == null)
                return;
            for (int i = 0; i < str.Length; i++)
                Append((byte)str[i]);
        }

        /// <summary>
        /// set specifc index with a bytes within a data buffer
        /// </summary>
        /// <param name="bytes">byte data to be set</param>
        /// <param name="offset">the offset from which</param>
        /// <param name="length">the length</param>
        /// <param name="start">the starting index</param>
        public void Set(byte[] bytes, int offset, int length, int start)
        {
            for (int i = 0; i < length; i++)
                Set(bytes[offset + i], start + i);
        }

        /// <summary>
        /// Set a byte in the data buffer for a known index
        /// </summary>
        /// <param name="val">byte value to be set</param>
        /// <param name="index">the index where the byte value needs to be set</param>
        public void Set(byte val, int index)
        {
            data[index] = val;
        }

        /// <summary>
        ///	send the raw data buffer
        /// </summary>
        public byte[] RawData
        {
            get { return data; }
        }

        /// <summary>
        /// the data length..
        /// </summary>
        public int Length
        {
            get { return dataLength; }
        }

        [XmlIgnore]
        public bool IsBCD
        {
            get { return bcd; }
            set { bcd = value; }
        }

        [XmlIgnore]
        public int BCDLength
        {
            get { return bcdLength; }
            set { bcdLength = value; }
        }

        #region overloaded ToCharArray()
        ///overloaded ToCharArray with specific start index and length
        public char[] ToCharArray(int offset, int length)
        {
            if (data == null)
                return null;
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
                if (offset + i < data.Length)
                    chars[i] = (char)data[offset + i];
            return chars;
        }

        /// <summary>
        /// overlodad ToCharArray with starting offset
        /// char value in the data buffer from a known offset
        /// </summary>
        /// <param name="offset">offset from which cahr array will be formed</param>
        /// <returns>char[] buffer</returns>
        /// <seealso cref="ToCharArray"/>
        public char[] ToCharArray(int offset)
        {
            return ToCharArray(offset, dataLength - offset);
        }

        /// <summary>
        /// char value in the data buffer from a known offset
        /// </summary>
        /// <returns>char[]</returns>
        public char[] ToCharArray()
        {
            return ToCharArray(0, dataLength);
        }
        #endregion

        /// <summary>
        /// returns the bytes within the data buffer from a known offset
        /// </summary>
        /// <param name="offset">the offset value from wich the bytearray needs to be returned</param>
        /// <returns>byte[]</returns>
        /// <seealso cref="ToByteArray"/>
        public byte[] ToByteArray(int offset, int length)
        {
            if (data == null)
                return null;
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
                bytes[i] = data[offset + i];

            return bytes;
        }

        /// <summary>
        /// returns the bytes within the data buffer from zero
        /// </summary>
        /// <returns>byte[] in MessageData from offset zero</returns>
        public byte[] ToByteArray()
        {
            return ToByteArray(0, dataLength);
        }

        #region overloaded ToString()

        /// <summary>
        /// Overrides the ToString of the base class to a string builder.
        /// This will add the message to the string builder which is returned
        /// </summary>
        /// <returns>string</returns>
        public override string ToString()
        {
            // A BCD buffer prints as digits; otherwise each byte becomes one char.
            if (IsBCD)
                return Utils.BcdToAsc(this);
            else
            {
                System.Text.StringBuilder strRes = new System.Text.StringBuilder();
                strRes.Append(ToCharArray());
                return strRes.ToString();
            }
        }

        /// <summary>
        /// overloaded ToString with offset
        /// the message storedn in the buffer is returned from starting point of string builder
        /// </summary>
        /// <param name="offset">the starting offset</param>
        /// <returns>string</returns>
        public string ToString(int offset)
        {
            System.Text.StringBuilder strRes = new System.Text.StringBuilder();
            strRes.Append(ToCharArray(offset));
            return strRes.ToString();
        }

        /// <summary>
        /// overloaded ToString with offset and length
        /// the message storedn in the buffer is returned from starting point of string builder
        /// </summary>
        /// <param name="offset">starting offset</param>
        /// <param name="length">of the data</param>
        /// <returns>string</returns>
        public string ToString(int offset, int length)
        {
            System.Text.StringBuilder strRes = new System.Text.StringBuilder();
            strRes.Append(ToCharArray(offset, length));
            return strRes.ToString();
        }
        /// <summary>
        /// message while returning will be encoded
        /// by checking he data in the buiffer
        /// </summary>
        /// <returns>string value as hex encoded</returns>
        public string ToHexEncodedString()
        {
            byte[] messageBytes = ToByteArray();
            return Utils.HexEncode(messageBytes, messageBytes.Length, true);
        }

        /// <summary>
        /// overloaded ToHexEncodedString with boolean to add space
        /// convert the message buffer into hexencoded string if it is BCD
        /// </summary>
        /// <param name="addSpace"></param>
        /// <returns>string value as hex encoded</returns>
        public string ToHexEncodedString(bool addSpace)
        {
            byte[] messageBytes = ToByteArray();
            if (IsBCD && !addSpace)
                return Utils.HexEncode(messageBytes, messageBytes.Length, addSpace).Substring(0, bcdLength);
            else
                return Utils.HexEncode(messageBytes, messageBytes.Length, addSpace);
        }

        /// <summary>
        /// overloaded EncodedString with offset and length
        /// encode message buffer from the offset of given length
        /// </summary>
        /// <param name="offset">begining offset</param>
        /// <param name="length">the length of the data(buffer)</param>
        /// <returns>string</returns>
        public string ToEncodedString(int offset, int length)
        {
            byte[] messageBytes = ToByteArray(offset, length);
            return Utils.Encode(messageBytes, messageBytes.Length);
        }

        /// <summary>
        /// overloaded ToString with hexEncoded hexEncode
        /// encode the message buffer
        /// </summary>
        /// <returns>string</returns>
        public string ToEncodedString()
        {
            byte[] messageBytes = ToByteArray();
            return Utils.Encode(messageBytes, messageBytes.Length);
        }

        #endregion

        /// <summary>
        /// overloaded IndexOf which sets the offset to zero and calls IndexOf with three parametrs
        /// </summary>
        /// <param name="find">the value that will be searched</param>
        /// <returns>integer value</returns>
        public int IndexOf(String find)
        {
            return IndexOf(find, 0);
        }

        /// <summary>
        /// Finds if data bufer contains part of find value
        /// </summary>
        /// <param name="find">byte value that will be found</param>
        /// <returns>bool value</returns>
        public bool Contains(string find)
        {
            int matchesFound = 0;
            for (int i = 0; i < dataLength; i++)
            {
                // An empty find string throws here, because find[0] does not exist.
                if (data[i] == find[matchesFound])
                {
                    matchesFound++;
                    if (matchesFound == find.Length)
                        return true;
                }
                else
                {
                    // After a partial match, restarts one byte after where it began so overlapping
                    // matches are found; the loop's i++ supplies that one.
                    i = i - matchesFound;
                    matchesFound = 0;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds if data bufer contains part of find value
        /// </summary>
        /// <param name="find">byte value that will be found</param>
        /// <param name="offset">offset value from which the search needs to be performed</param>
        /// <returns>index where the find begins</returns>
        public int IndexOf(string find, int offset)
        {
            int matchesFound = 0;
            for (int i = offset; i < dataLength; i++)
            {
                if (data[i] == find[matchesFound])
                {
                    matchesFound++;
                    if (matchesFound == find.Length)
                        return i - find.Length + 1;
                }
                else
                {
                    i = i - matchesFound;
                    matchesFound = 0;
                }
            }
            return -1;
        }

        public int LastIndexOf(string find)
        {
            int matchesNeeded = find.Length - 1;
            for (int i = dataLength - 1; i >= 0; i--)
            {
                if (data[i] == find[matchesNeeded])
                {
                    matchesNeeded--;
                    if (matchesNeeded == -1)
                        return i;
                }
                else
                {
                    // Moves i to where the partial match began, so the loop's i-- tries the
                    // candidate one byte before it.
                    i = i + find.Length - 1 - matchesNeeded;
                    matchesNeeded = find.Length - 1;
                }
            }
            return -1;
        }
    }
}
