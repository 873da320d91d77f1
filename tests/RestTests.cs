/*
 * Tests the REST client's error path. A local HttpListener answers every request with status 500.
 * Four different calls, each made with an empty input, must each return a result with resCode 400
 * and the message "Internal Error!".
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MitaTo;
using Xunit;

namespace Tests
{
    public class RestTests
    {
        [Fact]
        public async Task AnHttpErrorGivesEachCallTheInternalErrorResult()
        {
            // A server that answers every request with HTTP 500, in place of the server stand-in.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            // The background loop answers requests until the listener stops, and GetContextAsync
            // waits for each one.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    context.Response.StatusCode = 500;
                    context.Response.Close();
                }
            });
            // A ChiamateREST created after this is pointed at the failing listener instead of the
            // Harness server.
            Environment.SetEnvironmentVariable("APP_SERVER", "localhost:" + port);

            var rest = new ChiamateREST();
            out_DM[] replies =
            {
                await rest.LoginAsync(new login_in_DM()),
                await rest.GetFriends(new req_user_DM()),
                await rest.AccettaRifiutaAmicizia(new Richieste_friends_in_DM()),
                await rest.SendBattleJuggle(new UpBattle_in_DM())
            };
            foreach (var reply in replies)
            {
                Assert.Equal(400, reply.resCode);
                Assert.Equal("Internal Error!", reply.resMess);
            }
            listener.Stop();
        }
    }
}
