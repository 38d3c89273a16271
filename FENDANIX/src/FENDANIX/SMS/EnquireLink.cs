/*
 * Models a header-only PDU made of length, command, status and sequence, with no body. A new
 * instance gets a fresh sequence number and a preset length of 16, while instances read from a
 * buffer or copied from a Header keep the received values. Encode writes the three words after a
 * length word, and ParseOrNull wraps Load and returns null on any read failure.
 */
using System;
using System.Text;
using Binary;
using Sequencing;

namespace FENDANIX.SMS {
	public class EnquireLink : Header, IPacket {
		
		public EnquireLink() {
			length = 16;
			command = CommandSet.EnquireLink;
			status = CommandStatus.ESME_ROK;
			sequence = SequenceCounter.NextUInt();
		}
		/// <summary>
		/// Reads exactly four big-endian words, advancing offset by 16; any further bytes are not
		/// examined.
		/// </summary>
		internal EnquireLink(ByteBuffer buf, ref int offset) {
			length = buf.ReadUInt32BigEndian(ref offset);
			command = (CommandSet)buf.ReadUInt32BigEndian(ref offset);
			status = (CommandStatus)buf.ReadUInt32BigEndian(ref offset);
			sequence = buf.ReadUInt32BigEndian(ref offset);
		}

		public EnquireLink(Header head) {
			length = head.Length;
			command = head.Command;
			status = head.Status;
			sequence = head.Sequence;
		}

		internal ByteBuffer Encode() {
			ByteBuffer buf = ByteBuffer.FromUInt32BigEndian((uint)this.command)
				+ ByteBuffer.FromUInt32BigEndian((uint)this.status)
				+ ByteBuffer.FromUInt32BigEndian(this.sequence);
			// The encoded body is 12 bytes, so the length word, counting itself, becomes 16.
			length = Convert.ToUInt32(buf.GetLength()) + 4;
			buf = ByteBuffer.FromUInt32BigEndian(length) + buf;
			return buf;
		}

		private void Load(ByteBuffer d, ref int o) {
			length = d.ReadUInt32BigEndian(ref o);
			command = (CommandSet)d.ReadUInt32BigEndian(ref o);
			status = (CommandStatus)d.ReadUInt32BigEndian(ref o);
			sequence = d.ReadUInt32BigEndian(ref o);
		}
		/// <summary>
		/// The public constructor consumes a sequence number that Load then overwrites; on failure
		/// the caller's offset stays where reading stopped.
		/// </summary>
		internal static EnquireLink ParseOrNull(ByteBuffer d, ref int o) {
			EnquireLink el = new EnquireLink();
			try {
				el.Load(d, ref o);
			}
			catch { el = null; }
			return el;
		}

		byte[] IPacket.GetBytes() {
			return Encode().GetBuffer();
		}
	}
}
