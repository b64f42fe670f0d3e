/*
 * Exercises DigiConnect's UDP discovery against a responder on the loopback address. It covers a
 * lookup of one MAC, a blocking search that returns a Hashtable keyed by MAC with MAC and IP text
 * as values, and a search that reports each adapter through a callback. The constructor resets the
 * static DigiConnect.DiscoveryAddress before each test, because xUnit builds a new instance per
 * test. One test plays both sides: it fetches a real reply on port 2362 and sends it again to port
 * 2363 while a search listens, so the search sees the same answer twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using TCPIPadapter;
using Xunit;

namespace tests
{
    /// <summary>
    /// DigiConnect against the stand-in's discovery port. Every discovery call binds UDP port
    /// 2363, so they all stay in this one class and run one after another.
    /// </summary>
    public class DiscoveryTests
    {
        private const string Mac = "00:40:9d:21:00:01";
        private readonly ITCPIPadapter adapter = new DigiConnect();

        public DiscoveryTests()
        {
            // DiscoveryAddress is static, so it applies to every DigiConnect, including the one in
            // the field above.
            DigiConnect.DiscoveryAddress = IPAddress.Loopback;
        }

        [Fact]
        public void GetIpAddress_FindsTheAdapterByItsMacInEitherCase()
        {
            // The MAC is given upper-case here and as written below, and both must find the same
            // loopback adapter.
            Assert.Equal(IPAddress.Loopback, adapter.getIpAddress(Mac.ToUpper()));
            Assert.Equal(IPAddress.Loopback, adapter.getIpAddress(Mac));
        }

        [Fact]
        public void GetIpAddress_GivesNullForAnUnknownMac()
        {
            Assert.Null(adapter.getIpAddress("00:40:9d:99:99:99"));
        }

        [Fact]
        public void GetMacAddresses_ListsTheAdapterAfterTheWait()
        {
            // The argument 1 is the wait the test name refers to; the result maps each MAC to an
            // array of its MAC and IP text.
            Hashtable macs = adapter.getMacAddresses(1);

            Assert.Equal(new[] { Mac, "127.0.0.1" }, (string[])macs[Mac]);
        }

        [Fact]
        public async Task GetMacAddresses_ListsAnAdapterThatAnswersTwice()
        {
            byte[] request = { 0x44, 0x49, 0x47, 0x49, 0x00, 0x01, 0x00, 0x06, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            using (UdpClient relay = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // Without this timeout, the Receive below could block for good if nothing answers
                // the request; with it, Receive throws after three seconds.
                relay.Client.ReceiveTimeout = 3000;
                relay.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, 2362));
                IPEndPoint standIn = null;
                // Receive fills standIn with the sender's endpoint, but only the reply bytes are
                // used again.
                byte[] reply = relay.Receive(ref standIn);

                // The search blocks for its wait, so it runs on the thread pool while this method
                // sends the duplicate reply.
                Task<Hashtable> search = Task.Run(() => adapter.getMacAddresses(1));
                // the adapter's reply a second time, while the search waits on port 2363
                await Task.Delay(300);
                relay.Send(reply, reply.Length, new IPEndPoint(IPAddress.Loopback, 2363));

                // Awaiting the task gives the Hashtable once the search ends, and the entry must
                // match the single-answer test despite the second copy.
                Assert.Equal(new[] { Mac, "127.0.0.1" }, (string[])(await search)[Mac]);
            }
        }

        [Fact]
        public void GetMacAddresses_CallsBackAndASecondCallerGetsTheCachedAdapter()
        {
            List<string> first = new List<string>(), second = new List<string>();
            ManualResetEvent firstCalled = new ManualResetEvent(false), secondCalled = new ManualResetEvent(false);

            adapter.getMacAddresses(new Action<string, string, string>((mac, ip, name) =>
            {
                // The test waits on an event for this callback, so it comes from another thread,
                // and each list is only touched under its own lock.
                lock (first) first.Add(mac + " " + ip + " " + name);
                firstCalled.Set();
            }));
            Assert.True(firstCalled.WaitOne(3000));
            // This second search starts while the first still holds port 2363, so its answer has
            // to come from the adapter the first search already found.
            adapter.getMacAddresses(new Action<string, string, string>((mac, ip, name) =>
            {
                lock (second) second.Add(mac + " " + ip + " " + name);
                secondCalled.Set();
            }));
            Assert.True(secondCalled.WaitOne(3000));
            // the first search goes on for about five seconds and holds the port until then
            Thread.Sleep(6000);

            // One entry per list means each callback ran once for the single adapter, with MAC, IP
            // and name joined by spaces.
            Assert.Equal(new[] { Mac + " 127.0.0.1 Digi Connect ME" }, first);
            Assert.Equal(new[] { Mac + " 127.0.0.1 Digi Connect ME" }, second);
        }
    }
}
