// Stand-in for the activation servers (register1..3): a loopback HTTP server that answers
// PUT /api/license as a real server answers an invalid activation code, i.e. the JSON of an
// ActivationServer.DataTypes.LicenseResponse with LicResult eCodeInvalid (3) and no License.
// It always refuses and never issues a licence. Anything else gets 404.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ActivationServer.StandIn
{
    public sealed class StandInActivationServer : IDisposable
    {
        // LicenseResponse.eLicResult.eCodeInvalid
        const int eCodeInvalid = 3;
        readonly HttpListener listener = new HttpListener();

        /// <summary>Base URL for the client's server list, e.g. "http://127.0.0.1:5099".</summary>
        public string BaseAddress { get; private set; }
        /// <summary>Number of PUT /api/license requests answered.</summary>
        public int RequestCount => requestCount;
        int requestCount;

        public void Start(int port)
        {
            BaseAddress = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(BaseAddress + "/");
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception) { }
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                reader.ReadToEnd();
            var resp = ctx.Response;
            if (ctx.Request.HttpMethod == "PUT" && ctx.Request.Url.AbsolutePath.TrimEnd('/') == "/api/license")
            {
                Interlocked.Increment(ref requestCount);
                byte[] body = Encoding.UTF8.GetBytes("{\"LicResult\":" + eCodeInvalid + ",\"License\":null}");
                resp.StatusCode = 200;
                resp.ContentType = "application/json; charset=utf-8";
                resp.ContentLength64 = body.Length;
                resp.OutputStream.Write(body, 0, body.Length);
            }
            else
            {
                resp.StatusCode = 404;
            }
            resp.Close();
        }

        public void Dispose()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5099;
            using (var server = new StandInActivationServer())
            {
                server.Start(port);
                Console.WriteLine(server.BaseAddress);
                Console.WriteLine("Stand-in activation server: refuses every code. Ctrl+C ends.");
                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                done.Wait();
            }
        }
    }
}
