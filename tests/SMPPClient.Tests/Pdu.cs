using System.Collections.Generic;
using System.Text;

namespace SMPPClient.Tests
{
    /// <summary>
    /// Writes a PDU by hand, as a peer would send it: a uint is four bytes big-endian, a string a
    /// C string, a byte one byte, a byte[] its bytes; the length word is put in front.
    /// </summary>
    static class Pdu
    {
        public static byte[] Build(params object[] fields)
        {
            var body = new List<byte>();
            foreach (object f in fields)
            {
                if (f is uint u) body.AddRange(new[] { (byte)(u >> 24), (byte)(u >> 16), (byte)(u >> 8), (byte)u });
                else if (f is string s) { body.AddRange(Encoding.ASCII.GetBytes(s)); body.Add(0); }
                else if (f is byte b) body.Add(b);
                else body.AddRange((byte[])f);
            }
            uint len = (uint)body.Count + 4;
            body.InsertRange(0, new[] { (byte)(len >> 24), (byte)(len >> 16), (byte)(len >> 8), (byte)len });
            return body.ToArray();
        }
    }
}
