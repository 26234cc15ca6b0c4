/*
 * Carries text over UDP. The send methods encode a string as UTF-8 and send it as one datagram
 * from a new UdpClient. Start launches a listener thread that decodes incoming datagrams into a
 * concurrent queue, and an eventer thread that passes each queued string to the
 * IBroadcastReceiver. The two threads hand off through Monitor.Wait and Pulse on a shared lock
 * object. Local addresses are picked by matching a configured prefix against the host's
 * DNS-resolved addresses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DordaTec.Common.Broadcasting
{
    public interface IBroadcastReceiver
    {
        void OnReceive(string datagram);
    }

    public class UDPBroadcaster
    {
        /// <summary>
        /// Resolves DNS on every read, so reading it throws DordaTecException when no local address
        /// starts with the prefix.
        /// </summary>
        public string CurrentIP => GetIPAddress(_ipAddressPrefix);
        /// <summary>
        /// Guards the Wait/Pulse handshake between the listener and the eventer; OnReceive
        /// callbacks run while the eventer holds it.
        /// </summary>
        private readonly object _locker = new object();
        private IBroadcastReceiver _receiver;

        /// <summary>
        /// Filled by the listener thread and drained by the eventer; the listener enqueues outside
        /// the lock, which the concurrent queue allows.
        /// </summary>
        private ConcurrentQueue<string> _receivedData;
        private ConcurrentQueue<string> _broadcastData;

        /// <summary>
        /// Set only by Stop; both thread loops test it at the top of each pass.
        /// </summary>
        private bool _stopWork;

        private int? _listenerPort;
        private int _senderPort;
        private string _ipAddressPrefix;

        private Thread _threadEventer;
        private Thread _threadListener;

        public UDPBroadcaster(IBroadcastReceiver receiver, string ipAddressPrefix, int? listenerPort, int senderPort)
        {
            _receiver = receiver;

            _ipAddressPrefix = ipAddressPrefix;
            _listenerPort = listenerPort;
            _senderPort = senderPort;

            _receivedData = new ConcurrentQueue<string>();
            _broadcastData = new ConcurrentQueue<string>();
        }

        public void Broadcast(string data)
        {
            try
            {
                // The hostname constructor sets the default remote end, so the datagram goes to
                // this machine's prefix-matched address on _senderPort. Any failure, including no
                // matching address, is logged rather than thrown.
                using (UdpClient sender = new UdpClient(GetIPAddress(_ipAddressPrefix), _senderPort))
                {
                    sender.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    sender.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, false);
                    byte[] dataBin = SerializeData(data);
                    sender.Send(dataBin, dataBin.Length);
                }
            }
            catch (Exception ex)
            {
                Logger.Log<UDPBroadcaster>(ex, 384450, 0, false);
            }
        }

        public async Task BroadcastAsync(string data)
        {
            try
            {

                using (UdpClient sender = new UdpClient(GetIPAddress(_ipAddressPrefix), _senderPort))
                {
                    sender.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    sender.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, false);

                    byte[] dataBin = SerializeData(data);
                    await sender.SendAsync(dataBin, dataBin.Length);
                }
            }
            catch (Exception ex)
            {
                Logger.Log<UDPBroadcaster>(ex, 384451, 0, false);
            }
        }

        public async Task BroadcastAsync(List<string> targets, string data)
        {
            try
            {
                if (targets == null || targets.Count < 1)
                    return;

                foreach (var ipAddress in targets)
                {
                    // The try is per target, so a failing address is logged and the loop moves on
                    // to the rest; the sends are awaited one after another.
                    try
                    {
                        using (UdpClient sender = new UdpClient(ipAddress, _senderPort))
                        {
                            sender.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            sender.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, false);

                            byte[] dataBin = SerializeData(data);
                            await sender.SendAsync(dataBin, dataBin.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log<UDPBroadcaster>(ex, 384452, 0, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log<UDPBroadcaster>(ex, 384453, 0, false);
            }
        }

        public void Start()
        {
            // A null port compares false here, so only a positive port starts the listener; the
            // eventer starts in every case.
            if (_listenerPort > 0)
                StartListener();

            StartEventer();
        }

        /// <summary>
        /// An empty datagram sent to the own listener port wakes its blocked Receive, and a pulse
        /// wakes the waiting eventer, so both loops see the stop flag. Start must have run.
        /// </summary>
        public void Stop()
        {
            // Set before waking the threads so each loop sees it once its blocking call returns.
            _stopWork = true;
            if (_threadListener != null)
            {
                // The port has a value here because the listener thread is created only for a
                // positive port.
                using (UdpClient waker = new UdpClient(GetIPAddress(_ipAddressPrefix), _listenerPort.Value))
                {
                    waker.Send(new byte[0], 0);
                }
                _threadListener.Join();
            }
            // Monitor.Pulse requires holding the lock; without this pulse the eventer would stay
            // in Monitor.Wait and the Join below would not return.
            lock (_locker)
            {
                Monitor.Pulse(_locker);
            }
            _threadEventer.Join();
        }

        private void StartListener()
        {
            _threadListener = new Thread(Listening);
            _threadListener.Start();
        }

        private void StartEventer()
        {
            _threadEventer = new Thread(Eventer);
            _threadEventer.Start();
        }

        private void Eventer(object obj)
        {
            while (!_stopWork)
            {
                try
                {
                    lock (_locker)
                    {
                        string data = null;
                        // Drains everything queued before waiting, so datagrams that arrived while
                        // earlier callbacks ran are still delivered.
                        while (_receivedData.TryDequeue(out data))
                        {
                            _receiver.OnReceive(data);
                        }

                        // Wait releases _locker so the listener can pulse, then takes it back. If
                        // OnReceive throws, the lock is released, the exception is logged, and the
                        // next pass drains what is left.
                        Monitor.Wait(_locker);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log<UDPBroadcaster>(ex, 384454, 0, false);
                }
            }
        }

        private void Listening(object obj)
        {
            while (!_stopWork)
            {
                try
                {
                    // Bound to every local interface on the listener port. If anything throws
                    // while the socket is in use, the outer loop logs it and builds a new socket.
                    using (UdpClient listener = new UdpClient(_listenerPort.Value))
                    {
                        listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ExclusiveAddressUse, false);

                        IPAddress ipAddress = null;
                        IPAddress.TryParse(GetIPAddress(_ipAddressPrefix), out ipAddress);

                        IPEndPoint localListen = new IPEndPoint(ipAddress, _listenerPort.Value);
                        while (!_stopWork)
                        {
                            // Blocks until a datagram arrives and overwrites localListen with the
                            // sender's endpoint. An empty datagram, such as the one Stop sends, is
                            // queued as an empty string.
                            Byte[] data = listener.Receive(ref localListen);
                            string returnData = DeserializeData(data);
                            _receivedData.Enqueue(returnData);

                            // Taking the lock before pulsing means the pulse waits while the
                            // eventer holds the lock for callbacks, and lands once the eventer is
                            // in Wait.
                            lock (_locker)
                            {
                                Monitor.Pulse(_locker);
                            }
                        }
                    }
                }

                catch (Exception ex)
                {
                    Logger.Log<UDPBroadcaster>(ex, 384455, 0, false);
                }
            }
        }

        private static string GetIPAddress(string prefix)
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
            {
                if (ip.ToString().IndexOf(prefix) == 0)
                {
                    return ip.ToString();
                }
            }

            throw new DordaTecException("IP address not found. Existing ips: " + string.Join(",", host.AddressList.Select(x => x.ToString())));
        }

        private byte[] SerializeData(string data)
        {
            return Encoding.UTF8.GetBytes(data);
        }

        /// <summary>
        /// Null or zero-length input yields an empty string; other bytes decode as UTF-8, the
        /// reverse of SerializeData.
        /// </summary>
        private string DeserializeData(byte[] binData)
        {
            if (binData == null || binData.Length < 1)
                return "";

            return Encoding.UTF8.GetString(binData);
        }

        private class SendData
        {
            public string Key { get; set; }
            public int PacketID { get; set; }
            public string Message { get; set; }
        }

        private class ReceivedData
        {
            public string Key { get; set; }
            public int LastPacketID { get; set; }
        }
    }
}
