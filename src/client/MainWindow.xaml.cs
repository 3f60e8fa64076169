/*
 * WPF window that drives the adapter message classes from buttons and lists their replies. The
 * read, write, handshake and data-view handlers check the typed text, call the shared AdapterReq
 * instance, and append the reply's ID and timestamps to listRep, then a blank separator line. A
 * one-second DispatcherTimer refreshes listSub and listCNCRequest from the ValueList collections
 * of AdapterSub and AdapterRep, locking while it copies them.
 */
using BridaBex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using ZeroMQ;
using Newtonsoft.Json;

namespace client
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared by the read, write, handshake and data-view handlers. Its ValueList is also shown
        /// after a read reply.
        /// </summary>
        private AdapterReq req;
        private AdapterSub sub;
        /// <summary>
        /// Started in the constructor and polled by timer_Tick. Handlers declare a local named rep
        /// that hides this field.
        /// </summary>
        private AdapterRep rep;
        private DispatcherTimer timer;
        public MainWindow()
        {
            InitializeComponent();
            req = new AdapterReq();
            sub = new AdapterSub();
            rep = new AdapterRep();
            rep.Start();
            timer = new DispatcherTimer();
            // TicksPerSecond ticks is one second. DispatcherTimer raises Tick on the UI thread, so
            // the handler may touch the list controls directly.
            timer.Interval = new TimeSpan(TimeSpan.TicksPerSecond);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        private void btnReadRequest_Click(object sender, RoutedEventArgs e)
        {
            String param = txtReadRequest.Text.Trim();
            if (isNullOrEmptyStr(param))
            {
                MessageBox.Show("没有输入，请重新输入");
                return;
            }
            // Sends one key. The lines below read rep.Items[0], so the reply must carry at least
            // one item.
            CNC_REP_READ_CLASS rep = req.ReadRequest(new List<KeyItem> { new KeyItem { key = param } });
            // A null reply is reported as a failed connection before any of its fields are read.
            if (rep == null)
            {
                MessageBox.Show("服务器连接失败");
                return;
            }
            listRep.Items.Add("ID:" + rep.ID);
            // A null value is written as the text null rather than calling ToString on it.
            listRep.Items.Add(rep.Items[0].key + "==" + (rep.Items[0].value == null ? "null" : rep.Items[0].value.ToString()));
            foreach (String str in req.ValueList)
            {
                listRep.Items.Add(str);
            }
            listRep.Items.Add("RequestTimeStamp:" + rep.RequestTimeStamp);
            listRep.Items.Add("ResponseTimeStamp:" + rep.ResponseTimeStamp);
            listRep.Items.Add("");

        }

        private void connect_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void disconnect_Click(object sender, RoutedEventArgs e)
        {

        }

        private void client_Closed(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Sends the same init request as btnHandshake_Click and logs the reply the same way.
        /// </summary>
        private void btnDeviceQrCode_Click(object sender, EventArgs e)
        {
            CNC_REP_INIT_CLASS rep = req.InitRequest();
            listRep.Items.Add("ID:" + rep.ID);
            listRep.Items.Add("RequestTimeStamp:" + rep.RequestTimeStamp);
            listRep.Items.Add("ResponseTimeStamp:" + rep.ResponseTimeStamp);
            listRep.Items.Add("");
        }

        private void btnSub_Click(object sender, RoutedEventArgs e)
        {
            String param = textSub.Text.Trim();
            if (isNullOrEmptyStr(param))
            {
                MessageBox.Show("没有输入，请重新输入");
                return;
            }
            // Opens a data view for the single key typed in textSub, passing 200 as the second
            // argument.
            CNC_REP_OPENDATAVIEW_CLASS rep = req.OpenDataView(new List<KeyItem> { new KeyItem { key = param } },200);
            listRep.Items.Add("ID:" + rep.ID);
            listRep.Items.Add("RequestTimeStamp:" + rep.RequestTimeStamp);
            listRep.Items.Add("ResponseTimeStamp:" + rep.ResponseTimeStamp);
            listRep.Items.Add("");
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // The static AdapterSub.threadlock is held while sub.ValueList is enumerated, so
            // nothing else holding that lock can change it during the copy.
            lock (AdapterSub.threadlock)
            {
                // Cleared and refilled on every tick, so the control mirrors the current ValueList
                // instead of growing.
                listSub.Items.Clear();
                foreach (String str in sub.ValueList)
                {
                    listSub.Items.Add(str);
                }
            }
            // Here the ValueList object itself is the lock. AdapterRep must lock the same object
            // for its writes to be excluded.
            lock (rep.ValueList)
            {
                listCNCRequest.Items.Clear();
                foreach(String str in rep.ValueList)
                {
                    listCNCRequest.Items.Add(str);
                }
            }
        }

        private void btnHandshake_Click(object sender, RoutedEventArgs e)
        {
            CNC_REP_INIT_CLASS rep = req.InitRequest();
            listRep.Items.Add("ID:" + rep.ID);
            listRep.Items.Add("RequestTimeStamp:" + rep.RequestTimeStamp);
            listRep.Items.Add("ResponseTimeStamp:" + rep.ResponseTimeStamp);
            listRep.Items.Add("");
        }

        private void btnWriteRequest_Click(object sender, RoutedEventArgs e)
        {
            List<KeyValueItem> kvItem = new List<KeyValueItem>();
            if (isNullOrEmptyStr(txtWriteRequest.Text.Trim()))
            {
                MessageBox.Show("没有输入，请重新输入");
                return;
            }
            // A true result here means the text has no '='.
            if (isLegalStr(txtWriteRequest.Text.Trim()))
            {
                MessageBox.Show("输入不合法，请重新输入");
                return;
            }
            // The '=' check above guarantees index 1 exists. For "speed = 100" the key is "speed"
            // and the value is "100". For "a=b=c" only "b" becomes the value.
            String key = txtWriteRequest.Text.Split('=')[0].Trim();
            if (isNullOrEmptyStr(key))
            {
                MessageBox.Show("输入不合法，请重新输入");
                return;
            }
            String value = txtWriteRequest.Text.Split('=')[1].Trim();
            if (isNullOrEmptyStr(value))
            {
                MessageBox.Show("输入不合法，请重新输入");
                return;
            }
            kvItem.Add(new KeyValueItem { key = key, value = value });
            CNC_REP_WRITE_CLASS rep = req.WriteRequest(kvItem);
            listRep.Items.Add("ID:" + rep.ID);
            listRep.Items.Add("RequestTimeStamp:" + rep.RequestTimeStamp);
            listRep.Items.Add("ResponseTimeStamp:" + rep.ResponseTimeStamp);
            listRep.Items.Add("");
        }

        private void btnCloseSub_Click(object sender, RoutedEventArgs e)
        {
            // Takes no key. The reply is logged like the other requests.
            CNC_REP_CLOSEDATAVIEW_CLASS rep = req.CloseDataView();
            listRep.Items.Add("ID:" + rep.ID);
            listRep.Items.Add("RequestTimeStamp:" + rep.RequestTimeStamp);
            listRep.Items.Add("ResponseTimeStamp:" + rep.ResponseTimeStamp);
            listRep.Items.Add("");
        }

        /// <summary>
        /// Callers pass trimmed text, so input made only of spaces counts as empty.
        /// </summary>
        private Boolean isNullOrEmptyStr(String str)
        {
            return String.IsNullOrEmpty(str);
        }

        //判断字符串是否合法
        private Boolean isLegalStr(String str)
        {
            // Returns true when str has no '='. btnWriteRequest_Click rejects the input in that
            // case.
            return !str.Contains("=");
        }
    }
}
