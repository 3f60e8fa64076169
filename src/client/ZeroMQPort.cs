/*
 * Wraps one ZeroMQ socket and the context it is created in, passing bind, connect, send, receive
 * and subscribe calls straight to that socket; disposal releases the socket before its context.
 */
using ZeroMQ;

namespace client {
  public class ZeroMQPort : System.IDisposable {
    private ZContext context;
    private ZSocket socket;

    public ZeroMQPort(ZSocketType socketType) {
      context = new ZContext();
      socket = new ZSocket(context, socketType);
    }

    /// <summary>
    /// The finalizer calls Dispose(false), which releases nothing, so the socket and context are
    /// freed only by an explicit Dispose.
    /// </summary>
    ~ZeroMQPort() {
      this.Dispose(false);
    }

    public void Dispose() {
      System.GC.SuppressFinalize(this);
      this.Dispose(true);
    }

    protected void Dispose(bool disposing) {
      if (disposing) {
        // Both fields are set to null after disposal, so a repeated Dispose call skips them.
        if (socket != null) {
          socket.Dispose();
          socket = null;
        }

        if (context != null) {
          context.Dispose();
          context = null;
        }
      }
    }

    public void Bind(string endpoint) {
      socket.Bind(endpoint);
    }

    public void UnBind(string endpoint) {
      socket.Unbind(endpoint);
    }

    public void Connect(string endpoint) {
      socket.Connect(endpoint);
    }

    public void Disconnect(string endpoint) {
      socket.Disconnect(endpoint);
    }

    public void Close() {
      socket.Close();
    }

    public void Send(ZFrame sendFrame) {
      socket.Send(sendFrame);
    }

    public ZFrame Receive() {
      return socket.ReceiveFrame();
    }

    public void Subscribe(string content) {
      socket.Subscribe(content);
    }

    public void SubscribeAll() {
      socket.SubscribeAll();
    }
  }
}
