// SMSC STAND-IN. The SMSC is a server that can't be had here; this is a small working replacement
// for trying and testing the program: an SMPP 3.4 server on 127.0.0.1 that accepts binds with the
// system id and password it was given, answers submit_sm and submit_multi with fresh message ids,
// refuses a destination that is not a phone number, sends a delivery receipt where
// registered_delivery asks for one and waits for its
// deliver_sm_resp, and answers enquire_link and unbind.
//
//   mono SmscStandIn.exe <port> <system_id> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmscStandIn
{
    public class Smsc
    {
        private readonly string systemId;
        private readonly string password;
        private readonly TcpListener listener;
        private readonly List<Socket> sessions = new List<Socket>();
        private int nextMessageId;
        private int nextSequence;
        private int receiptsAcknowledged;

        public Smsc(int port, string systemId, string password)
        {
            this.systemId = systemId;
            this.password = password;
            this.listener = new TcpListener(IPAddress.Loopback, port);
        }

        public int Port
        {
            get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// How many delivery receipts the ESMEs have answered with deliver_sm_resp.
        /// </summary>
        public int ReceiptsAcknowledged
        {
            get { return this.receiptsAcknowledged; }
        }

        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: SmscStandIn.exe <port> <system_id> <password>");
                Environment.Exit(2);
            }
            Smsc smsc = new Smsc(int.Parse(args[0]), args[1], args[2]);
            smsc.Start();
            Console.WriteLine("SMSC stand-in listening on 127.0.0.1:" + smsc.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.AcceptLoop) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            this.listener.Stop();
            lock (this.sessions)
            {
                foreach (Socket s in this.sessions)
                    s.Close();
            }
        }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    Socket s = this.listener.AcceptSocket();
                    lock (this.sessions)
                        this.sessions.Add(s);
                    new Thread(() => this.Serve(s)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        private void Serve(Socket socket)
        {
            bool bound = false;
            var pending = new Dictionary<uint, string>();
            try
            {
                byte[] pdu;
                while ((pdu = ReadPdu(socket)) != null)
                {
                    var r = new Reader(pdu);
                    uint command = r.UInt();
                    r.UInt();
                    uint sequence = r.UInt();
                    switch (command)
                    {
                        case 0x00000001:
                        case 0x00000002:
                        case 0x00000009:
                            string id = r.CString(), pwd = r.CString();
                            // All three bind types are checked only by system id and password, and
                            // a bind on an already bound session is answered again, where SMPP 3.4
                            // gives ESME_RALYBND.
                            uint status = id != this.systemId ? 0x0Fu : pwd != this.password ? 0x0Eu : 0u;
                            bound = status == 0;
                            Log("bind " + id + ": status " + status);
                            Send(socket, new Writer().UInt(command | 0x80000000).UInt(status).UInt(sequence).CString("SMSC"));
                            break;
                        case 0x00000004:
                        case 0x00000021:
                            // bound is set by any bind type, so a receiver-only session may submit
                            // and a transmitter-only one is sent receipts, which SMPP 3.4 keeps
                            // apart.
                            if (!bound)
                            {
                                Send(socket, new Writer().UInt(command | 0x80000000).UInt(0x04).UInt(sequence));
                                break;
                            }
                            this.Submit(socket, r, command, sequence, pending);
                            break;
                        case 0x80000005:
                            lock (pending)
                            {
                                if (pending.TryGetValue(sequence, out string acked))
                                {
                                    pending.Remove(sequence);
                                    Interlocked.Increment(ref this.receiptsAcknowledged);
                                    Log("receipt for " + acked + " acknowledged");
                                }
                            }
                            break;
                        case 0x00000015:
                            Send(socket, new Writer().UInt(0x80000015).UInt(0).UInt(sequence));
                            break;
                        case 0x00000006:
                            Send(socket, new Writer().UInt(0x80000006).UInt(0).UInt(sequence));
                            Log("unbind");
                            socket.Close();
                            return;
                        default:
                            if ((command & 0x80000000) == 0)
                                Send(socket, new Writer().UInt(0x80000000).UInt(0x03).UInt(sequence));
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Log("session closed: " + e.Message);
            }
            finally
            {
                socket.Close();
            }
        }

        /// <summary>
        /// Answers a submit_sm or submit_multi with a fresh message id and, where
        /// registered_delivery asks for one, sends each destination's delivery receipt.
        /// </summary>
        private void Submit(Socket socket, Reader r, uint command, uint sequence, Dictionary<uint, string> pending)
        {
            r.CString();
            r.Byte(); r.Byte();
            string source = r.CString();
            var destinations = new List<string>();
            if (command == 0x00000004)
            {
                r.Byte(); r.Byte();
                destinations.Add(r.CString());
            }
            else
            {
                int count = r.Byte();
                for (int i = 0; i < count; i++)
                {
                    byte flag = r.Byte();
                    if (flag == 1) { r.Byte(); r.Byte(); }
                    string address = r.CString();
                    // A distribution-list entry (flag 2) is read and dropped, so it gets no check
                    // and no receipt, where an SMSC expands the list.
                    if (flag == 1) destinations.Add(address);
                }
            }
            byte esmClass = r.Byte();
            r.Byte(); r.Byte();
            // schedule_delivery_time and validity_period are read and ignored; each message counts
            // as delivered at once.
            r.CString(); r.CString();
            byte registered = r.Byte();
            r.Byte();
            byte coding = r.Byte();
            r.Byte();
            // Only short_message is read; optional parameters after it, message_payload among
            // them, are ignored.
            byte[] message = r.Bytes(r.Byte());
            int skip = (esmClass & 0x40) != 0 && message.Length > 0 ? message[0] + 1 : 0;
            Encoding encoding = coding == 8 || coding == 24 ? Encoding.BigEndianUnicode : Encoding.ASCII;
            string text = encoding.GetString(message, Math.Min(skip, message.Length), Math.Max(message.Length - skip, 0));

            // A destination that is not a phone number is refused, as an SMSC refuses it.
            if (destinations.Exists(d => !System.Text.RegularExpressions.Regex.IsMatch(d, "^[+]?[0-9]+$")))
            {
                // For submit_multi the whole request is refused here, where an SMSC delivers to
                // the valid destinations and lists the failed ones in unsuccess_sme.
                Send(socket, new Writer().UInt(command | 0x80000000).UInt(0x0B).UInt(sequence));
                Log("submit to " + string.Join(",", destinations) + " refused: invalid destination");
                return;
            }
            string messageId = Interlocked.Increment(ref this.nextMessageId).ToString("X8");
            var resp = new Writer().UInt(command | 0x80000000).UInt(0).UInt(sequence).CString(messageId);
            if (command == 0x00000021)
                resp.Byte(0);
            Send(socket, resp);
            Log("submit " + messageId + " from " + source + " to " + string.Join(",", destinations) + ": " + text);
            if ((registered & 0x03) == 0)
                return;

            // Every receipt reports stat:DELIVRD and err:000, with the same submit and done dates,
            // whatever the destination.
            string date = DateTime.Now.ToString("yyMMddHHmm");
            string receipt = "id:" + messageId + " sub:001 dlvrd:001 submit date:" + date + " done date:" + date
                + " stat:DELIVRD err:000 text:" + (text.Length > 20 ? text.Substring(0, 20) : text);
            byte[] receiptBytes = Encoding.ASCII.GetBytes(receipt);
            foreach (string destination in destinations)
            {
                uint seq = (uint)Interlocked.Increment(ref this.nextSequence);
                lock (pending)
                    pending[seq] = messageId;
                Send(socket, new Writer().UInt(0x00000005).UInt(0).UInt(seq).CString("")
                    .Byte(1).Byte(1).CString(destination).Byte(0).Byte(0).CString(source)
                    .Byte(0x04).Byte(0).Byte(0).CString("").CString("").Byte(0).Byte(0).Byte(0).Byte(0)
                    .Byte((byte)receiptBytes.Length).Bytes(receiptBytes)
                    .UInt16(0x001E).UInt16((ushort)(messageId.Length + 1)).CString(messageId)
                    .UInt16(0x0427).UInt16(1).Byte(2));
            }
        }

        private static byte[] ReadPdu(Socket socket)
        {
            byte[] head = ReadExactly(socket, 4);
            if (head == null)
                return null;
            int length = (head[0] << 24) | (head[1] << 16) | (head[2] << 8) | head[3];
            if (length < 16)
                throw new InvalidDataException("command_length " + length);
            return ReadExactly(socket, length - 4);
        }

        private static byte[] ReadExactly(Socket socket, int count)
        {
            byte[] data = new byte[count];
            int done = 0;
            while (done < count)
            {
                int read = socket.Receive(data, done, count - done, SocketFlags.None);
                if (read == 0)
                    return null;
                done += read;
            }
            return data;
        }

        private static void Send(Socket socket, Writer body)
        {
            byte[] bytes = body.ToPdu();
            lock (socket)
                socket.Send(bytes);
        }

        private static void Log(string text)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + text);
        }

        private class Reader
        {
            private readonly byte[] data;
            private int offset;

            public Reader(byte[] data) { this.data = data; }

            public byte Byte() { return this.data[this.offset++]; }

            public uint UInt()
            {
                uint v = 0;
                for (int i = 0; i < 4; i++)
                    v = (v << 8) | this.Byte();
                return v;
            }

            public string CString()
            {
                int start = this.offset;
                while (this.data[this.offset] != 0)
                    this.offset++;
                return Encoding.ASCII.GetString(this.data, start, this.offset++ - start);
            }

            public byte[] Bytes(int count)
            {
                byte[] part = new byte[count];
                Array.Copy(this.data, this.offset, part, 0, count);
                this.offset += count;
                return part;
            }
        }

        private class Writer
        {
            private readonly List<byte> body = new List<byte>();

            public Writer Byte(byte b) { this.body.Add(b); return this; }
            public Writer Bytes(byte[] b) { this.body.AddRange(b); return this; }
            public Writer UInt16(ushort v) { return this.Byte((byte)(v >> 8)).Byte((byte)v); }
            public Writer UInt(uint v) { return this.UInt16((ushort)(v >> 16)).UInt16((ushort)v); }
            public Writer CString(string s) { return this.Bytes(Encoding.ASCII.GetBytes(s)).Byte(0); }

            public byte[] ToPdu()
            {
                var pdu = new Writer().UInt((uint)this.body.Count + 4);
                pdu.body.AddRange(this.body);
                return pdu.body.ToArray();
            }
        }
    }
}
