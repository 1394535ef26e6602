using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace FentaDex.Tests
{
    /// <summary>
    /// An HttpListener on a free loopback port that keeps the last request and answers with a set status and body.
    /// </summary>
    public sealed class LocalWebServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        /// <summary>The server's base address, ending in a slash.</summary>
        public string Url { get; } = $"http://127.0.0.1:{CampusGateway.FreePort()}/";
        /// <summary>The status code to answer with.</summary>
        public int Status { get; set; } = 200;
        /// <summary>The body to answer with.</summary>
        public string Answer { get; set; } = "";
        /// <summary>The last request, its headers and its body.</summary>
        public HttpListenerRequest Request { get; private set; }
        /// <summary>The last request's body.</summary>
        public string Body { get; private set; }

        /// <summary>Starts listening.</summary>
        public LocalWebServer()
        {
            listener.Prefixes.Add(Url);
            listener.Start();
            // After Dispose, GetContext throws on this thread and the loop ends.
            Task.Run(Serve);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    // Body and Request are set before the response is sent, so once the client has
                    // its answer they describe that request. Only the last request is kept.
                    Body = reader.ReadToEnd();
                }
                Request = context.Request;
                var answer = Encoding.UTF8.GetBytes(Answer);
                context.Response.StatusCode = Status;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>Stops listening.</summary>
        public void Dispose()
        {
            listener.Close();
        }
    }
}
