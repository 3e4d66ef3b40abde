/*
 * Posts text over HTTP and returns the response body as text.
 */
using System.Net;
using System.Text;

namespace CoreNet
{
    public class HttpClient
    {
        public string Post_txt(string url, string txt)
        {
            using (WebClient wc = new WebClient())
            {
                wc.Encoding = Encoding.UTF8;
                return wc.UploadString(url, txt);
            }
        }
    }
}
