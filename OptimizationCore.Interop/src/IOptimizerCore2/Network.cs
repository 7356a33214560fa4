using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using IOptimizer2;
using Synoro.Core.Internal;

namespace IOptimizerCore2
{
    /// <summary>
    /// Optimizers that work together over TCP. An optimizer listens on its connection port for
    /// insertion requests; one that connects to it sends it its best solution every
    /// SolutionDistributionInterval seconds while running and may fetch its input data and a first
    /// solution. Received solutions enter the pool every SolutionExchangeInterval seconds as
    /// SolutionExchangeMode says. Wire format: frames of a type byte, a compressed flag, an Int32
    /// length and the payload (Solution.Serialize / ManagedInputData.Serialize output, GZip-compressed
    /// above DataCompressionThreshold bytes; the connection id as UTF-8 in Hello frames).
    /// </summary>
    public partial class Optimizer
    {
        const byte Hello = 1, SolutionFrame = 2, GetInput = 3, InputFrame = 4, GetSolution = 5;

        class Connection
        {
            public TcpClient Client;
            public Stream Stream;
            public string RemoteId;
        }

        public int mPort, mSecurePort, mExchangeInterval = 1, mDistributionInterval = 1, mFirstDistributionInterval = 1, mCompressionThreshold = 65536;
        public bool mFetchInputData, mFetchInitialSolution;
        public string mConnectionId;
        public SolutionExchangeMode mExchangeMode = SolutionExchangeMode.AddToPool;
        TcpListener mListener;
        readonly List<Connection> mConnections = new List<Connection>();
        readonly List<TcpClient> mServed = new List<TcpClient>();
        readonly List<byte[]> mReceived = new List<byte[]>();
        double mNextDistribution, mNextExchange;
        ManagedSolution mLastSent;

        /// <summary>
        /// Listens on port for insertion requests (0 stops listening). The secure port would need a
        /// server certificate, and none is named by the code, so it is refused.
        /// </summary>
        public bool Listen(int port, bool secure)
        {
            if (secure || port < 0 || port > IPEndPoint.MaxPort)
                return false;
            if (mListener != null)
                mListener.Stop();
            mListener = null;
            mPort = 0;
            if (port == 0)
                return true;
            TcpListener listener = new TcpListener(IPAddress.Any, port);
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                return false;
            }
            mListener = listener;
            mPort = port;
            lock (sActive)
                sActive.Add(this);
            Thread accept = new Thread(() => Accept(listener));
            accept.IsBackground = true;
            accept.Start();
            return true;
        }

        void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (mServed)
                        mServed.Add(client);
                    Thread serve = new Thread(() => Serve(client));
                    serve.IsBackground = true;
                    serve.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        /// <summary>
        /// Answers one connected optimizer until it closes the connection.
        /// </summary>
        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    Stream stream = client.GetStream();
                    byte type;
                    byte[] payload;
                    while (Read(stream, out type, out payload))
                    {
                        if (type == Hello)
                            Send(stream, Hello, Encoding.UTF8.GetBytes(mConnectionId ?? ""));
                        else if (type == GetInput)
                            Send(stream, InputFrame, Serialize(mInput, null));
                        else if (type == GetSolution)
                            Send(stream, SolutionFrame, Serialize(null, GetFirst(false)));
                        else if (type == SolutionFrame && mExchangeMode != SolutionExchangeMode.OnlyLocalDB && mExchangeInterval > 0)
                        {
                            // kept as received: Distribute reads it against the input of the run
                            lock (mReceived)
                                mReceived.Add(payload);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // the connection broke; the other optimizer may connect again
            }
            lock (mServed)
                mServed.Remove(client);
        }

        /// <summary>
        /// Connects to the optimizer listening at host:port and exchanges the connection ids.
        /// Returns false when nothing answers there.
        /// </summary>
        public bool Connect(string host, int port, bool secure)
        {
            TcpClient client = new TcpClient();
            try
            {
                client.Connect(host, port);
                client.ReceiveTimeout = 10000;
                Stream stream = client.GetStream();
                if (secure)
                {
                    SslStream ssl = new SslStream(stream);
                    ssl.AuthenticateAsClient(host);
                    stream = ssl;
                }
                Connection c = new Connection { Client = client, Stream = stream };
                byte type;
                byte[] payload;
                Send(stream, Hello, Encoding.UTF8.GetBytes(mConnectionId ?? ""));
                if (!Read(stream, out type, out payload) || type != Hello)
                    throw new IOException("no optimizer at " + host + ":" + port);
                c.RemoteId = Encoding.UTF8.GetString(payload);
                lock (mConnections)
                    mConnections.Add(c);
                lock (sActive)
                    sActive.Add(this);
                return true;
            }
            catch (Exception)
            {
                client.Close();
                return false;
            }
        }

