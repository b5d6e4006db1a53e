// Stand-in for the outside log server the game uploads its logs to (MulticastClient.UploadFile, HTTP PUT /<name>).
// Usage: LogServer [port, default 56990] [folder, default ./logs]; listens on 127.0.0.1 only.
using System;
using System.IO;
using System.Net;

namespace LogServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 56990;
            string folder = args.Length > 1 ? args[1] : "logs";
            Directory.CreateDirectory(folder);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:{0}/, storing into {1}", port, Path.GetFullPath(folder));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                if (context.Request.HttpMethod == "PUT")
                {
                    string path = Path.Combine(folder, Path.GetFileName(context.Request.Url.LocalPath));
                    using (FileStream file = File.Create(path))
                    {
                        context.Request.InputStream.CopyTo(file);
                    }
                    Console.WriteLine("Stored {0}", path);
                }
                else
                {
                    context.Response.StatusCode = 405;
                }
                context.Response.Close();
            }
        }
    }
}
