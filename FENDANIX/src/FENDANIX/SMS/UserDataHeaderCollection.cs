/*
 * Holds the information elements of an SMS user data header and converts them to and from bytes.
 * Implicit conversion from a byte array reads a length octet, then repeated identifier, length and
 * data triples up to the declared end. Encode writes each element's encoding after one octet
 * giving their combined length. Elements can also be added directly, or as a three-octet 8-bit
 * concatenation element, and found by position or by identifier.
 */
using System;
using System.Collections;

using Binary;

namespace FENDANIX.SMS
{
    public class UserDataHeaderCollection : CollectionBase
    {
        /// <summary>
        /// Example: bytes {5, 0, 3, a, b, c} give length 5 and end index 6, then one element with
        /// identifier 0, data length 3 and data {a, b, c}.
        /// </summary>
        public static implicit operator UserDataHeaderCollection(byte[] bytes)
        {
            if (bytes == null)
                throw (new ArgumentNullException(nameof(bytes)));

            if (bytes.Length < 1)
                throw (new ArgumentException($"{nameof(bytes)} does not contain a header length", nameof(bytes)));

            var collection = new UserDataHeaderCollection();
            var buffer = new ByteBuffer(bytes);

            int index = 0;
            var length = buffer.ReadByte(ref index);
            // length_end is an index into bytes, so any bytes after the declared header are
            // ignored.
            var length_end = index + length;

            if (length_end > bytes.Length)
                throw (new ArgumentException($"{nameof(bytes)} is shorter than the declared header length", nameof(bytes)));

            while (length_end > index)
            {
                // Each element needs at least its identifier and length octets before the header
                // end.
                if (length_end - index < 2)
                    throw (new ArgumentException($"{nameof(bytes)} contains a truncated information element", nameof(bytes)));

                var iei = buffer.ReadByte(ref index);
                var iedl = buffer.ReadByte(ref index);

                // The declared data length is checked before reading, so no element can extend
                // past the header end.
                if (iedl > length_end - index)
                    throw (new ArgumentException($"{nameof(bytes)} contains an information element that exceeds the header length", nameof(bytes)));

                var ied = buffer.ReadBytes(ref index, iedl);

                collection.Add(new UserDataHeader(iei, iedl, ied));
            }

            return (collection);
        }

        internal ByteBuffer Encode()
        {
            var buffer = new ByteBuffer();

            // An empty collection encodes to an empty buffer, with no length octet.
            if (this.Count > 0)
            {
                var headerBytes = new ByteBuffer();

                foreach (UserDataHeader hdr in this.List)
                    headerBytes += hdr.Encode();

                // Convert.ToByte throws an OverflowException if the encoded elements exceed 255
                // bytes.
                buffer += ByteBuffer.FromByte(Convert.ToByte(headerBytes.GetLength()));
                buffer += headerBytes;
            }

            return (buffer);
        }

        public int Add(InformationElementIdentifiers iei, byte[] data)
        {
            // The data length must fit in one octet, or Convert.ToByte throws.
            var hdr = new UserDataHeader(iei, Convert.ToByte(data.Length), data);

            return (this.Add(hdr));

        }

        public int AddConcatenatedShortMessages8bit(byte msg_ref, byte total, byte seq_num)
        {
            // Data is reference number, total part count and this part's sequence number, one
            // octet each.
            ByteBuffer data =
              ByteBuffer.FromByte(msg_ref) +
              ByteBuffer.FromByte(total) +
              ByteBuffer.FromByte(seq_num);

            var hdr = new UserDataHeader(InformationElementIdentifiers.ConcatMsg08,
                Convert.ToByte(data.GetLength()), data.GetBuffer());

            return (this.Add(hdr));
        }

        public UserDataHeaderCollection()
            : base()
        {

        }

        public UserDataHeader this[InformationElementIdentifiers iei]
        {
            get
            {
                // Only the first element with a matching identifier is returned, and null if none
                // matches.
                foreach (UserDataHeader ud in this.List)
                {
                    if (ud.IEI == iei)
                        return (ud);
                }

                return (null);
            }
        }

        public UserDataHeader this[int index]
        {
            get
            {
                return ((UserDataHeader)this.List[index]);
            }
            set
            {
                this.List[index] = value;
            }
        }

        public int Add(UserDataHeader value)
        {
            return (this.List.Add(value));
        }

        public int IndexOf(UserDataHeader value)
        {
            return (this.List.IndexOf(value));
        }

        public void Insert(int index, UserDataHeader value)
        {
            this.List.Insert(index, value);
        }

        public void Remove(UserDataHeader value)
        {
            this.List.Remove(value);
        }

        public bool Contains(UserDataHeader value)
        {
            return (this.List.Contains(value));
        }

        protected override void OnInsert(int index, object value)
        {

        }

        protected override void OnRemove(int index, object value)
        {

        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {

        }

        protected override void OnValidate(object value)
        {
            // The check compares exact types, so subclasses of UserDataHeader are rejected.
            if (!(value.GetType().Equals(typeof(UserDataHeader))))
                throw (new ArgumentException($"{nameof(value)}", $"{nameof(value)} is null"));
        }
    }
}
