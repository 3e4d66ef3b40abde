/*
 * Wraps NetMQ sockets in publish/subscribe, request/reply and forwarding-proxy helpers. The
 * publisher sends each message as a key frame followed by the body. A subscriber reads frames on
 * its own worker thread, drops the key frame and passes the body to its handlers, on a control's
 * UI thread when one is given. The reply server answers each request through its callback. The
 * request client queues messages with callbacks, and a worker thread sends each one compressed,
 * over HTTP or a request socket, then hands the reply to the callback through the control.
 */
using CoreSYS;
using NetMQ;
using NetMQ.Sockets;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace GardeLio
{
    #region 发布订阅模式

    /// <summary>
    /// 发布订阅模式 - 服务端
    /// </summary>
    public class Server订阅
    {
        public PublisherSocket pub = new PublisherSocket();

        /// <summary>
        /// 服务端
        /// </summary>
        /// <param name="port">监听端口</param>
        public Server订阅(int port = 1986)
        {
            // Binds on all interfaces; a port already in use makes construction throw.
            pub.Bind("tcp://*:" + port);
        }

        /// <summary>
        /// 发送信息
        /// </summary>
        /// <param name="msg">信息</param>
        /// <param name="key">各个客户端设置的识别码,发送的key必须要在客户端内订阅的数组内包括</param>
        public void SenMsg(CoreSYS.S msg,string key = "")
        {
            // The key goes out as the first frame because subscribers filter on the start of the
            // first frame, so a message reaches every client whose subscribed key is a prefix of
            // this key.
            pub.SendMoreFrame(key).SendFrame(msg);
        }
    }

    /// <summary>
    /// 发布订阅模式 - 客户端
    /// </summary>
    public class Client订阅
    {
        public delegate void ReceiveString(CoreSYS.S msg);

        private SubscriberSocket sub ;
        private Control con;
        private ThreadOp thread;

        private string key;
        public Client订阅(Control con,string key = "",string serAdd = "tcp://mq.server.example:1986")
        {
            this.con = con;
            this.key = key;
            thread = new ThreadOp("ClientSub", Work);
            sub = new SubscriberSocket();
            sub.Connect(serAdd);//客户端连接发送消息的服务端端口,
            
            // Subscribing to the empty default key receives every published message.
            sub.Subscribe(key);//订阅所有消息，键（key）不同时请订阅对应的标识
            thread.Start();
        }



        private ReceiveString receiveHandler;//接收新消息委托
        /// <summary>
        /// 接收新消息事件
        /// </summary>
        public event ReceiveString EventReceiveString
        {
            // Handlers are combined in a compare-and-swap loop, so add and remove calls on
            // different threads don't lose each other's changes; the loop retries when another
            // thread replaced the delegate between the read and the exchange.
            add
            {
                ReceiveString comparand;
                ReceiveString current = this.receiveHandler;
                do
                {
                    comparand = current;
                    ReceiveString combined = (ReceiveString)Delegate.Combine(comparand, value);
                    current = Interlocked.CompareExchange<ReceiveString>(ref this.receiveHandler, combined, comparand);
                }
                while (current != comparand);
            }
            remove
            {
                ReceiveString comparand;
                ReceiveString current = this.receiveHandler;
                do
                {
                    comparand = current;
                    ReceiveString remaining = (ReceiveString)Delegate.Remove(comparand, value);
                    current = Interlocked.CompareExchange<ReceiveString>(ref this.receiveHandler, remaining, comparand);
                }
                while (current != comparand);
            }
        }

        private bool Work(string name)
        {
            S msg = sub.ReceiveFrameString(out bool more);
            // Each publish arrives as two frames, the key and then the body; the key frame is the
            // one with more frames behind it and is dropped, so the next call reads the body.
            if (more) //--接收前面设置的key值的识别码
                return false;
            if (receiveHandler != null)
            {
                // With a control, Invoke runs the handlers on its UI thread and blocks this worker
                // until they finish; without a control they run on the worker thread.
                if (this.con != null)
                    this.con.Invoke(receiveHandler, msg);
                else
                    receiveHandler(msg);
            }
            return false;
        }
    }
    #endregion

    #region 应答模式

    /// <summary>
    /// 应答模式 - 服务端
    /// </summary>
    public class Server应答
    {
        public delegate CoreSYS.S MsgEvent(CoreSYS.S s);
        private MsgEvent msgfun;
        private ThreadOp thread;

        /// <summary>
        /// A response socket must alternate strictly between receive and send, so Work sends the
        /// callback's return value as the reply before it reads the next request.
        /// </summary>
        ResponseSocket rep = new ResponseSocket();
        /// <summary>
        /// 服务端
        /// </summary>
        /// <param name="msgfun">接收其他客户端的回答信息事件</param>
        /// <param name="port">监听端口</param>
        public Server应答(MsgEvent msgfun, int port = 1987)
        {
            this.msgfun = msgfun;
            rep.Bind("tcp://*:" + port);
            thread = new ThreadOp("ServerReply", Work);
            thread.Start();
        }
        bool Work(string name)
        {
            CoreSYS.S msg = rep.ReceiveFrameString();//同上,这里自动转换要注意
            rep.SendFrame(msgfun(msg));
            return false;
        }

    }

    /// <summary>
    /// 应答模式 - 客户端
    /// </summary>
    public class Client应答 
    {
        public delegate void SenToClientFunction(CoreSYS.S s);//返回给客户端
        private Control con;
        private ThreadOp thread;


        public string getfwq() { return url; }
        RequestSocket req = new RequestSocket();
        bool isHttp = false;
        string url = "";
        CoreNet.HttpClient httpClient = new CoreNet.HttpClient();

        /// <summary>
        /// One queued request: its message, the callback for the reply, and a flag marking it
        /// answered so that it can be removed later under the lock.
        /// </summary>
        public class TaskDat
        {
            public S msg;
            public SenToClientFunction fun;
            public bool isOK = false;
            public TaskDat(S msg, SenToClientFunction fun)
            {
                this.msg = msg;
                this.fun = fun;
            }

    
        }

        List<TaskDat> tasks = new List<TaskDat>();

        /// <summary>
        /// 客户端
        /// </summary>
        /// <param name="url">服务器</param>
        public Client应答(bool isUrl,Control con,string url = "")
        {
            if(url == "")
            {
                url = LZO.Out("J2h0dHA6Ly9jYWRpcC5za3lkZXYuY24RAAAWAAAA");
            }
            this.url = url;

            isHttp = isUrl;
            if (!isHttp)
                req.Connect(url);
            this.con = con;
            thread = new ThreadOp("ClientReply",Work,33);
            thread.Start();
        }

        bool Work(string name)
        {
            if(tasks.Count != 0)
            {
                for (int i = 0; i < tasks.Count; i++)
                {
                    TaskDat m; lock (tasks) m = tasks[i];
                    if (!m.isOK)
                    {
                        // Each pending message is compressed before either transport sends it; the
                        // reply reaches the callback through con.Invoke, so the client needs a
                        // non-null control.
                        var compressed = LWFileServer.Models.CompressionHelper.Compress(m.msg);
                        if (!isHttp)
                        {
                            // A request socket needs a send followed by a receive, so this blocks
                            // until the server replies.
                            req.SendFrame(compressed);//发送
                            CoreSYS.S msg = req.ReceiveFrameString();//接收，注意返回的值是net string类型，这里自动转换system string了
                            m.isOK = true;
                            con.Invoke(m.fun, msg);
                        }
                        else
                        {
                            string msg = httpClient.Post_txt(url + LZO.Out("HS9Ib21lL0luZGV4MhEAAAwAAAA="), compressed);
                            // A reply that fails to decompress is passed on as the raw response
                            // text.
                            CoreSYS.S reply = ""; try { reply = LWFileServer.Models.CompressionHelper.DeCompress(msg); } catch (Exception) { reply = msg; }
                            m.isOK = true;
                            con.Invoke(m.fun, reply);
                        }
                    }
                }

                // Answered tasks are removed in a separate pass under the lock. i steps back after
                // each removal because the next task shifts into index i: with two answered tasks,
                // both are removed at index 0.
                lock(tasks)
                {
                    for (int i = 0; i < tasks.Count; i++)
                    {
                        if (tasks[i].isOK)
                        {
                            tasks.RemoveAt(i);
                            i--;
                        }
                    }
                }
              
                
            }
            return false;
        }

        /// <summary>
        /// 客户端发送信息
        /// </summary>
        /// <param name="s"></param>
        /// <param name="cpuFun"></param>
        public void SenMsg(CoreSYS.S s, SenToClientFunction cpuFun)
        {
            // Only queues the request; the worker thread sends it and calls cpuFun with the reply
            // on the control's thread.
            lock(tasks)
            {
                tasks.Add(new TaskDat(s,cpuFun));
            }
            
        }
    }
    #endregion

    #region 代理模式 -- 对堵塞,效率有一定的降低
    /// <summary>
    /// 发布订阅模式的转发
    /// </summary>
    public class XProxy
    {
        /// <summary>
        /// 发送端 -- PUB
        /// 接收端 -- SUB
        /// </summary>
        /// <param name="serverPort"></param>
        /// <param name="clientPort"></param>
        public XProxy(int serverPort = 1988,int clientPort = 1989)
        {
            //SUB-PUB
            xpub.Bind("tcp://*:" + serverPort);
            // Subscribers connect to the XPUB port and publishers to the XSUB port; subscriptions
            // travel from subscribers to publishers, and messages travel the other way.
            xsub.Bind("tcp://*:" + clientPort);
            proxy = new Proxy(xpub, xsub);
            thread = new ThreadOp("XProxy", Work);
            thread.Start();
        }
        /// <summary>
        /// PUB
        /// </summary>
        XPublisherSocket xpub = new XPublisherSocket();
        /// <summary>
        /// SUB
        /// </summary>
        XSubscriberSocket xsub = new XSubscriberSocket();

        Proxy proxy;
        ThreadOp thread;

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            proxy.Stop();
        }

        bool Work(string name)
        {
            // Proxy.Start blocks this worker thread while it relays, until Stop is called.
            proxy.Start();
            return true;
        }
    }

    /// <summary>
    /// 应答
    /// </summary>
    public class ServerProxy
    {
        /// <summary>
        /// Its default ports match XProxy's, so running both at once needs different ports.
        /// </summary>
        public ServerProxy(int serverPort = 1988, int clientPort = 1989)
        {
            // Requesters connect to the router on clientPort and responders to the dealer on
            // serverPort. The router tags each request with the sender's identity so the reply
            // finds its way back, and the dealer spreads requests over the connected responders.
            back.Bind("tcp://*:" + serverPort);
            front.Bind("tcp://*:" + clientPort);
            proxy = new Proxy(front, back);
            thread = new ThreadOp("ServerProxy", Work);
            thread.Start();
        }

        DealerSocket back = new DealerSocket();
        RouterSocket front = new RouterSocket();

        Proxy proxy;
        ThreadOp thread;

        public void Stop()
        {
            proxy.Stop();
        }

        bool Work(string name)
        {
            proxy.Start();
            return true;
        }
    }

    #endregion

}
