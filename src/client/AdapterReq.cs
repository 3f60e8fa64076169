/*
 * Sends requests to the other side over a ZeroMQ REQ socket connected to a local TCP port, one
 * round trip per call. Each request method builds a package, serializes it with TryGetJson, sends
 * it, receives one reply frame and parses it with TrySetJson into the matching reply class. It
 * returns that reply, or null when serialization fails or the reply does not parse as the expected
 * type. When serialization fails nothing is sent. A REP_UNKNOWN answer, for example, fails the
 * base ID check.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using BridaBex;
using ZeroMQ;


namespace client
{
    class AdapterReq : IDisposable
    {
        ZeroMQPort port;

        public List<string> ValueList { set; get; }

        public AdapterReq()
        {
            port = new ZeroMQPort(ZSocketType.REQ);
            port.Connect("tcp://127.0.0.1:5555");
            ValueList = new List<string>();
        }

        /// <summary>
        /// pathList must not be null, since AddRange throws on null. Only a reply that parses
        /// appends to ValueList, one string per item: {"key":"a","value":5} becomes a==5.
        /// </summary>
        public CNC_REP_READ_CLASS ReadRequest(List<KeyItem> pathList)
        {
            ADP_REQ_READ_CLASS pkg = new ADP_REQ_READ_CLASS();
            pkg.Items.AddRange(pathList);

            string js = "";
            if (pkg.TryGetJson(out js))
            {
                port.Send(new ZFrame(js));
                ZFrame response = port.Receive();
                CNC_REP_READ_CLASS pkgTable = new CNC_REP_READ_CLASS();
                if (pkgTable.TrySetJson<CNC_REP_READ_CLASS>(response.ReadString()))
                {

                    foreach (KeyValueItem item in pkgTable.Items)
                    {
                        ValueList.Add(item.key + "==" + item.value);
                    }

                    return pkgTable;
                }
            }
            return null;
        }

        public CNC_REP_INIT_CLASS InitRequest()
        {
            ADP_REQ_INIT_CLASS req = new ADP_REQ_INIT_CLASS();
            // Advertises the host and the port number that AdapterRep binds its REP socket to,
            // both as strings.
            req.IP = "127.0.0.1";
            req.Port = "5557";
            string js = "";
            if (req.TryGetJson(out js))
            {
                port.Send(new ZFrame(js));
                ZFrame response = port.Receive();
                CNC_REP_INIT_CLASS table = new CNC_REP_INIT_CLASS();
                if (table.TrySetJson<CNC_REP_INIT_CLASS>(response.ReadString()))
                {
                    return table;
                }
            }
            return null;
        }


        public CNC_REP_WRITE_CLASS WriteRequest(List<KeyValueItem> t)
        {
            ADP_REQ_WRITE_CLASS pkg = new ADP_REQ_WRITE_CLASS();
            // t must not be null; the caller's KeyValueItem objects are serialized as they are.
            pkg.Items.AddRange(t);
            string js = "";
            if (pkg.TryGetJson(out js))
            {
                port.Send(new ZFrame(js));
                ZFrame response = port.Receive();
                CNC_REP_WRITE_CLASS pkgTable = new CNC_REP_WRITE_CLASS();
                if (pkgTable.TrySetJson<CNC_REP_WRITE_CLASS>(response.ReadString()))
                {
                    return pkgTable;
                }
            }
            return null;
        }

        public CNC_REP_OPENDATAVIEW_CLASS OpenDataView(List<KeyItem> list, int interval)
        {
            ADP_REQ_OPENDATAVIEW_CLASS pkg = new ADP_REQ_OPENDATAVIEW_CLASS();
            // pkg.Items is the caller's list itself, not a copy, so a null list goes out as a null
            // Items value. interval is passed through unchecked.
            pkg.Items = list;
            pkg.Interval = interval;
            string js = "";
            if (pkg.TryGetJson(out js))
            {
                port.Send(new ZFrame(js));
                ZFrame response = port.Receive();
                CNC_REP_OPENDATAVIEW_CLASS pkgTable = new CNC_REP_OPENDATAVIEW_CLASS();
                if (pkgTable.TrySetJson<CNC_REP_OPENDATAVIEW_CLASS>(response.ReadString()))
                {
                    return pkgTable;
                }
            }
            return null;
        }

        public CNC_REP_CLOSEDATAVIEW_CLASS CloseDataView()
        {
            // Sends only the ID and timestamp; the reply is checked the same way as for the other
            // requests.
            ADP_REQ_CLOSEDATAVIEW_CLASS pkg = new ADP_REQ_CLOSEDATAVIEW_CLASS();
            string js = "";
            if (pkg.TryGetJson(out js))
            {
                port.Send(new ZFrame(js));
                ZFrame response = port.Receive();
                CNC_REP_CLOSEDATAVIEW_CLASS pkgTable = new CNC_REP_CLOSEDATAVIEW_CLASS();
                if (pkgTable.TrySetJson<CNC_REP_CLOSEDATAVIEW_CLASS>(response.ReadString()))
                {
                    return pkgTable;
                }
            }
            return null;
        }
        /// <summary>
        /// Disposes the socket; the request methods must not be called afterwards.
        /// </summary>
        public void Dispose()
        {
            port.Dispose();
        }
    }
}
