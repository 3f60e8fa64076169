using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BridaBex;
using Controller;
using Xunit;
using ZeroMQ;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace client.Tests
{
    /// <summary>
    /// The adapters use fixed ports and AdapterRep never releases 5557, so one controller and one
    /// set of adapters serve the whole run, created and started as MainWindow does.
    /// </summary>
    public class ClientFixture : IDisposable
    {
        internal ControllerStandIn Controller = new ControllerStandIn();
        internal AdapterReq Req;
        internal AdapterSub Sub;
        internal AdapterRep Rep;

        public ClientFixture()
        {
            Controller.Start();
            Req = new AdapterReq();
            Sub = new AdapterSub();
            Rep = new AdapterRep();
            Rep.Start();
        }

        public void Dispose()
        {
            Sub.Stop();
            Rep.Stop();
            Controller.Stop();
        }
    }

    public class JobTests : IClassFixture<ClientFixture>
    {
        private readonly ClientFixture f;

        public JobTests(ClientFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// Polls every 50 ms until the condition holds or 10 s have passed. A condition first true
        /// on the third poll returns true after about 100 ms; one never true returns false after
        /// about 10 s.
        /// </summary>
        internal static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                if (condition()) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        private int SubCount(string line)
        {
            // Copies ValueList under AdapterSub.threadlock, the lock this code shares with the
            // adapter, then counts entries equal to line.
            lock (AdapterSub.threadlock)
            {
                return f.Sub.ValueList.ToArray().Count(s => s == line);
            }
        }

        private CNC_REP_WRITE_CLASS Write(string key, string value)
        {
            return f.Req.WriteRequest(new List<KeyValueItem> { new KeyValueItem { key = key, value = value } });
        }

        [Fact]
        public void Handshake_IsAnsweredAndTheControllerGetsTheVerificationCode()
        {
            Assert.Equal(PackageID.CNC_REP_INIT, f.Req.InitRequest().ID);
            Assert.True(WaitFor(() => f.Rep.ValueList.ToArray().Contains("123123")));
        }

        [Fact]
        public void Write_ThenRead_ReturnsTheValueWritten()
        {
            Assert.Equal(PackageID.CNC_REP_WRITE, Write("X", "12").ID);
            CNC_REP_READ_CLASS read = f.Req.ReadRequest(new List<KeyItem> { new KeyItem { key = "X" } });
            Assert.Equal("X", read.Items[0].key);
            Assert.Equal("12", read.Items[0].value);
            Assert.Contains("X==12", f.Req.ValueList);
        }

        [Fact]
        public void DataView_PublishesValuesUntilClosed()
        {
            Write("V", "7");
            Assert.Equal(PackageID.CNC_REP_OPENDATAVIEW, f.Req.OpenDataView(new List<KeyItem> { new KeyItem { key = "V" } }, 200).ID);
            Assert.True(WaitFor(() => SubCount("V==7") >= 2));
            Assert.Equal(PackageID.CNC_REP_CLOSEDATAVIEW, f.Req.CloseDataView().ID);
            // Each try sleeps 1 s and passes only if no copy of V==7 arrived meanwhile. A tick
            // already running at close may still add one, and then WaitFor tries again, about nine
            // or ten times within its 10 s.
            Assert.True(WaitFor(() =>
            {
                int before = SubCount("V==7");
                Thread.Sleep(1000);
                return SubCount("V==7") == before;
            }));
        }

        [Fact]
        public void ControllerLog_LandsInTheSubscriberList()
        {
            Write("L", "1");
            Assert.True(WaitFor(() => SubCount("write L=1") > 0));
        }

        [Theory]
        [InlineData("{}")]
        [InlineData("not json")]
        [InlineData("{\"ID\": null}")]
        public async Task Rep_AnswersAMessageWithoutUsableIdWithRepUnknown(string msg)
        {
            // The three inputs cover a missing ID, text that is not JSON, and a null ID.
            ZeroMQPort port = new ZeroMQPort(ZSocketType.REQ);
            port.Connect("tcp://127.0.0.1:5557");
            port.Send(new ZFrame(msg));
            // The receive runs on a task with a 10 s limit, so a missing reply fails the test with
            // a timeout instead of blocking it.
            ZFrame reply = await Task.Run(() => port.Receive()).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Contains("\"ID\": \"REP_UNKNOWN\"", reply.ReadString());
            port.Dispose();
        }
    }

    /// <summary>
    /// Publishes on 5556 itself, in place of the controller, so it waits for the port to be free
    /// before and after.
    /// </summary>
    public class SubscriberTests
    {
        /// <summary>
        /// Binding a TcpListener on loopback 5556 succeeds only when nothing else holds the port. A
        /// SocketException counts as not free.
        /// </summary>
        private static bool PortFree()
        {
            try
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, 5556);
                listener.Start();
                listener.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void Sub_KeepsReceivingAfterMessagesWithoutUsableId()
        {
            Assert.True(JobTests.WaitFor(PortFree));
            ZeroMQPort pub = new ZeroMQPort(ZSocketType.PUB);
            pub.Bind("tcp://127.0.0.1:5556");
            AdapterSub sub = new AdapterSub();
            CNC_PUB_LOG_CLASS log = new CNC_PUB_LOG_CLASS { Value = "line" };
            string js;
            log.TryGetJson(out js);
            // A subscriber can miss messages published before its subscription is in place, so
            // each poll sends the whole batch again. The batch is three messages without a usable
            // ID, one with an unrelated ID, and one log package.
            bool received = JobTests.WaitFor(() =>
            {
                foreach (string msg in new[] { "{}", "not json", "{\"ID\": null}", "{\"ID\": \"CNC_REP_SCRIPT\"}", js })
                    pub.Send(new ZFrame(msg));
                lock (AdapterSub.threadlock)
                {
                    return sub.ValueList.Count >= 2;
                }
            });
            sub.Stop();
            pub.Dispose();
            Assert.True(JobTests.WaitFor(PortFree));
            // received is checked only after the subscriber and the PUB socket are stopped and the
            // port is free again, so a failed wait still releases 5556.
            Assert.True(received);
        }
    }
}
