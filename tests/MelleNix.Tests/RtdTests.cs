/*
 * Drives Connect as Excel would, with each test's Terminal acting as the terminal. Terminal serves
 * the pipe named by LoginHelper and waits for ServerStart to connect the add-in. It then reads the
 * add-in's requests and writes serialized XLLinkItem quotes. The tests expect a request of
 * exchange|symbol to subscribe and the same followed by '#' to unsubscribe, with nothing between
 * consecutive requests. Values are checked by polling RefreshData, whose result has topic ids in
 * row 0 and values in row 1.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelleNix;
using MelleNix.pipeclient;
using NorenPlugin;
using Xunit;

namespace MelleNix.Tests
{
    /// <summary>Excel's calls to the add-in, with the test playing the terminal on the login's pipe.</summary>
    public class RtdTests
    {
        [Fact]
        public void AQuoteForASubscribedSymbolReachesRefreshData()
        {
            using var terminal = new Terminal();
            terminal.ConnectData(1, "RELIANCE-EQ^NSE", "LTP");
            // The subscription for a new symbol is sent at once, exchange first, the reverse of
            // the cell's symbol^exchange key.
            Assert.Equal("NSE|RELIANCE-EQ", terminal.Read("NSE|RELIANCE-EQ".Length));

            terminal.Send(new XLLinkItem { Exchange = "NSE", Trading_Symbol = "RELIANCE-EQ", LTP = 2450.5 });
            // The quote arrives asynchronously, so the value is polled for; Heartbeat answering 1
            // tells Excel the server is alive.
            terminal.WaitForValue(1, 2450.5);
            Assert.Equal(1, terminal.Connect.Heartbeat());
        }

        [Fact]
        public void ASecondCellGetsTheLastQuoteAndTheSymbolGoesWithItsLastCell()
        {
            using var terminal = new Terminal();
            terminal.ConnectData(1, "TCS-EQ^NSE", "LTP");
            Assert.Equal("NSE|TCS-EQ", terminal.Read("NSE|TCS-EQ".Length));
            terminal.Send(new XLLinkItem { Exchange = "NSE", Trading_Symbol = "TCS-EQ", LTP = 3890, BidPrice1 = 3889.5 });
            terminal.WaitForValue(1, 3890.0);

            // The test expects no second request for a symbol already subscribed. The new topic
            // takes 3889.5 from the last quote, whose BidPrice1 feeds the BidPrice field.
            terminal.ConnectData(2, "TCS-EQ^NSE", "BidPrice");
            terminal.WaitForValue(2, 3889.5);

            // Topic 2 still uses the symbol, so dropping topic 1 must leave it subscribed and the
            // next quote must still reach topic 2.
            terminal.Connect.DisconnectData(1);
            terminal.Send(new XLLinkItem { Exchange = "NSE", Trading_Symbol = "TCS-EQ", LTP = 3891, BidPrice1 = 3890.5 });
            terminal.WaitForValue(2, 3890.5);

            terminal.Connect.DisconnectData(2);
            // The '#' request is expected only when the symbol's last topic goes.
            Assert.Equal("NSE|TCS-EQ#", terminal.Read("NSE|TCS-EQ#".Length));
        }

        [Fact]
        public void ServerTerminateUnsubscribesEachSymbol()
        {
            using var terminal = new Terminal();
            terminal.ConnectData(1, "RELIANCE-EQ^NSE", "LTP");
            terminal.ConnectData(2, "SBIN-EQ^BSE", "Volume");
            // The two requests arrive back to back with no separator, so they are read as one text
            // of their summed length.
            Assert.Equal("NSE|RELIANCE-EQBSE|SBIN-EQ", terminal.Read("NSE|RELIANCE-EQBSE|SBIN-EQ".Length));

            terminal.Connect.ServerTerminate();
            // Both unsubscriptions are read as one text, but only their presence is checked, not
            // their order.
            string unsubscribed = terminal.Read("NSE|RELIANCE-EQ#BSE|SBIN-EQ#".Length);
            Assert.Contains("NSE|RELIANCE-EQ#", unsubscribed);
            Assert.Contains("BSE|SBIN-EQ#", unsubscribed);
        }

        [Fact]
        public void AfterCalculateSendsThePendingSubscriptions()
        {
            using var terminal = new Terminal();
            terminal.ConnectData(1, "RELIANCE-EQ^NSE", "LTP");
            terminal.ConnectData(2, "SBIN-EQ^BSE", "LTP");
            Assert.Equal("NSE|RELIANCE-EQBSE|SBIN-EQ", terminal.Read("NSE|RELIANCE-EQBSE|SBIN-EQ".Length));
            // A key without a caret is rejected, so INFY-EQ never becomes a request.
            terminal.ConnectData(3, "INFY-EQ", "LTP");

            Connect.App_AfterCalculate();
            // App_AfterCalculate is expected to send both valid symbols again, in the order they
            // were connected, and to empty mapEvleriaLinkDataTemp.
            Assert.Equal("NSE|RELIANCE-EQBSE|SBIN-EQ", terminal.Read("NSE|RELIANCE-EQBSE|SBIN-EQ".Length));
            Assert.Empty(Connect.mapEvleriaLinkDataTemp);
        }

        [Fact]
        public async Task TheTerminalQuittingWithARequestUnreadDisconnectsTheAddIn()
        {
            // Not in a using: Dispose reads from the pipe, and this test closes that pipe itself.
            var terminal = new Terminal();
            terminal.ConnectData(1, "RELIANCE-EQ^NSE", "LTP");
            // The terminal never reads this request, so it is still in the pipe when the server
            // end is closed.
            Assert.True((await Connect._client.SendMessage("NSE|RELIANCE-EQ").WaitAsync(TimeSpan.FromSeconds(5))).IsSuccess);
            terminal.pipe.Dispose();

            var deadline = DateTime.Now.AddSeconds(5);
            // Polls for up to five seconds until the add-in's pipe client sees that the pipe has
            // closed.
            while (Connect._client._pipeClient.IsConnected && DateTime.Now < deadline)
                Thread.Sleep(50);
            Assert.False(Connect._client._pipeClient.IsConnected);
            terminal.Connect.ServerTerminate();
        }

        [Fact]
        public async Task SendingWithoutTheTerminalRaisesTheErrorOnceThenFails()
        {
            Connect.oThis = new Connect();
            var client = new PipeClient(LoginHelper.PipeName);
            // With no server on the pipe name, the first SendMessage is expected to throw
            // IOException directly; the next call should complete with a failed TaskResult
            // instead.
            Assert.IsType<IOException>(Record.Exception(() => { client.SendMessage("NSE|RELIANCE-EQ"); }));

            TaskResult sent = await client.SendMessage("NSE|RELIANCE-EQ").WaitAsync(TimeSpan.FromSeconds(5));
            Assert.False(sent.IsSuccess);
        }

        private sealed class Terminal : IDisposable, IRTDUpdateEvent
        {
            public readonly Connect Connect = new Connect();
            /// <summary>
            /// Byte mode makes requests a plain stream, so Read gathers them up to a length. With a
            /// limit of one instance, a second Terminal cannot open while one exists.
            /// </summary>
            public readonly NamedPipeServerStream pipe = new NamedPipeServerStream(LoginHelper.PipeName,
                PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            public Terminal()
            {
                // The wait starts before ServerStart, which is expected to connect the add-in's
                // pipe client; after ten seconds the test fails.
                Task connected = pipe.WaitForConnectionAsync();
                Connect.ServerStart(this);
                Assert.True(connected.Wait(TimeSpan.FromSeconds(10)), "the add-in did not connect");
            }

            public int HeartbeatInterval { get; set; }

            /// <summary>
            /// Left empty: the tests poll RefreshData themselves in WaitForValue.
            /// </summary>
            public void UpdateNotify()
            {
            }

            public void Disconnect()
            {
            }

            public void ConnectData(int topicId, string key, string field)
            {
                Array strings = new[] { key, field };
                bool newValues = true;
                // The return value is dropped; the tests judge ConnectData by what it sends on the
                // pipe and by RefreshData.
                Connect.ConnectData(topicId, ref strings, ref newValues);
            }

            public void Send(XLLinkItem quote)
            {
                pipe.Write(NorenXLStores.ProtoSerialize(quote));
            }

            /// <summary>Reads what the add-in sends until it makes up this many characters.</summary>
            public string Read(int length)
            {
                var buffer = new byte[2048];
                var text = new StringBuilder();
                using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                while (text.Length < length)
                {
                    // All reads share one five-second token, so a timeout throws through Result
                    // and fails the test. Length counts decoded characters, which equal bytes for
                    // the ASCII keys used here.
                    text.Append(Encoding.UTF8.GetString(buffer, 0, pipe.ReadAsync(buffer, timeout.Token).AsTask().Result));
                }
                return text.ToString();
            }

            /// <summary>Waits until RefreshData returns the topic with the value.</summary>
            public void WaitForValue(int topicId, object value)
            {
                var deadline = DateTime.Now.AddSeconds(5);
                while (true)
                {
                    int count = 0;
                    var values = (object[,])Connect.RefreshData(ref count);
                    for (int i = 0; i < count; i++)
                    {
                        // Equals on boxed values also compares types, which is why callers pass
                        // 3890.0 as a double.
                        if (values[0, i].Equals(topicId) && value.Equals(values[1, i]))
                            return;
                    }
                    // Retries every 50 ms; after five seconds it fails with the topic and value in
                    // the message.
                    Assert.True(DateTime.Now < deadline, $"topic {topicId} did not get {value}");
                    Thread.Sleep(50);
                }
            }

            public void Dispose()
            {
                // Reads the unsubscriptions too: data left unread would reset the add-in's end when the pipe closes.
                int unsubscriptions = Connect.mapSymbolTopics.Keys.Sum(key => key.Length + 1);
                Connect.ServerTerminate();
                Read(unsubscriptions);
                pipe.Dispose();
            }
        }
    }
}
