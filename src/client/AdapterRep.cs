/*
 * Answers requests from the other side on a ZeroMQ REP socket bound to a local TCP port. Once
 * Start launches Run on a long-running task, each received frame is read as text and its ID is
 * pulled out with a forward-only JSON token scan. The message then goes to its handler or to the
 * REP_UNKNOWN reply. Every handler path sends exactly one frame, which the REP socket needs before
 * it can receive again. Answered codes are appended to ValueList for a UI reader.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BridaBex;
using ZeroMQ;
using System.IO;

namespace client
{
    class AdapterRep
    {
        ZeroMQPort port;

        /// <summary>
        /// Cancellation flag for Run. Stop sets it, and Run polls it with WaitOne(0), which never
        /// blocks.
        /// </summary>
        private ManualResetEvent m_CancelEvent = new ManualResetEvent(false);
        private Task task;

        public List<string> ValueList { set; get; }

        public AdapterRep()
        {
            port = new ZeroMQPort(ZSocketType.REP);
            port.Bind("tcp://127.0.0.1:5557");
            m_CancelEvent.Reset();
            ValueList = new List<string>();
        }

        private void Run()
        {
            try
            {
                while (!m_CancelEvent.WaitOne(0) && port != null)
                {
                    // The 200 ms sleep runs before every receive, so at most about five requests
                    // are taken per second. Stop is noticed only after the current receive and its
                    // handling return.
                    Thread.Sleep(200);


                    ZFrame frame = port.Receive();
                    if (frame != null)
                    {
                        string msg = frame.ReadString();

                        JsonTextReader reader = new JsonTextReader(new StringReader(msg));
                        string Id = null;
                        try
                        {
                            // Finds the first token whose value is the text ID and takes the next
                            // token's value. For {"ID": "CNC_REQ_DEVICEQRVERCODE"} that is the
                            // property name ID followed by the string CNC_REQ_DEVICEQRVERCODE.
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
                        // A message that is not JSON, or has no ID or a null one, still gets a
                        // REP_UNKNOWN reply, so the REP send/receive order holds.
                        if (Id == null)
                        {
                            this.Process_ADP_REP_UNKNOWN();
                            continue;
                        }
                        // Only CNC_REQ_DEVICEQRVERCODE has a handler; any other ID, including
                        // names of other packages, gets REP_UNKNOWN.
                        switch (Id)
                        {
                            //from NC
                            case "CNC_REQ_DEVICEQRVERCODE": this.Process_CNC_REQ_DEVICEQRVERCODE(msg); break;
                        
                            default: this.Process_ADP_REP_UNKNOWN(); break;
                        }
                    }

                }

            }
            catch (IOException e)
            {
                // Only IOException is caught here; it ends the loop and the task, and nothing
                // restarts it.
                Console.WriteLine("ReadPort ERROR: {0}", e.Message);
            }
        }

        /// <summary>
        /// The constructor binds but does not start receiving, so this must be called once after
        /// construction.
        /// </summary>
        public void Start()
        {
            task = new Task(this.Run, TaskCreationOptions.LongRunning);
            task.Start();
        }


        /// <summary>
        /// Every path sends exactly one frame. An empty message or one that fails TrySetJson gets
        /// REP_UNKNOWN; otherwise the reply goes out, or the plain text Exception if serialization
        /// fails. The reply's ResponseTimeStamp is the time pkg2 was built, and js is reused to
        /// hold the outgoing JSON.
        /// </summary>
        public void Process_CNC_REQ_DEVICEQRVERCODE(string js)
        {
            if (string.IsNullOrEmpty(js)) { this.Process_ADP_REP_UNKNOWN(); return; }
            CNC_REQ_DEVICEQRVERCODE_CLASS pkg = new CNC_REQ_DEVICEQRVERCODE_CLASS();
            if (!pkg.TrySetJson<CNC_REQ_DEVICEQRVERCODE_CLASS>(js))
            {
                this.Process_ADP_REP_UNKNOWN(); return;
            }
            ADP_REP_DEVICEQRVERCODE_CLASS pkg2 = new ADP_REP_DEVICEQRVERCODE_CLASS();
            pkg2.Vercode = "123123";
            pkg2.RequestTimeStamp = pkg.RequestTimeStamp;

            if (pkg2.TryGetJson(out js))
                port.Send(new ZFrame(js));
            else
                port.Send(new ZFrame("Exception"));

            // MainWindow's timer copies the list on the UI thread under the same lock.
            lock (ValueList)
            {
                ValueList.Add(pkg2.Vercode);
            }
        }

        /// <summary>
        /// Sends a default REP_UNKNOWN_CLASS with only ID and ResponseTimeStamp set. The plain text
        /// fallback still keeps the send/receive order when serialization fails.
        /// </summary>
        private void Process_ADP_REP_UNKNOWN()
        {
            string js = "";
            REP_UNKNOWN_CLASS pkg = new REP_UNKNOWN_CLASS();
            if (pkg.TryGetJson(out js))
            {
                port.Send(new ZFrame(js));
            }
            else
            {
                port.Send(new ZFrame("Exception"));
            }
        }

        public void Stop()
        {
            m_CancelEvent.Set();
        }

        public void Dispose()
        {
        }

    }

}