        void StartConnections()
        {
            mNextDistribution = mFirstDistributionInterval;
            mNextExchange = mExchangeInterval;
        }

        void CloseConnections()
        {
            Listen(0, false);
            lock (mConnections)
            {
                foreach (Connection c in mConnections)
                    c.Client.Close();
                mConnections.Clear();
            }
            lock (mServed)
            {
                foreach (TcpClient c in mServed)
                    c.Close();
            }
        }

        /// <summary>
        /// From Tick: sends a new best solution to the connected optimizers when the distribution
        /// interval is over, and puts received solutions into the pool when the exchange interval
        /// is (at the end of a run, always).
        /// </summary>
        void Distribute(double time, bool last = false)
        {
            if (mDistributionInterval > 0 && time >= mNextDistribution && mConnections.Count > 0)
            {
                mNextDistribution = time + mDistributionInterval;
                ManagedSolution best = GetFirst(false);
                if (best != null && best != mLastSent)
                {
                    mLastSent = best;
                    byte[] payload = Serialize(null, best);
                    lock (mConnections)
                        mConnections.RemoveAll(c => !Send(c, SolutionFrame, payload));
                }
            }
            if (!last && (mExchangeInterval <= 0 || time < mNextExchange))
                return;
            mNextExchange = time + mExchangeInterval;
            byte[][] received;
            lock (mReceived)
            {
                received = mReceived.ToArray();
                mReceived.Clear();
            }
            lock (mLock)
            {
                foreach (byte[] payload in received)
                {
                    ManagedSolution s = mOwner.internalDeserializeSolution(new MemoryStream(payload));
                    if (s == null)
                        continue;
                    if (mExchangeMode == SolutionExchangeMode.ReplaceWorst && mPool.Count >= mCapacity && mPool.Count > 1)
                    {
                        Entry worst = mPool[mPool.Count - 1];
                        if (Compare(s.Invalidity, s.Value, worst.Invalidity, worst.Value) < 0 && Insert(s, null, null) >= 0 && mPool.Contains(worst))
                        {
                            SolutionWrapper.Delete(worst.S);
                            mPool.Remove(worst);
                        }
                    }
                    else
                        Insert(s, null, null);
                }
            }
        }

        /// <summary>
        /// Asks the connected optimizers for their input data (with input data fetching enabled).
        /// </summary>
        ManagedInputData FetchInputData()
        {
            byte[] payload = mFetchInputData ? Request(GetInput) : null;
            return payload == null ? null : mOwner.internalDeserializeInputData(new MemoryStream(payload));
        }

        ManagedSolution FetchInitialSolution()
        {
            byte[] payload = mFetchInputData && mFetchInitialSolution ? Request(GetSolution) : null;
            return payload == null ? null : mOwner.internalDeserializeSolution(new MemoryStream(payload));
        }

        /// <summary>
        /// The first non-empty answer of the connected optimizers to a request, or null.
        /// </summary>
        byte[] Request(byte type)
        {
            Connection[] connections;
            lock (mConnections)
                connections = mConnections.ToArray();
            foreach (Connection c in connections)
            {
                lock (c)
                {
                    byte answer;
                    byte[] payload;
                    if (Send(c.Stream, type, new byte[0]) && Read(c.Stream, out answer, out payload) && payload.Length > 0)
                        return payload;
                }
            }
            return null;
        }

        static byte[] Serialize(ManagedInputData input, ManagedSolution s)
        {
            MemoryStream ms = new MemoryStream();
            bool ok = input != null ? input.Serialize(ms) : s != null && s.Serialize(ms);
            return ok ? ms.ToArray() : new byte[0];
        }

        bool Send(Connection c, byte type, byte[] payload)
        {
            lock (c)
                return Send(c.Stream, type, payload);
        }

        bool Send(Stream stream, byte type, byte[] payload)
        {
            bool compressed = payload.Length > mCompressionThreshold;
            if (compressed)
            {
                MemoryStream ms = new MemoryStream();
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress))
                    zip.Write(payload, 0, payload.Length);
                payload = ms.ToArray();
            }
            try
            {
                BinaryWriter w = new BinaryWriter(stream);
                w.Write(type);
                w.Write(compressed);
                w.Write(payload.Length);
                w.Write(payload);
                w.Flush();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static bool Read(Stream stream, out byte type, out byte[] payload)
        {
            type = 0;
            payload = null;
            BinaryReader r = new BinaryReader(stream);
            try
            {
                type = r.ReadByte();
                bool compressed = r.ReadBoolean();
                payload = r.ReadBytes(r.ReadInt32());
                if (compressed)
                {
                    MemoryStream ms = new MemoryStream();
                    using (GZipStream zip = new GZipStream(new MemoryStream(payload), CompressionMode.Decompress))
                        zip.CopyTo(ms);
                    payload = ms.ToArray();
                }
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }
    }
}
