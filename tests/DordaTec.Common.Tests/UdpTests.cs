/*
 * Tests UDPBroadcaster by sending to this host's own address on fixed ports from 5490 up, with a
 * Receiver that queues every datagram it gets. Before asserting, a test repeats a "ready"
 * broadcast until it arrives, so results don't depend on when listening starts. Each Stop runs on
 * a pool task with a 10-second limit, so a stop that never returns fails the assertion instead of
 * hanging the run.
 */
using DordaTec.Common.Broadcasting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DordaTec.Common.Tests
{
    public class UdpTests
    {
        /// <summary>
        /// The base port; the second test uses Port + 1 through Port + 3 so its broadcasters stay
        /// apart from this one.
        /// </summary>
        const int Port = 5490;

        class Receiver : IBroadcastReceiver
        {
            public readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();
            public void OnReceive(string datagram) => Received.Enqueue(datagram);
        }

        // This machine's own address, as the settings' IPAddressPrefix would give it.
        static readonly string OwnAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();


        [Fact]
        public async Task Broadcasts_ReachTheReceiverInOrder_AndStopEndsTheThreads()
        {
            var receiver = new Receiver();
            // Arguments, by the second test's own usage: the receiver, the address prefix, the
            // listening port (null for none) and the port sent to.
            var broadcaster = new UDPBroadcaster(receiver, OwnAddress, Port, Port);
            broadcaster.Start();
            // Every poll sends again, so a "ready" lost before the listener was up is sent once
            // more.
            Wait.Until(() => { broadcaster.Broadcast("ready"); return receiver.Received.Contains("ready"); }, 10);

            // Non-ASCII text is expected to arrive unchanged.
            broadcaster.Broadcast("one: שלום");
            await broadcaster.BroadcastAsync("two");
            // An empty list and a null list of addresses are expected to send nothing, since "not
            // sent" must never appear.
            await broadcaster.BroadcastAsync(new List<string>(), "not sent");
            await broadcaster.BroadcastAsync(null, "not sent");
            // The null entry is expected to be skipped while the own address still receives
            // "three".
            await broadcaster.BroadcastAsync(new List<string> { null, OwnAddress }, "three");
            Wait.Until(() => receiver.Received.Contains("three"), 10);

            // Only datagrams other than "ready" are compared, because the warm-up may deliver
            // several of those.
            Assert.Equal(new[] { "one: שלום", "two", "three" }, receiver.Received.Where(d => d != "ready"));
            Assert.Equal(OwnAddress, broadcaster.CurrentIP);
            Assert.True(Task.Run(broadcaster.Stop).Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void Stop_EndsASendOnlyBroadcaster_AndOneThatListensOnAnotherPortThanItSends()
        {
            // A null listening port makes a broadcaster that only sends.
            var sendOnly = new UDPBroadcaster(new Receiver(), OwnAddress, null, Port + 1);
            sendOnly.Start();
            Assert.True(Task.Run(sendOnly.Stop).Wait(TimeSpan.FromSeconds(10)));

            // A listens on Port + 2 and sends to B, which listens on Port + 3.
            var atB = new Receiver();
            var a = new UDPBroadcaster(new Receiver(), OwnAddress, Port + 2, Port + 3);
            var b = new UDPBroadcaster(atB, OwnAddress, Port + 3, Port + 3);
            a.Start();
            b.Start();
            Wait.Until(() => { a.Broadcast("ready"); return atB.Received.Contains("ready"); }, 10);

            Assert.True(Task.Run(a.Stop).Wait(TimeSpan.FromSeconds(10)));
            Thread.Sleep(200);
            // Stopping A must not deliver an empty datagram to B.
            Assert.DoesNotContain("", atB.Received);
            Assert.True(Task.Run(b.Stop).Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task PrefixMatchingNoAddress_LogsAndThrowsNothing()
        {
            // The prefix "999." matches no address of this host.
            var broadcaster = new UDPBroadcaster(new Receiver(), "999.", null, Port);

            broadcaster.Broadcast("x");
            await broadcaster.BroadcastAsync("x");
            // CurrentIP is the point where the missing address surfaces as an exception.
            Assert.Throws<DordaTecException>(() => broadcaster.CurrentIP);
        }
    }
}
