/*
 * Example: passes the text given as arguments through each of GardeLio's helpers and prints what
 * comes back. Client应答 needs the HTTP stand-in (stubs/HttpServer) running on localhost:20385.
 */
using GardeLio;
using NetMQ;
using NetMQ.Sockets;
using System;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // Arguments are joined with single spaces. With none, a fixed sample mixing Chinese
            // and Latin text is used.
            string text = args.Length > 0 ? string.Join(" ", args) : "你好, GardeLio";

            // The Control that the library invokes replies on: a Form whose thread runs its message loop.
            ManualResetEvent ready = new ManualResetEvent(false);
            Form form = new Form();
            // Load fires only once the message loop is running, so waiting on ready keeps the form
            // from reaching the library before its thread can take work.
            form.Load += (o, e) => ready.Set();
            // Background, so the thread does not keep the process alive after Main returns.
            // Windows Forms needs the STA apartment set before Start.
            Thread ui = new Thread(() => Application.Run(form)) { IsBackground = true };
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            ready.WaitOne();

            string aes = DESEncrypt.AESEncrypt(text, "key", "iv");
            Console.WriteLine("AES: " + aes + " -> " + DESEncrypt.AESDecrypt(aes, "key", "iv"));
            string lzo = LZO.In(text);
            Console.WriteLine("LZO: " + lzo + " -> " + LZO.Out(lzo));
            string packed = LZO.ByteToText(Encoding.UTF8.GetBytes(text));
            Console.WriteLine("Packed: " + Encoding.UTF8.GetString(LZO.TextToByte(packed).ToArray()));

            XProxy xproxy = new XProxy(21988, 21989);
            ManualResetEvent got = new ManualResetEvent(false);
            new Client订阅(form, "news", "tcp://localhost:21988").EventReceiveString += m => { Console.WriteLine("Subscribed: " + m); got.Set(); };
            // Messages published before the subscription reaches the publisher are dropped, so the
            // text is resent every 200 ms until the handler sets got.
            using (PublisherSocket pub = new PublisherSocket(">tcp://localhost:21989"))
                while (!got.WaitOne(200))
                    pub.SendMoreFrame("news").SendFrame(text);
            xproxy.Stop();

            new Server应答(s => "answer to " + s, 21987);
            using (RequestSocket req = new RequestSocket(">tcp://localhost:21987"))
            {
                req.SendFrame(text);
                Console.WriteLine("Server应答: " + req.ReceiveFrameString());
            }

            ServerProxy proxy = new ServerProxy(21990, 21991);
            // The '>' prefix makes both sockets connect, the responder to the proxy's first port
            // and the requester to its second, so the request crosses the proxy.
            using (ResponseSocket rep = new ResponseSocket(">tcp://localhost:21990"))
            using (RequestSocket req = new RequestSocket(">tcp://localhost:21991"))
            {
                req.SendFrame(text);
                rep.SendFrame("relayed " + rep.ReceiveFrameString());
                Console.WriteLine("ServerProxy: " + req.ReceiveFrameString());
            }
            proxy.Stop();

            ManualResetEvent answered = new ManualResetEvent(false);
            Client应答 client = new Client应答(true, form, "http://localhost:20385");
            client.SenMsg(text, r => { Console.WriteLine("Client应答 (" + client.getfwq() + "): " + r); answered.Set(); });
            // The UI thread is background, so Main blocks here until the callback runs.
            answered.WaitOne();
        }
    }
}
