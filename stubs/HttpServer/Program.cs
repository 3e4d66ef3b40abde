/*
 * Stand-in for the HTTP server that Client应答 posts to, which can't be had. It listens on
 * http://localhost:20385/, decompresses each POST body with CompressionHelper and answers, on
 * any path, with the text it received, compressed the same way; a body it can't decompress gets
 * status 400.
 */
using LWFileServer.Models;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace HttpServer
{
    public class Program
    {
        public static HttpListener Start(string prefix = "http://localhost:20385/")
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch (Exception) { return; }
                    string body;
                    using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    try
                    {
                        byte[] reply = Encoding.UTF8.GetBytes(CompressionHelper.Compress(CompressionHelper.DeCompress(body)));
                        ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    }
                    catch (Exception) { ctx.Response.StatusCode = 400; }
                    ctx.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        public static void Main(string[] args)
        {
            Start();
            Console.WriteLine("Listening on http://localhost:20385/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
