/*
 * Tests for the GardeLio helpers: AES and LZO round trips, byte-to-text packing, keyed
 * publish-subscribe, the request-reply server, both proxies, and the reply client over HTTP and
 * over a socket. A static constructor starts one Form on an STA thread, and tests that pass a
 * Control check that callbacks land on that thread. Each network test uses its own localhost
 * ports. WaitFor polls for asynchronous results and can repeat a send while it waits, because a
 * late subscriber misses earlier messages.
 */
using GardeLio;
using NetMQ;
using NetMQ.Sockets;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GardeLio.Tests
{
    public class GardeLioTests
    {
        // One UI thread runs a Form's message loop for every test that hands the library a Control.
        static Form form;
        /// <summary>
        /// Kept so callbacks can compare Thread.CurrentThread against it.
        /// </summary>
        static Thread ui;

        static GardeLioTests()
        {
            // The UI thread touches only locals: a static of this class would wait for this constructor.
            ManualResetEvent ready = new ManualResetEvent(false);
            Form f = null;
            Thread t = new Thread(() =>
            {
                f = new Form();
                f.Load += (o, e) => ready.Set();
                Application.Run(f);
            }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Load is raised only once Application.Run is pumping, so the fields below are set to
            // a form whose loop is already running.
            ready.WaitOne();
            form = f;
            ui = t;
        }

        /// <summary>
        /// Checks done, runs retry and sleeps 100 ms, for at most 100 rounds (about 10 s). The
        /// final done() counts a result that arrives during the last sleep. If done first holds at
        /// i = 3, retry has run three times.
        /// </summary>
        static bool WaitFor(Func<bool> done, Action retry = null)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                retry?.Invoke();
                Thread.Sleep(100);
            }
            return done();
        }

        [Fact]
        public void Aes_RoundTrip_UsesIv()
        {
            new DESEncrypt().Test();
            string a = DESEncrypt.AESEncrypt("你好abc123", "abc", "iv1");
            Assert.Equal("你好abc123", DESEncrypt.AESDecrypt(a, "abc", "iv1"));
            // Changing only the iv (here) or only the key (next line) must give different
            // ciphertext for the same text.
            Assert.NotEqual(a, DESEncrypt.AESEncrypt("你好abc123", "abc", "iv2"));
            Assert.NotEqual(a, DESEncrypt.AESEncrypt("你好abc123", "abd", "iv1"));
        }

        [Fact]
        public void Lzo_RoundTrip_And_BadBase64()
        {
            byte[] bytes = { 1, 2, 3, 0, 255 };
            Assert.Equal(bytes, LZO.Out(LZO.In(bytes)));
            // Includes a long repetitive string and the empty string, which must also come back
            // unchanged.
            foreach (string s in new[] { "hello", "你好，世界", new string('x', 5000) + "abc", "" })
                Assert.Equal(s, LZO.Out(LZO.In(s)));
            // Input that is not Base64 is expected to fail with FormatException.
            Assert.Throws<FormatException>(() => LZO.Out("not base64!"));
            // Only checks that the constructor accepts a null Control and an empty address without
            // throwing.
            new Client应答(true, null, "");
        }

        [Fact]
        public void ByteText_RoundTrip_OddAndEven()
        {
            // Bytes are paired into chars, high byte first. With an odd count, the last byte is
            // padded with 0x00 and the text starts with '1'. TextToByte returns exactly the three
            // bytes.
            Assert.Equal("1\u1234\u5600", LZO.ByteToText(new byte[] { 0x12, 0x34, 0x56 }));
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, LZO.TextToByte("1\u1234\u5600"));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, LZO.TextToByte(LZO.ByteToText(new byte[] { 1, 2, 3, 4 })));
            // The second pair of converters is checked only by a round trip.
            Assert.Equal(new byte[] { 7, 8 }, LZO.txtTObit(LZO.bitTOtxt(new byte[] { 7, 8 })));
        }

        [Fact]
        public void PubSub_ByKey_WithAndWithoutControl()
        {
            Server订阅 server = new Server订阅(21986);
            string onForm = null, onWorker = null, other = null;
            List<string> all = new List<string>();
            bool onUi = false;
            Client订阅 withForm = new Client订阅(form, "a", "tcp://localhost:21986");
            withForm.EventReceiveString += m => { onForm = m; onUi = Thread.CurrentThread == ui; };
            new Client订阅(null, "a", "tcp://localhost:21986").EventReceiveString += m => onWorker = m;
            new Client订阅(null, "b", "tcp://localhost:21986").EventReceiveString += m => other = m;
            // An empty key subscribes to every key, so this handler gets messages sent under a.
            new Client订阅(null, "", "tcp://localhost:21986").EventReceiveString += m => { lock (all) all.Add(m); };
            // Keeps resending hi under key a until the Control subscriber, the worker-thread
            // subscriber on a and the all-keys subscriber have each received something.
            Assert.True(WaitFor(() => onForm != null && onWorker != null && all.Count > 0, () => server.SenMsg("hi", "a")));
            // The key frame itself must never reach a handler as a message.
            lock (all) Assert.DoesNotContain("a", all);
            Assert.Equal("hi", onForm);
            Assert.Equal("hi", onWorker);
            // With a Control, the handler runs on the UI thread.
            Assert.True(onUi);
            Assert.Null(other);
            // A message whose text equals its key is still delivered as the message.
            Assert.True(WaitFor(() => onWorker == "a", () => server.SenMsg("a", "a")));
        }

        [Fact]
        public void ServerReply_AnswersThroughCallback()
        {
            new Server应答(s => "re:" + s, 21987);
            using (RequestSocket req = new RequestSocket("tcp://localhost:21987"))
            {
                req.SendFrame("hi");
                Assert.Equal("re:hi", req.ReceiveFrameString());
            }
        }

        [Fact]
        public void XProxy_RelaysPublisherToSubscriber()
        {
            XProxy proxy = new XProxy(21988, 21989);
            string got = null;
            // The subscriber connects to the proxy's first port and the publisher to its second,
            // so delivery proves the relay.
            new Client订阅(null, "k", "tcp://localhost:21988").EventReceiveString += m => got = m;
            using (PublisherSocket pub = new PublisherSocket(">tcp://localhost:21989"))
                Assert.True(WaitFor(() => got != null, () => pub.SendMoreFrame("k").SendFrame("via")));
            Assert.Equal("via", got);
            proxy.Stop();
        }

        [Fact]
        public void ServerProxy_RelaysRequestToResponder_UntilStop()
        {
            ServerProxy proxy = new ServerProxy(21990, 21991);
            using (ResponseSocket rep = new ResponseSocket(">tcp://localhost:21990"))
            using (RequestSocket req = new RequestSocket(">tcp://localhost:21991"))
            {
                req.SendFrame("ping");
                Assert.Equal("ping", rep.ReceiveFrameString());
                rep.SendFrame("pong");
                Assert.Equal("pong", req.ReceiveFrameString());
                proxy.Stop();
                req.SendFrame("again");
                // Once stopped, the proxy must not pass a new request on within 500 ms.
                Assert.False(rep.TryReceiveFrameString(TimeSpan.FromMilliseconds(500), out _));
            }
        }

        [Fact]
        public void ClientReply_EachCallbackGetsItsOwnReplyOnUiThread()
        {
            // Closed in finally so the listener stops even when an assertion fails.
            var listener = HttpServer.Program.Start();
            try
            {
                Client应答 client = new Client应答(true, form, "http://localhost:20385");
                var replies = new Dictionary<string, string>();
                bool allOnUi = true;
                foreach (string s in new[] { "one", "二" })
                    client.SenMsg(s, r => { lock (replies) replies[s] = r; allOnUi &= Thread.CurrentThread == ui; });
                Assert.True(WaitFor(() => { lock (replies) return replies.Count == 2; }));
                Assert.Equal("one", replies["one"]);
                Assert.Equal("二", replies["二"]);
                Assert.True(allOnUi);
                // The handler decompresses the request, so in socket mode (false) the client is
                // expected to send its text compressed with CompressionHelper, and the callback to
                // get the handler's reply as plain text.
                new Server应答(s => "re:" + LWFileServer.Models.CompressionHelper.DeCompress(s), 21992);
                string viaSocket = null;
                new Client应答(false, form, "tcp://localhost:21992").SenMsg("三", r => viaSocket = r);
                Assert.True(WaitFor(() => viaSocket != null));
                Assert.Equal("re:三", viaSocket);
            }
            finally { listener.Close(); }
        }
    }
}
