using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Remoting
{
    /// <summary>
    /// Messages over one TCP stream: each frame is a 4-byte big-endian length and the message as
    /// UTF-8 JSON.
    /// </summary>
    internal sealed class Connection : IDisposable
    {
        const int MaxFrame = 256 * 1024 * 1024;
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        readonly TcpClient client;
        readonly Stream stream;
        readonly SemaphoreSlim writeLock = new SemaphoreSlim(1, 1);

        public Connection(TcpClient client)
        {
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
        }

        public string RemoteEndPoint => client.Client?.RemoteEndPoint?.ToString();

        public async Task SendAsync(Message message)
        {
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, settings));
            var frame = new byte[4 + body.Length];
            frame[0] = (byte)(body.Length >> 24);
            frame[1] = (byte)(body.Length >> 16);
            frame[2] = (byte)(body.Length >> 8);
            frame[3] = (byte)body.Length;
            Buffer.BlockCopy(body, 0, frame, 4, body.Length);
            await writeLock.WaitAsync().ConfigureAwait(false);
            try
            {
                await stream.WriteAsync(frame, 0, frame.Length).ConfigureAwait(false);
            }
            finally
            {
                writeLock.Release();
            }
        }

        /// <summary>The next message, or null when the other side closed the stream.</summary>
        public async Task<Message> ReceiveAsync()
        {
            var header = await ReadExactly(4).ConfigureAwait(false);
            if (header == null)
                return null;
            int length = header[0] << 24 | header[1] << 16 | header[2] << 8 | header[3];
            if (length < 0 || length > MaxFrame)
                throw new InvalidDataException("Bad remoting frame length " + length);
            var body = await ReadExactly(length).ConfigureAwait(false);
            if (body == null)
                return null;
            return JsonConvert.DeserializeObject<Message>(Encoding.UTF8.GetString(body), settings);
        }

        async Task<byte[]> ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = await stream.ReadAsync(buffer, read, count - read).ConfigureAwait(false);
                if (n == 0)
                    return null;
                read += n;
            }
            return buffer;
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
