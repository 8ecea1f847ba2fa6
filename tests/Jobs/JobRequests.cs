using System.Linq;
using Xunit;

namespace Game.Tests
{
    // What the server stand-in received during one job test (the world's first load is forgotten).
    static class JobRequests
    {
        // GameWorld.Ensure, then only the requests that follow count.
        public static void Ensure()
        {
            GameWorld.Ensure();
            lock (GameWorld.Server.requests) GameWorld.Server.requests.Clear();
        }

        // The paths asked for, in order, without the error logs that any failed parse sends.
        public static string[] Paths()
        {
            return PathsOf(GameWorld.Server).Where(p => p != "/api/putlog").ToArray();
        }

        // Every path a server stand-in was asked for, in order.
        public static string[] PathsOf(GameServer server)
        {
            lock (server.requests) return server.requests.Select(r => r.Split(' ')[1]).ToArray();
        }

        // The bodies of the requests "METHOD /path", in order.
        public static string[] Bodies(string request)
        {
            lock (GameWorld.Server.requests)
            {
                return GameWorld.Server.requests.Where(r => r == request || r.StartsWith(request + " "))
                    .Select(r => r.Length > request.Length ? r.Substring(request.Length + 1) : "").ToArray();
            }
        }

        public static string Body(string request)
        {
            string[] bodies = Bodies(request);
            Assert.NotEmpty(bodies);
            return bodies[0];
        }
    }
}
