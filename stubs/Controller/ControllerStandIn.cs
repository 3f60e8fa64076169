// Plain stand-in for the CNC controller device, so that the client's jobs run without one. It
// answers the client's requests on 5555, publishes log lines and data-view values on 5556, and
// asks the client's AdapterRep for the device verification code after each handshake.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BridaBex;
using ZeroMQ;

namespace Controller
{
    public class ControllerStandIn
    {
        private const string RepEndpoint = "tcp://127.0.0.1:5555";
        private const string PubEndpoint = "tcp://127.0.0.1:5556";

        private ZContext context;
        private ZSocket rep;
        private ZSocket pub;
        private Task loop;
        private volatile bool running;

        // Guards the table, the data view and the PUB socket, which the request loop and the
        // data-view timer both use.
        private readonly object gate = new object();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private List<KeyItem> viewKeys;
        private Timer viewTimer;
        private ADP_REQ_INIT_CLASS pendingInit;

        public void Start()
        {
            context = new ZContext();
            rep = new ZSocket(context, ZSocketType.REP);
            rep.Bind(RepEndpoint);
            pub = new ZSocket(context, ZSocketType.PUB);
            pub.Bind(PubEndpoint);
            running = true;
            loop = Task.Factory.StartNew(Run, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The loop blocks in its receive, so one last request wakes it before the sockets close.
        /// </summary>
        public void Stop()
        {
            running = false;
            using (ZSocket poke = new ZSocket(context, ZSocketType.REQ))
            {
                poke.Connect(RepEndpoint);
                poke.Send(new ZFrame("{}"));
                poke.ReceiveFrame();
            }
            loop.Wait();
            lock (gate)
            {
                CloseView();
                pub.Dispose();
            }
            rep.Dispose();
            context.Dispose();
        }

        private void Run()
        {
            while (running)
            {
                string msg = rep.ReceiveFrame().ReadString();
                string reply;
                lock (gate)
                {
                    reply = Reply(msg);
                }
                rep.Send(new ZFrame(reply));
                if (pendingInit != null)
                {
                    ADP_REQ_INIT_CLASS init = pendingInit;
                    pendingInit = null;
                    Task.Run(() => AskVercode(init));
                }
            }
        }

        private string Reply(string msg)
        {
            string id = null;
            try
            {
                id = (string)JObject.Parse(msg)["ID"];
            }
            catch (JsonException)
            {
            }

            string js = null;
            switch (id)
            {
                case "ADP_REQ_INIT":
                    ADP_REQ_INIT_CLASS init = new ADP_REQ_INIT_CLASS();
                    if (!init.TrySetJson<ADP_REQ_INIT_CLASS>(msg)) break;
                    pendingInit = init;
                    new CNC_REP_INIT_CLASS { RequestTimeStamp = init.RequestTimeStamp }.TryGetJson(out js);
                    Log(id, "init " + init.IP + ":" + init.Port);
                    break;
                case "ADP_REQ_READ":
                    ADP_REQ_READ_CLASS read = new ADP_REQ_READ_CLASS();
                    if (!read.TrySetJson<ADP_REQ_READ_CLASS>(msg)) break;
                    CNC_REP_READ_CLASS readReply = new CNC_REP_READ_CLASS { RequestTimeStamp = read.RequestTimeStamp };
                    readReply.Items.AddRange(Lookup(read.Items));
                    readReply.TryGetJson(out js);
                    Log(id, "read " + string.Join(",", read.Items.ConvertAll(item => item.key)));
                    break;
                case "ADP_REQ_WRITE":
                    ADP_REQ_WRITE_CLASS write = new ADP_REQ_WRITE_CLASS();
                    if (!write.TrySetJson<ADP_REQ_WRITE_CLASS>(msg)) break;
                    foreach (KeyValueItem item in write.Items)
                        values[item.key] = item.value;
                    new CNC_REP_WRITE_CLASS { RequestTimeStamp = write.RequestTimeStamp }.TryGetJson(out js);
                    Log(id, "write " + string.Join(",", write.Items.ConvertAll(item => item.key + "=" + item.value)));
                    break;
                case "ADP_REQ_OPENDATAVIEW":
                    ADP_REQ_OPENDATAVIEW_CLASS open = new ADP_REQ_OPENDATAVIEW_CLASS();
                    if (!open.TrySetJson<ADP_REQ_OPENDATAVIEW_CLASS>(msg)) break;
                    CloseView();
                    viewKeys = open.Items;
                    viewTimer = new Timer(PublishView, null, open.Interval, open.Interval);
                    new CNC_REP_OPENDATAVIEW_CLASS { RequestTimeStamp = open.RequestTimeStamp }.TryGetJson(out js);
                    Log(id, "open dataview every " + open.Interval + " ms");
                    break;
                case "ADP_REQ_CLOSEDATAVIEW":
                    ADP_REQ_CLOSEDATAVIEW_CLASS close = new ADP_REQ_CLOSEDATAVIEW_CLASS();
                    if (!close.TrySetJson<ADP_REQ_CLOSEDATAVIEW_CLASS>(msg)) break;
                    CloseView();
                    new CNC_REP_CLOSEDATAVIEW_CLASS { RequestTimeStamp = close.RequestTimeStamp }.TryGetJson(out js);
                    Log(id, "close dataview");
                    break;
            }
            if (js == null)
                new REP_UNKNOWN_CLASS { REQ = id }.TryGetJson(out js);
            return js;
        }

        private List<KeyValueItem> Lookup(List<KeyItem> keys)
        {
            List<KeyValueItem> items = new List<KeyValueItem>();
            foreach (KeyItem key in keys)
            {
                object value;
                values.TryGetValue(key.key, out value);
                items.Add(new KeyValueItem { key = key.key, value = value });
            }
            return items;
        }

        private void CloseView()
        {
            if (viewTimer != null)
                viewTimer.Dispose();
            viewTimer = null;
            viewKeys = null;
        }

        private void PublishView(object state)
        {
            lock (gate)
            {
                // A tick already under way when the view closed finds no keys and sends nothing.
                if (viewKeys == null) return;
                CNC_PUB_DATAVIEW_CLASS pkg = new CNC_PUB_DATAVIEW_CLASS();
                pkg.Items.AddRange(Lookup(viewKeys));
                Publish(pkg);
            }
        }

        private void Log(string tag, string value)
        {
            Publish(new CNC_PUB_LOG_CLASS { Tag = tag, Value = value });
        }

        private void Publish(Package pkg)
        {
            string js;
            if (pkg.TryGetJson(out js))
                pub.Send(new ZFrame(js));
        }

        /// <summary>
        /// Asks the client at the handshake's address for its device verification code.
        /// </summary>
        private void AskVercode(ADP_REQ_INIT_CLASS init)
        {
            using (ZSocket req = new ZSocket(context, ZSocketType.REQ))
            {
                req.Connect("tcp://" + init.IP + ":" + init.Port);
                string js;
                new CNC_REQ_DEVICEQRVERCODE_CLASS().TryGetJson(out js);
                req.Send(new ZFrame(js));
                ADP_REP_DEVICEQRVERCODE_CLASS answer = new ADP_REP_DEVICEQRVERCODE_CLASS();
                if (answer.TrySetJson<ADP_REP_DEVICEQRVERCODE_CLASS>(req.ReceiveFrame().ReadString()))
                    Console.WriteLine("Vercode: " + answer.Vercode);
                else
                    Console.WriteLine("No verification code in the reply");
            }
        }
    }
}
