/*
 * Listens on a ZeroMQ SUB socket connected to a local TCP port and collects published values as
 * strings. The constructor prepares ValueList and the shared lock, then starts Run on a
 * long-running task, so callers make no separate Start call. Run reads each frame, finds its ID
 * with a forward-only token scan and passes CNC_PUB_LOG and CNC_PUB_DATAVIEW messages to handlers.
 * The handlers append to ValueList under threadlock; anything else is dropped. Stop signals the
 * loop, which checks the signal at the top of each pass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BridaBex;
using ZeroMQ;

namespace client
{
    public class AdapterSub : IDisposable
    {
        ZeroMQPort port;
        private ManualResetEvent m_CancelEvent = new ManualResetEvent(false);
        private Task task;

        public AdapterSub()
        {
            port = new ZeroMQPort(ZSocketType.SUB);
            m_CancelEvent.Reset();
            port.Connect("tcp://127.0.0.1:5556");
            port.SubscribeAll();
            // ValueList and threadlock are created before Start because the loop can reach the
            // handlers, which use both, as soon as it runs.
            ValueList = new List<string>();
            threadlock = new object();
            this.Start();
        }

        private void Run()
        {
            try
            {
                while (!m_CancelEvent.WaitOne(0) && port != null)
                {
                    // Sleeps 200 ms before each receive, so at most about five published messages
                    // are taken per second.
                    Thread.Sleep(200);


                    ZFrame frame = port.Receive();
                    if (frame != null)
                    {
                        string msg = frame.ReadString();

                        JsonTextReader reader = new JsonTextReader(new StringReader(msg));
                        string Id = null;
                        try
                        {
                            // Takes the token after the first token whose value is the text ID as
                            // the package name.
                            while (reader.Read())
                            {
                                if (reader.Value != null && reader.Value.ToString().Equals("ID"))
                                {
                                    reader.Read();
                                    Id = reader.Value?.ToString();
                                    break;
                                }
                            }
                        }
                        catch (JsonReaderException)
                        {
                        }
                        if (Id == null) { this.Process_UNKNOWN(); continue; }

                        switch (Id)
                        {
                            //PUB
                            case "CNC_PUB_LOG": Process_CNC_PUB_LOG(msg); break;
                            case "CNC_PUB_DATAVIEW": Process_CNC_PUB_DATAVIEW(msg); break;
                            default: this.Process_UNKNOWN(); break;
                        }
                    }
                }
            }
            catch (IOException e)
            {
                // Only IOException is caught; it ends the loop and the task for good.
                Console.WriteLine("ReadPort ERROR: {0}", e.Message);
            }
        }

        public void Start()
        {
            task = new Task(this.Run, TaskCreationOptions.LongRunning);
            task.Start();
        }

        private void Process_CNC_PUB_LOG(string js)
        {
            // Keeps only Value; Tag and PubTimeStamp are parsed but not stored.
            if (string.IsNullOrEmpty(js)) { this.Process_UNKNOWN(); return; }
            CNC_PUB_LOG_CLASS pkg = new CNC_PUB_LOG_CLASS();
            if (!pkg.TrySetJson<CNC_PUB_LOG_CLASS>(js))
            {
                Process_UNKNOWN(); return;
            }
            lock (threadlock)
            {
                ValueList.Add(pkg.Value);
            }
        }

        private void Process_CNC_PUB_DATAVIEW(string js)
        {
            if (string.IsNullOrEmpty(js)) { this.Process_UNKNOWN(); return; }
            CNC_PUB_DATAVIEW_CLASS pkg = new CNC_PUB_DATAVIEW_CLASS();
            if (!pkg.TrySetJson<CNC_PUB_DATAVIEW_CLASS>(js))
            {
                Process_UNKNOWN(); return;
            }
            // Each pair becomes one string: {"key":"b","value":"x"} adds b==x. The whole batch is
            // added under one lock, so a reader holding threadlock sees all or none of a message's
            // pairs.
            lock (threadlock)
            {
                foreach (KeyValueItem item in pkg.Items)
                {
                    ValueList.Add(item.key + "==" + item.value);
                }
            }
        }

        /// <summary>
        /// A SUB socket cannot send, so a message that is not JSON, has no usable ID or an unknown
        /// one is dropped.
        /// </summary>
        private void Process_UNKNOWN()
        {
        }

        public void Stop()
        {
            m_CancelEvent.Set();
        }

        public void Dispose()
        {
        }

        public List<string> ValueList { set; get; }
        /// <summary>
        /// Public and static, so code outside the class can lock the same object the handlers lock.
        /// The constructor assigns it before the loop starts.
        /// </summary>
        public static object threadlock;
    }
}
