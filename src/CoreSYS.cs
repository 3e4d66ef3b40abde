/*
 * The message text type S, carried as a string, and ThreadOp, which runs a work function again and
 * again on a background thread of its own until the function returns true.
 */
using System;
using System.Threading;

namespace CoreSYS
{
    public class S
    {
        private readonly string value;

        private S(string value)
        {
            this.value = value;
        }

        public static implicit operator S(string value)
        {
            return new S(value);
        }

        public static implicit operator string(S s)
        {
            return s?.value;
        }
    }

    public class ThreadOp
    {
        private readonly Thread thread;

        /// <summary>
        /// work is called with name until it returns true, waiting sleep milliseconds between calls.
        /// </summary>
        public ThreadOp(string name, Func<string, bool> work, int sleep = 0)
        {
            thread = new Thread(() =>
            {
                while (!work(name))
                {
                    if (sleep > 0)
                        Thread.Sleep(sleep);
                }
            });
            thread.Name = name;
            thread.IsBackground = true;
        }

        public void Start()
        {
            thread.Start();
        }
    }
}
