// StubServer - stand-in for the update and telemetry servers, which are not here. It serves the
// version it is started with at /uqv.txt, and records every telemetry key POSTed to /tm.php: it
// prints each one and appends it, a line each, to the file it is given.
// Start: mono StubServer.exe <prefix, e.g. http://127.0.0.1:8765/> <version> <telemetry log file>
// and point the program at it with UQ_SERVER_URL=http://127.0.0.1:8765
using System;
using System.IO;
using System.Net;
using System.Text;

public static class StubServer
{
    public static void Main(string[] args)
    {
        Serve(args[0], args[1], args[2]);
        Console.WriteLine("Serving " + args[0] + " (version " + args[1] + ")");
        System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }

    public static HttpListener Serve(string prefix, string version, string telemetryLog)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        listener.BeginGetContext(OnRequest, new object[] { listener, version, telemetryLog });
        return listener;
    }

    static void OnRequest(IAsyncResult result)
    {
        object[] state = (object[])result.AsyncState;
        HttpListener listener = (HttpListener)state[0];
        HttpListenerContext context;
        try { context = listener.EndGetContext(result); }
        catch (Exception) { return; }
        listener.BeginGetContext(OnRequest, state);

        string answer = "";
        if (context.Request.Url.AbsolutePath.EndsWith("/uqv.txt"))
            answer = (string)state[1];
        else if (context.Request.Url.AbsolutePath.EndsWith("/tm.php"))
        {
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            foreach (string pair in body.Split('&'))
                if (pair.StartsWith("key="))
                {
                    string key = pair.Substring(4);
                    Console.WriteLine("telemetry: " + key);
                    lock (state) File.AppendAllText((string)state[2], key + "\n");
                }
        }
        else
            context.Response.StatusCode = 404;
        byte[] bytes = Encoding.UTF8.GetBytes(answer);
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
