// Stand-in for the ZeroMQ (clrzmq4) package, which no registry here serves. It holds only the
// members the client and the controller stand-in call, and hands each call on to NetMQ, which
// does the real messaging.
using System.Text;
using NetMQ;
using NetMQ.Sockets;

namespace ZeroMQ
{
    public enum ZSocketType { REQ, REP, SUB, PUB }

    /// <summary>
    /// NetMQ keeps no context object of its own, so this only stands where the callers expect one.
    /// </summary>
    public class ZContext : System.IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One message frame, stored as UTF-8 bytes.
    /// </summary>
    public class ZFrame
    {
        private readonly byte[] data;

        public ZFrame(string text) : this(Encoding.UTF8.GetBytes(text)) { }

        internal ZFrame(byte[] bytes)
        {
            data = bytes;
        }

        internal byte[] Data { get { return data; } }

        public string ReadString()
        {
            return Encoding.UTF8.GetString(data);
        }
    }

    public class ZSocket : System.IDisposable
    {
        private readonly NetMQSocket socket;

        public ZSocket(ZContext context, ZSocketType socketType)
        {
            switch (socketType)
            {
                case ZSocketType.REQ: socket = new RequestSocket(); break;
                case ZSocketType.REP: socket = new ResponseSocket(); break;
                case ZSocketType.SUB: socket = new SubscriberSocket(); break;
                default: socket = new PublisherSocket(); break;
            }
        }

        public void Bind(string endpoint) { socket.Bind(endpoint); }

        public void Unbind(string endpoint) { socket.Unbind(endpoint); }

        public void Connect(string endpoint) { socket.Connect(endpoint); }

        public void Disconnect(string endpoint) { socket.Disconnect(endpoint); }

        public void Close() { socket.Close(); }

        public void Dispose() { socket.Dispose(); }

        public void Send(ZFrame frame) { socket.SendFrame(frame.Data); }

        /// <summary>
        /// Blocks until a frame arrives.
        /// </summary>
        public ZFrame ReceiveFrame() { return new ZFrame(socket.ReceiveFrameBytes()); }

        public void Subscribe(string prefix) { ((SubscriberSocket)socket).Subscribe(prefix); }

        public void SubscribeAll() { ((SubscriberSocket)socket).SubscribeToAnyTopic(); }
    }
}
