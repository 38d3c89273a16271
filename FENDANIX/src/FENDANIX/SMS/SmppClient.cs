/*
 * Runs one ESME session over a TCP socket. Connect starts ReceiveLoop on a dispatcher thread,
 * sends the bind and blocks until Dispatch stores the bind_resp or the timeout passes; only a
 * successful bind starts the enquire_link timer. ReceiveLoop appends received bytes to the
 * SocketState's memory stream, TakePackets cuts whole PDUs out of it by command_length, and
 * Dispatch parses each by command_id and raises its event through AsyncDispatcher. Close marks the
 * session closing and closes the socket, which ends ReceiveLoop and raises OnDisconnected.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Binary;
using Dispatch;
using Transport;

namespace FENDANIX.SMS
{
	public delegate void PacketEventHandler<T>(SmppClient client, T packet) where T : Header;
	public delegate void DisconnectedEventHandler(SmppClient client, Exception reason);

	/// <summary>
	/// An ESME session with an SMSC over TCP: binds, sends PDUs, and hands every PDU it receives
	/// to its subscribers through AsyncDispatcher. It answers enquire_link, unbind and deliver_sm
	/// by itself and sends enquire_link when the line has been idle for EnquireLinkInterval.
	/// </summary>
	public class SmppClient
	{
		/// <summary>
		/// Holds the socket, stream, receive buffer and the memory stream of not-yet-complete
		/// bytes; it is replaced on every Connect, and ReceiveLoop keeps the instance it started
		/// with.
		/// </summary>
		private SocketState state;
		/// <summary>
		/// Serializes Send across the caller's thread, the timer thread and the receive thread, so
		/// the bytes of two PDUs reach the socket one after the other.
		/// </summary>
		private readonly object sendLock = new object();
		private Timer linkTimer;
		private DateTime lastActivity;
		/// <summary>
		/// Set by Close before the socket is closed, so ReceiveLoop reports the resulting receive
		/// failure with a null reason.
		/// </summary>
		private bool closing;
		/// <summary>
		/// Set by Dispatch on a bind_resp and by ReceiveLoop when it ends, so Connect stops waiting
		/// early if the connection drops.
		/// </summary>
		private ManualResetEvent bindDone;
		private pduBindResp bindResp;

		public event PacketEventHandler<pduBindResp> OnBindResp;
		public event PacketEventHandler<SubmitSmResp> OnSubmitSmResp;
		public event PacketEventHandler<SubmitMultiResp> OnSubmitMultiResp;
		public event PacketEventHandler<DeliverSm> OnDeliverSm;
		public event PacketEventHandler<QuerySmResp> OnQuerySmResp;
		public event PacketEventHandler<GenericNack> OnGenericNack;
		public event PacketEventHandler<pduUnBind> OnUnbind;
		public event PacketEventHandler<pduUnBindResp> OnUnbindResp;
		public event PacketEventHandler<EnquireLink> OnEnquireLink;
		public event PacketEventHandler<EnquireLinkResp> OnEnquireLinkResp;
		/// <summary>
		/// The connection is gone: closed by the peer, broken, or closed on request (reason null).
		/// </summary>
		public event DisconnectedEventHandler OnDisconnected;

		private static readonly TimeSpan EnquireLinkInterval = TimeSpan.FromSeconds(30);

		public bool Connected
		{
			get { return this.state != null && !this.closing && this.state.socket.Connected; }
		}

		/// <summary>
		/// Connects to host:port and sends the bind. Returns the bind_resp, or null when none came
		/// within the timeout; the session stays open only when its status is ESME_ROK.
		/// </summary>
		public pduBindResp Connect(string host, int port, pduBind bind, int timeoutMs)
		{
			Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(host, port);
			this.state = new SocketState();
			this.state.socket = socket;
			this.state.stream = new NetworkStream(socket, false);
			this.closing = false;
			this.bindResp = null;
			this.bindDone = new ManualResetEvent(false);
			this.lastActivity = DateTime.Now;
			// The loop must already be running for the bind_resp to be parsed and bindDone set
			// while this thread blocks below.
			AsyncDispatcher.StartThread(this.ReceiveLoop);
			this.Send(bind);
			// The return value is not checked; whether the bindResp field was filled decides the
			// outcome.
			this.bindDone.WaitOne(timeoutMs);
			pduBindResp resp = this.bindResp;
			if (resp == null || resp.Status != CommandStatus.ESME_ROK)
			{
				this.Close();
				return resp;
			}
			int interval = (int)EnquireLinkInterval.TotalMilliseconds;
			// The first tick comes one interval after the bind, then one each interval; Close
			// disposes the timer.
			this.linkTimer = new Timer(this.OnLinkTimer, null, interval, interval);
			return resp;
		}

		public void Send(IPacket packet)
		{
			byte[] bytes = packet.GetBytes();
			lock (this.sendLock)
			{
				this.state.socket.Send(bytes);
				this.lastActivity = DateTime.Now;
			}
		}

		/// <summary>
		/// Sends unbind, waits up to timeoutMs for the unbind_resp, then closes.
		/// </summary>
		public void Unbind(int timeoutMs)
		{
			if (!this.Connected)
				return;
			ManualResetEvent done = new ManualResetEvent(false);
			PacketEventHandler<pduUnBindResp> handler = delegate { done.Set(); };
			this.OnUnbindResp += handler;
			try
			{
				this.Send(new pduUnBind());
				done.WaitOne(timeoutMs);
			}
			catch (SocketException) { }
			finally
			{
				this.OnUnbindResp -= handler;
				// Runs on timeout and on socket errors too, so the session is closed after every
				// Unbind call.
				this.Close();
			}
		}

		public void Close()
		{
			this.closing = true;
			if (this.linkTimer != null)
			{
				this.linkTimer.Dispose();
				this.linkTimer = null;
			}
			if (this.state != null)
				this.state.socket.Close();
		}

		private void OnLinkTimer(object unused)
		{
			// Example: last send at 0 s and a receive at 10 s; the tick at 30 s sees 20 s and
			// skips, the tick at 60 s sees 50 s and sends, so gaps between enquire_links can
			// approach two intervals.
			if (DateTime.Now - this.lastActivity < EnquireLinkInterval)
				return;
			try
			{
				this.Send(new EnquireLink());
			}
			catch (Exception) { }
		}

		private void ReceiveLoop(object unused)
		{
			SocketState st = this.state;
			Exception reason = null;
			try
			{
				int read;
				// Receive returns 0 when the peer closes the connection, which ends the loop with
				// a null reason.
				while ((read = st.socket.Receive(st.buffer)) > 0)
				{
					st.memoryStream.Write(st.buffer, 0, read);
					this.lastActivity = DateTime.Now;
					// An InvalidDataException from TakePackets ends the loop and becomes the
					// disconnect reason.
					this.TakePackets(st);
				}
			}
			catch (Exception e)
			{
				reason = e;
			}
			if (this.closing)
				reason = null;
			else
				this.Close();
			this.bindDone.Set();
			AsyncDispatcher.RaiseEvent(this.OnDisconnected, this, reason);
		}

		/// <summary>
		/// Takes every whole PDU from the collected bytes and keeps the rest for the next read.
		/// </summary>
		private void TakePackets(SocketState st)
		{
			byte[] data = st.memoryStream.ToArray();
			int offset = 0;
			// Four bytes are needed to read command_length. Example: 40 bytes buffered and the
			// first length is 16, so bytes 0-15 are dispatched; the next length is 30 but only 24
			// bytes remain, so the loop stops and those 24 bytes are kept for the next read.
			while (data.Length - offset >= 4)
			{
				int probe = offset;
				uint length = new ByteBuffer(data).ReadUInt32BigEndian(ref probe);
				if (length < 16)
					throw new InvalidDataException("command_length " + length + " is shorter than a header");
				if (data.Length - offset < length)
					break;
				this.Dispatch(new ByteBuffer(Slice(data, offset, (int)length)));
				offset += (int)length;
			}
			st.memoryStream = new MemoryStream();
			st.memoryStream.Write(data, offset, data.Length - offset);
		}

		private static byte[] Slice(byte[] data, int offset, int count)
		{
			byte[] part = new byte[count];
			Array.Copy(data, offset, part, 0, count);
			return part;
		}

		private void Dispatch(ByteBuffer pdu)
		{
			// command_id sits at bytes 4-7, after command_length; offset is reset so each Parse
			// reads its PDU from the header.
			int offset = 4;
			CommandSet command = (CommandSet)pdu.ReadUInt32BigEndian(ref offset);
			offset = 0;
			// Commands with no case here, such as Outbind, DataSm and AlertNotification, get no
			// reply and raise no event.
			switch (command)
			{
				case CommandSet.BindTransceiverResp:
				case CommandSet.BindTransmitterResp:
				case CommandSet.BindReceiverResp:
					this.bindResp = pduBindResp.Parse(pdu, ref offset);
					this.bindDone.Set();
					AsyncDispatcher.RaiseEvent(this.OnBindResp, this, this.bindResp);
					break;
				case CommandSet.SubmitSmResp:
					AsyncDispatcher.RaiseEvent(this.OnSubmitSmResp, this, SubmitSmResp.Parse(pdu, ref offset));
					break;
				case CommandSet.SubmitMultiResp:
					AsyncDispatcher.RaiseEvent(this.OnSubmitMultiResp, this, SubmitMultiResp.FromBuffer(pdu, ref offset));
					break;
				case CommandSet.DeliverSm:
					// When parsing fails, no deliver_sm_resp is sent and no event is raised.
					DeliverSm deliver = DeliverSm.ParseOrNull(pdu, ref offset);
					if (deliver != null)
					{
						this.Send(deliver.Response);
						AsyncDispatcher.RaiseEvent(this.OnDeliverSm, this, deliver);
					}
					break;
				case CommandSet.QuerySmResp:
					AsyncDispatcher.RaiseEvent(this.OnQuerySmResp, this, QuerySmResp.Parse(pdu, ref offset));
					break;
				case CommandSet.GenericNack:
					AsyncDispatcher.RaiseEvent(this.OnGenericNack, this, GenericNack.Parse(pdu, ref offset));
					break;
				case CommandSet.EnquireLink:
					EnquireLink link = EnquireLink.ParseOrNull(pdu, ref offset);
					this.Send(new EnquireLinkResp(link));
					AsyncDispatcher.RaiseEvent(this.OnEnquireLink, this, link);
					break;
				case CommandSet.EnquireLinkResp:
					AsyncDispatcher.RaiseEvent(this.OnEnquireLinkResp, this, EnquireLinkResp.Parse(pdu, ref offset));
					break;
				case CommandSet.Unbind:
					pduUnBind unbind = pduUnBind.Parse(pdu, ref offset);
					this.Send(new pduUnBindResp(unbind));
					AsyncDispatcher.RaiseEvent(this.OnUnbind, this, unbind);
					// Close sets closing, so the end of ReceiveLoop reports this disconnect with a
					// null reason.
					this.Close();
					break;
				case CommandSet.UnbindResp:
					AsyncDispatcher.RaiseEvent(this.OnUnbindResp, this, pduUnBindResp.Parse(pdu, ref offset));
					break;
			}
		}

		/// <summary>
		/// Decodes short message bytes: UCS-2 big-endian for UCS2 (8 and 24), code page 1251 for
		/// 4, otherwise ASCII.
		/// </summary>
		public static string GetMessageText(byte[] bytes, DataCodings coding)
		{
			if (bytes == null)
				return null;
			return GetEncoding(coding).GetString(bytes);
		}

		public static byte[] GetMessageBytes(string text, DataCodings coding)
		{
			if (text == null)
				return null;
			return GetEncoding(coding).GetBytes(text);
		}

		private static Encoding GetEncoding(DataCodings coding)
		{
			switch (coding)
			{
				case DataCodings.UCS2:
				case DataCodings.UCS2Class0:
					return Encoding.BigEndianUnicode;
				case DataCodings.Octets8bit:
					return Encoding.GetEncoding(1251);
				default:
					return Encoding.ASCII;
			}
		}
	}
}
