// Stand-in for the update web service: starts UpdateWebServer from the command line,
//   mono UpdateServer.exe --port <port> --catalog <catalog.xml> --files <folder>
// prints "listening on http://127.0.0.1:<port>/" when ready and stops at the end of its input
// (or when killed by SIGTERM or Ctrl-C).
using System;

namespace UpdateServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            string catalog = null;
            string files = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--catalog": catalog = args[i + 1]; break;
                    case "--files": files = args[i + 1]; break;
                }
            }

            if (catalog == null || files == null || args.Length % 2 != 0)
            {
                Console.Error.WriteLine("usage: UpdateServer.exe --port <port> --catalog <catalog.xml> --files <folder>");
                return 2;
            }

            using (var server = new UpdateWebServer(port, catalog, files))
            {
                server.Start();
                Console.WriteLine("listening on " + server.Url);
                Console.Out.Flush();
                while (Console.In.ReadLine() != null)
                {
                }
            }

            return 0;
        }
    }
}
