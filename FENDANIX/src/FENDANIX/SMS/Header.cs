namespace FENDANIX.SMS
{
	/// <summary>
	/// The four fields that open every PDU: command_length, command_id, command_status and
	/// sequence_number.
	/// </summary>
	public class Header
	{
		protected uint          length;
		protected CommandSet    command;
		protected CommandStatus status;
		protected uint          sequence;

		public uint Length
		{
			get { return this.length; }
			set { this.length = value; }
		}

		public CommandSet Command
		{
			get { return this.command; }
			set { this.command = value; }
		}

		public CommandStatus Status
		{
			get { return this.status; }
			set { this.status = value; }
		}

		public uint Sequence
		{
			get { return this.sequence; }
			set { this.sequence = value; }
		}
	}

	/// <summary>
	/// A PDU that can be written to the wire.
	/// </summary>
	public interface IPacket
	{
		byte[] GetBytes();
	}
}
