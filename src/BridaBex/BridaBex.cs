/*
 * Defines the JSON messages the client adapters exchange over ZeroMQ. Each concrete class fixes
 * its PackageID in its constructor and stamps the creation time on its request, response or
 * publish timestamp. Sending goes through TryGetJson, which serializes the whole object and writes
 * ID as the enum name; the adapters' receive loops match on that same text. Receiving goes through
 * TrySetJson<T>, which parses a fresh T and passes it to the CopyFrom override. Each override runs
 * the base type and ID check first, then copies its own fields into this instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace BridaBex
{
    /// <summary>
    /// Base for every message class here. It holds only the ID; each derived class adds the payload
    /// and the CopyFrom override that TrySetJson relies on.
    /// </summary>
    public abstract class Package
    {
        /// <summary>
        /// StringEnumConverter writes and reads ID as the enum member name rather than its number.
        /// A reply built as CNC_REP_READ_CLASS therefore carries the text CNC_REP_READ, which is
        /// what the receive loops compare against.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public PackageID ID { get; set; }

        /// <summary>
        /// Guards every override: it throws unless the source is a Package whose ID equals this
        /// instance's ID. A reply of another kind, such as a REP_UNKNOWN reply parsed as
        /// CNC_REP_READ_CLASS, is rejected before any field is copied, and a null source fails the
        /// cast and throws too.
        /// </summary>
        protected virtual void CopyFrom(object package)
        {
            var Package = package as Package;
            if (Package == null)
                throw new Exception("package is not Package");

            if (Package.ID != ID)
                throw new Exception("package.ID != this.ID");
        }

        /// <summary>
        /// Serializes the whole object, derived-class properties included, as indented JSON. Any
        /// serializer exception is swallowed, value is set to null and false is returned, so
        /// callers must check the result before sending.
        /// </summary>
        public bool TryGetJson(out string value)
        {
            try
            {
                value = JsonConvert.SerializeObject(this, Formatting.Indented);
                return true;
            }
            catch (Exception)
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Parses js into a new T, whose constructor has already set the matching ID, a current
        /// timestamp and any empty lists, then lets CopyFrom move the values into this instance.
        /// Fields absent from js keep those constructor values: {"ID":"CNC_REQ_DEVICEQRVERCODE"}
        /// alone passes the ID check and gets a RequestTimeStamp of the parse time. Malformed JSON,
        /// a null result, a mismatched ID or a null list all end in false. In that case this
        /// instance is either unchanged or partly overwritten.
        /// </summary>
        public bool TrySetJson<T>(string js) where T : Package
        {
            try
            {
                T v = JsonConvert.DeserializeObject<T>(js);
                this.CopyFrom(v);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

    }

    /// <summary>
    /// Generic reply for a request the receiver does not handle. Only ResponseTimeStamp is set on
    /// construction, so REQ, Reason, Message and RequestTimeStamp stay at their defaults unless
    /// assigned.
    /// </summary>
    public class REP_UNKNOWN_CLASS : Package
    {
        public REP_UNKNOWN_CLASS()
        {
            ID = PackageID.REP_UNKNOWN;
            ResponseTimeStamp = DateTime.Now;
        }

        public string REQ { get; set; }
        /// <summary>
        /// Reason is written as its enum name, the same way as ID.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public UnkonwnReason Reason { get; set; }
        public string Message { get; set; }

        public DateTime RequestTimeStamp { get; set; }
        public DateTime ResponseTimeStamp { get; set; }

        /// <summary>
        /// The subclass cast repeats the base check at the concrete type. Both must pass before any
        /// field is copied, and every override below follows this pattern.
        /// </summary>
        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var REP_UNKNOWN = package as REP_UNKNOWN_CLASS;
            if (REP_UNKNOWN == null)
                throw new Exception("package is not REP_UNKNOWN_CLASS");

            REQ = REP_UNKNOWN.REQ;
            Reason = REP_UNKNOWN.Reason;
            Message = REP_UNKNOWN.Message;
            RequestTimeStamp = REP_UNKNOWN.RequestTimeStamp;
            ResponseTimeStamp = REP_UNKNOWN.ResponseTimeStamp;
        }
    }

    /// <summary>
    /// Init request carrying a host and a port, both as strings. RequestTimeStamp is the
    /// construction time unless overwritten.
    /// </summary>
    public class ADP_REQ_INIT_CLASS : Package
    {
        public ADP_REQ_INIT_CLASS()
        {
            ID = PackageID.ADP_REQ_INIT;
            RequestTimeStamp = DateTime.Now;
        }

        public string IP { get; set; }
        public string Port { get; set; }
        public DateTime RequestTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var ADP_REQ_INIT = package as ADP_REQ_INIT_CLASS;
            if (ADP_REQ_INIT == null)
                throw new Exception("package is not ADP_REQ_INIT");

            IP = ADP_REQ_INIT.IP;
            Port = ADP_REQ_INIT.Port;
            RequestTimeStamp = ADP_REQ_INIT.RequestTimeStamp;
        }
    }


    /// <summary>
    /// Init reply. ResponseTimeStamp is set when the object is built, while RequestTimeStamp stays
    /// default(DateTime) unless set or parsed.
    /// </summary>
    public class CNC_REP_INIT_CLASS : Package
    {
        public CNC_REP_INIT_CLASS()
        {
            ID = PackageID.CNC_REP_INIT;
            ResponseTimeStamp = DateTime.Now;
        }

        public DateTime RequestTimeStamp { get; set; } 
        public DateTime ResponseTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var CNC_REP_INIT = package as CNC_REP_INIT_CLASS;
            if (CNC_REP_INIT == null)
                throw new Exception("package is not CNC_REP_INIT");

            RequestTimeStamp = CNC_REP_INIT.RequestTimeStamp;
            ResponseTimeStamp = CNC_REP_INIT.ResponseTimeStamp;
        }
    }

    /// <summary>
    /// One key to read or watch; read and data-view requests carry a list of these.
    /// </summary>
    public class KeyItem
    {
        public string key { get; set; }
    }

    /// <summary>
    /// value is typed object, so after parsing it holds whatever Json.NET makes of the JSON value:
    /// a long for 5, a string for "x", a JToken for an object or array. Its ToString is what the
    /// adapters print after "==".
    /// </summary>
    public class KeyValueItem
    {
        public string key { get; set; }
        public object value { get; set; }
    }

    /// <summary>
    /// Read request listing the keys to fetch. The constructor's empty list lets callers AddRange
    /// into Items directly.
    /// </summary>
    public class ADP_REQ_READ_CLASS : Package
    {
        public ADP_REQ_READ_CLASS()
        {
            ID = PackageID.ADP_REQ_READ;
            Items = new List<KeyItem>();
            RequestTimeStamp = DateTime.Now;
        }

        public List<KeyItem> Items { get; set; } //must allow multiple
        public DateTime RequestTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var ADP_REQ_READ = package as ADP_REQ_READ_CLASS;
            if (ADP_REQ_READ == null)
                throw new Exception("package is not ADP_REQ_READ");

            RequestTimeStamp = ADP_REQ_READ.RequestTimeStamp;
            // Items is cleared and refilled rather than replaced, so this instance keeps its own
            // List object while the elements stay shared with the source. A null source list makes
            // AddRange throw, and TrySetJson then returns false.
            Items.Clear();
            Items.AddRange(ADP_REQ_READ.Items);
        }
    }

    /// <summary>
    /// Read reply pairing keys with values; AdapterReq.ReadRequest turns each pair into a
    /// key==value string.
    /// </summary>
    public class CNC_REP_READ_CLASS : Package
    {
        public CNC_REP_READ_CLASS()
        {
            ID = PackageID.CNC_REP_READ;
            ResponseTimeStamp = DateTime.Now;
            Items = new List<KeyValueItem>();
        }

        public List<KeyValueItem> Items { get; set; } //must allow multiple
        public DateTime RequestTimeStamp { get; set; }
        public DateTime ResponseTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var CNC_REP_READ = package as CNC_REP_READ_CLASS;
            if (CNC_REP_READ == null)
                throw new Exception("package is not CNC_REP_READ_CLASS");

            // Same clear-and-refill copy as the read request, with the elements shared by
            // reference.
            Items.Clear();
            Items.AddRange(CNC_REP_READ.Items);

            RequestTimeStamp = CNC_REP_READ.RequestTimeStamp;
            ResponseTimeStamp = CNC_REP_READ.ResponseTimeStamp;
        }

    }

    /// <summary>
    /// Published log entry: a tag and a string value, stamped with PubTimeStamp at construction.
    /// AdapterSub keeps only Value.
    /// </summary>
    public class CNC_PUB_LOG_CLASS : Package
    {
        public CNC_PUB_LOG_CLASS()
        {
            ID = PackageID.CNC_PUB_LOG;
            PubTimeStamp = DateTime.Now;
        }

        public string Tag { get; set; }
        public string Value { get; set; }
        public DateTime PubTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var CNC_PUB_LOG = package as CNC_PUB_LOG_CLASS;
            if (CNC_PUB_LOG == null)
                throw new Exception("package is not CNC_PUB_LOG_CLASS");

            Tag = CNC_PUB_LOG.Tag;
            Value = CNC_PUB_LOG.Value;
            PubTimeStamp = CNC_PUB_LOG.PubTimeStamp;

        }
    }

    /// <summary>
    /// Write request; each KeyValueItem names a key and the value to set for it.
    /// </summary>
    public class ADP_REQ_WRITE_CLASS : Package
    {
        public ADP_REQ_WRITE_CLASS()
        {
            ID = PackageID.ADP_REQ_WRITE;
            Items = new List<KeyValueItem>();
            RequestTimeStamp = DateTime.Now;
        }

        public List<KeyValueItem> Items { get; set; }
        public DateTime RequestTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var ADP_REQ_WRITE = package as ADP_REQ_WRITE_CLASS;
            if (ADP_REQ_WRITE == null)
                throw new Exception("package is not ADP_REQ_WRITE");

            RequestTimeStamp = ADP_REQ_WRITE.RequestTimeStamp;
            Items.Clear();
            Items.AddRange(ADP_REQ_WRITE.Items);
        }
    }

    /// <summary>
    /// Write reply carrying only the two timestamps. AdapterReq.WriteRequest returns it non-null
    /// when it parses with this ID.
    /// </summary>
    public class CNC_REP_WRITE_CLASS : Package
    {
        public CNC_REP_WRITE_CLASS()
        {
            ID = PackageID.CNC_REP_WRITE;
            ResponseTimeStamp = DateTime.Now;
        }

        public DateTime RequestTimeStamp { get; set; }
        public DateTime ResponseTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var CNC_REP_WRITE = package as CNC_REP_WRITE_CLASS;
            if (CNC_REP_WRITE == null)
                throw new Exception("package is not CNC_REP_WRITE_CLASS");

            RequestTimeStamp = CNC_REP_WRITE.RequestTimeStamp;
            ResponseTimeStamp = CNC_REP_WRITE.ResponseTimeStamp;

        }
    }

    /// <summary>
    /// Asks for a data view over the listed keys at the given Interval.
    /// </summary>
    public class ADP_REQ_OPENDATAVIEW_CLASS : Package
    {
        public ADP_REQ_OPENDATAVIEW_CLASS()
        {
            ID = PackageID.ADP_REQ_OPENDATAVIEW;
            Items = new List<KeyItem>();
            RequestTimeStamp = DateTime.Now;
        }

        public List<KeyItem> Items { get; set; } //must allow multiple
        public DateTime RequestTimeStamp { get; set; }
        /// <summary>
        /// Interval is a plain int that nothing here validates, so zero or negative values
        /// serialize unchanged.
        /// </summary>
        public int Interval { set; get; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var ADP_REQ_OPENDATAVIEW = package as ADP_REQ_OPENDATAVIEW_CLASS;
            if (ADP_REQ_OPENDATAVIEW == null)
                throw new Exception("package is not ADP_REQ_OPENDATAVIEW");

                // The timestamp and interval are copied before the list. If the list copy then
                // throws, those two fields have already changed.
                RequestTimeStamp = ADP_REQ_OPENDATAVIEW.RequestTimeStamp;
               Interval = ADP_REQ_OPENDATAVIEW.Interval;
                Items.Clear();
                Items.AddRange(ADP_REQ_OPENDATAVIEW.Items);
        }
    }

    /// <summary>
    /// Reply to the open request, carrying only the two timestamps.
    /// </summary>
    public class CNC_REP_OPENDATAVIEW_CLASS : Package
    {
        public CNC_REP_OPENDATAVIEW_CLASS()
        {
            ID = PackageID.CNC_REP_OPENDATAVIEW;
            ResponseTimeStamp = DateTime.Now;
        }

        public DateTime RequestTimeStamp { get; set; }
        public DateTime ResponseTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var CNC_REP_OPENDATAVIEW = package as CNC_REP_OPENDATAVIEW_CLASS;
            if (CNC_REP_OPENDATAVIEW == null)
                throw new Exception("package is not CNC_REP_OPENDATAVIEW");

            RequestTimeStamp = CNC_REP_OPENDATAVIEW.RequestTimeStamp;
            ResponseTimeStamp = CNC_REP_OPENDATAVIEW.ResponseTimeStamp;

        }
    }

    /// <summary>
    /// Close request with no payload beyond ID and RequestTimeStamp.
    /// </summary>
    public class ADP_REQ_CLOSEDATAVIEW_CLASS : Package
    {
        public ADP_REQ_CLOSEDATAVIEW_CLASS()
        {
            ID = PackageID.ADP_REQ_CLOSEDATAVIEW;
            RequestTimeStamp = DateTime.Now;
        }


        public DateTime RequestTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var ADP_REQ_CLOSEDATAVIEW = package as ADP_REQ_CLOSEDATAVIEW_CLASS;
            if (ADP_REQ_CLOSEDATAVIEW == null)
                throw new Exception("package is not ADP_REQ_CLOSEDATAVIEW");

            RequestTimeStamp = ADP_REQ_CLOSEDATAVIEW.RequestTimeStamp;
        }
    }

    public class CNC_REP_CLOSEDATAVIEW_CLASS : Package
    {
        public CNC_REP_CLOSEDATAVIEW_CLASS()
        {
            ID = PackageID.CNC_REP_CLOSEDATAVIEW;
            ResponseTimeStamp = DateTime.Now;
        }

        public DateTime RequestTimeStamp { get; set; }
        public DateTime ResponseTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var CNC_REP_CLOSEDATAVIEW = package as CNC_REP_CLOSEDATAVIEW_CLASS;
            if (CNC_REP_CLOSEDATAVIEW == null)
                throw new Exception("package is not CNC_REP_CLOSEDATAVIEW");

            RequestTimeStamp = CNC_REP_CLOSEDATAVIEW.RequestTimeStamp;
            ResponseTimeStamp = CNC_REP_CLOSEDATAVIEW.ResponseTimeStamp;

        }
    }


    /// <summary>
    /// Published key/value pairs; AdapterSub turns each pair into one key==value string.
    /// </summary>
    public class CNC_PUB_DATAVIEW_CLASS : Package
    {
        public CNC_PUB_DATAVIEW_CLASS()
        {
            ID = PackageID.CNC_PUB_DATAVIEW;
            Items = new List<KeyValueItem>();
            PubTimeStamp = DateTime.Now;
        }

        //Key-Value Collection
        public List<KeyValueItem> Items { get; set; }
        public DateTime PubTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var CNC_PUB_DATAVIEW = package as CNC_PUB_DATAVIEW_CLASS;
            if (CNC_PUB_DATAVIEW == null)
                throw new Exception("package is not CNC_PUB_DATAVIEW_CLASS");

            PubTimeStamp = CNC_PUB_DATAVIEW.PubTimeStamp;
            Items.Clear();
            Items.AddRange(CNC_PUB_DATAVIEW.Items);

        }

    }

    /// <summary>
    /// Request that AdapterRep answers; it carries only its ID and RequestTimeStamp.
    /// </summary>
    public class CNC_REQ_DEVICEQRVERCODE_CLASS : Package
    {
        public CNC_REQ_DEVICEQRVERCODE_CLASS()
        {
            ID = PackageID.CNC_REQ_DEVICEQRVERCODE;
            RequestTimeStamp = DateTime.Now;
        }


        public DateTime RequestTimeStamp { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var CNC_REQ_DEVICEQRVERCODE = package as CNC_REQ_DEVICEQRVERCODE_CLASS;
            if (CNC_REQ_DEVICEQRVERCODE == null)
                throw new Exception("package is not CNC_REQ_DEVICEQRVERCODE");

            RequestTimeStamp = CNC_REQ_DEVICEQRVERCODE.RequestTimeStamp;
        }
    }

    /// <summary>
    /// Reply to that request. AdapterRep copies the request's RequestTimeStamp into it, so the
    /// reply holds the request time next to its own ResponseTimeStamp.
    /// </summary>
    public class ADP_REP_DEVICEQRVERCODE_CLASS : Package
    {
        public ADP_REP_DEVICEQRVERCODE_CLASS()
        {
            ID = PackageID.ADP_REP_DEVICEQRVERCODE;
            ResponseTimeStamp = DateTime.Now;
        }


        public DateTime RequestTimeStamp { get; set; }
        public DateTime ResponseTimeStamp { get; set; } 
        //save as string
        public string Vercode { get; set; }

        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var ADP_REP_DEVICEQRVERCODE = package as ADP_REP_DEVICEQRVERCODE_CLASS;
            if (ADP_REP_DEVICEQRVERCODE == null)
                throw new Exception("package is not ADP_REP_DEVICEQRVERCODE");

            RequestTimeStamp = ADP_REP_DEVICEQRVERCODE.RequestTimeStamp;
            ResponseTimeStamp = ADP_REP_DEVICEQRVERCODE.ResponseTimeStamp;
            Vercode = ADP_REP_DEVICEQRVERCODE.Vercode;
        }

    }

    /// <summary>
    /// Carries a script as one string; nothing here inspects or checks it.
    /// </summary>
    public class ADP_REQ_SCRIPT_CLASS : Package
    {
        public ADP_REQ_SCRIPT_CLASS()
        {
            ID = PackageID.ADP_REQ_SCRIPT;
            RequestTimeStamp = DateTime.Now;
        }


        public DateTime RequestTimeStamp { get; set; }
        public string Script { get; set; }


        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var ADP_REQ_SCRIPT = package as ADP_REQ_SCRIPT_CLASS;
            if (ADP_REQ_SCRIPT == null)
                throw new Exception("package is not ADP_REQ_SCRIPT");

            RequestTimeStamp = ADP_REQ_SCRIPT.RequestTimeStamp;
            Script = ADP_REQ_SCRIPT.Script;
        }
    }

    /// <summary>
    /// Items is List&lt;dynamic&gt;, so Json.NET fills it with JToken or primitive values exactly
    /// as the JSON has them, with no fixed shape.
    /// </summary>
    public class CNC_REP_SCRIPT_CLASS : Package
    {
        public CNC_REP_SCRIPT_CLASS()
        {
            ID = PackageID.CNC_REP_SCRIPT;
            ResponseTimeStamp = DateTime.Now;
            Items = new List<dynamic>();
        }

        public DateTime RequestTimeStamp { get; set; }
        public DateTime ResponseTimeStamp { get; set; }
        public List<dynamic> Items { get; set; }
        protected override void CopyFrom(object package)
        {
            base.CopyFrom(package);

            var CNC_REP_SCRIPT = package as CNC_REP_SCRIPT_CLASS;
            if (CNC_REP_SCRIPT == null)
                throw new Exception("package is not CNC_REP_SCRIPT_CLASS");

            // Elements are copied one by one into this instance's list and stay shared with the
            // source. A null source list makes the foreach throw, which TrySetJson reports as
            // false.
            Items.Clear();
            foreach(var item in CNC_REP_SCRIPT.Items)
                Items.Add( item );

            RequestTimeStamp = CNC_REP_SCRIPT.RequestTimeStamp;
            ResponseTimeStamp = CNC_REP_SCRIPT.ResponseTimeStamp;
        }
    }
}
