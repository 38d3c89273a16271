/*
 * Holds a socket, its stream, a 1024-byte buffer and a memory stream, created with each new state.
 */
using System.IO;
using System.Net.Sockets;

namespace Transport
{
  internal class SocketState
  {
    public const int BufferSize = 1024;
    public Socket socket;
    public byte[] buffer;
    public Stream stream;
    public MemoryStream memoryStream;

    public SocketState()
    {
      this.buffer = new byte[BufferSize];
      this.memoryStream = new MemoryStream();
    }
  }
}
