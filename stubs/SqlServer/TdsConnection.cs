// Stand-in for SQL Server (a loopback TDS endpoint handing the statements to SQLite): one client connection,
// pre-login, login, SQL batches, RPC (sp_executesql), transaction manager requests, attention, and MARS (the
// Session Multiplex Protocol carrying several TDS sessions over the connection, all on one SQLite session).
using System.Buffers.Binary;
using System.Globalization;
using System.Net.Sockets;

namespace Em2s.Stubs.SqlServer
{
    /// <summary>
    /// A client connection: a reader of packets, a worker running requests in order, a sender respecting MARS windows.
    /// With MARS the client logs in with plain packets and then switches to SMP frames (told apart by their first byte, 0x53).
    /// </summary>
    internal sealed class TdsConnection : IDisposable
    {
        private const byte SqlBatch = 0x01;
        private const byte Rpc = 0x03;
        private const byte Attention = 0x06;
        private const byte TransactionManager = 0x0E;
        private const byte Login = 0x10;
        private const byte Prelogin = 0x12;
        private const byte Syn = 0x01;
        private const byte Ack = 0x02;
        private const byte Fin = 0x04;
        private const byte Data = 0x08;
        private const string ServerName = "SqlServerReplacement";

        private readonly SqlServerReplacement server;
        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly ushort spid;
        private readonly object gate = new object();
        private readonly SemaphoreSlim work = new SemaphoreSlim(0);
        private readonly SemaphoreSlim send = new SemaphoreSlim(0);
        private readonly List<Request> requests = new List<Request>();
        private readonly Channel plain = new Channel(0, false, uint.MaxValue);
        private readonly Dictionary<ushort, Channel> sessions = new Dictionary<ushort, Channel>();
        private readonly Queue<byte[]> control = new Queue<byte[]>();
        private readonly CancellationTokenSource closed = new CancellationTokenSource();
        private Channel executing;
        private bool mars;
        private bool marsRequested;
        private int packetSize = 4096;
        private SqlSession session;
        private long transactionId;

        public TdsConnection(SqlServerReplacement server, TcpClient client, ushort spid)
        {
            this.server = server;
            this.client = client;
            this.spid = spid;
            stream = client.GetStream();
            Worker = new Thread(Work) { IsBackground = true, Name = "TDS worker " + spid };
            Worker.Start();
            new Thread(Send) { IsBackground = true, Name = "TDS sender " + spid }.Start();
        }

        /// <summary>The worker thread (SQLite calls block; it ends with the connection, after closing the SQLite session).</summary>
        public Thread Worker { get; }

        /// <summary>Reads the client's packets until it disconnects (blocking: the replacement's threads never wait on the thread pool).</summary>
        public void Run()
        {
            var header = new byte[16];
            try
            {
                while (true)
                {
                    if (!Read(header, 0, 8))
                    {
                        break;
                    }
                    mars |= marsRequested && header[0] == 0x53;
                    if (!mars)
                    {
                        var body = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(2)) - 8];
                        if (!Read(body, 0, body.Length))
                        {
                            break;
                        }
                        OnPacket(plain, header[0], header[1], body);
                        continue;
                    }
                    if (!Read(header, 8, 8))
                    {
                        break;
                    }
                    var payload = new byte[BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(4)) - 16];
                    if (!Read(payload, 0, payload.Length))
                    {
                        break;
                    }
                    OnSmp(header[1], BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2)), BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(8)), BinaryPrimitives.ReadUInt32LittleEndian(header.AsSpan(12)), payload);
                }
            }
            catch (Exception e)
            {
                LogUnexpected(e);
            }
            finally
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                if (closed.IsCancellationRequested)
                {
                    return;
                }
                closed.Cancel();
            }
            client.Dispose();
        }

        /// <summary>Logs an exception that is not the connection closing (a malformed packet, a fault of the replacement).</summary>
        private void LogUnexpected(Exception e)
        {
            if (e is not (IOException or ObjectDisposedException or SocketException or OperationCanceledException))
            {
                server.Log($"Connection {spid} closed on an unexpected error: {e}");
            }
        }

        private bool Read(byte[] buffer, int offset, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, offset + read, count - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>A TDS packet of a session: gathered into messages; attention and pre-login answered at once, the rest queued.</summary>
        private void OnPacket(Channel channel, byte type, byte status, byte[] body)
        {
            if (channel.Message == null)
            {
                channel.Message = new MemoryStream();
                channel.MessageType = type;
                channel.MessageStatus = status;
            }
            channel.Message.Write(body);
            if ((status & 0x01) == 0)
            {
                return;
            }
            var request = new Request(channel, channel.MessageType, channel.MessageStatus, channel.Message.ToArray());
            channel.Message = null;
            if ((status & 0x02) != 0)
            {
                return;
            }
            if (request.Type == Prelogin)
            {
                OnPrelogin(request.Payload);
            }
            else if (request.Type == Attention)
            {
                lock (gate)
                {
                    requests.RemoveAll(r => r.Channel == channel);
                    if (executing == channel)
                    {
                        channel.Attention = true;
                        session?.Cancel();
                    }
                    else
                    {
                        AcknowledgeAttention(channel);
                    }
                }
                send.Release();
            }
            else
            {
                lock (gate)
                {
                    requests.Add(request);
                }
                work.Release();
            }
        }

        /// <summary>A Session Multiplex Protocol frame (MARS): SYN opens a session, FIN closes it, ACK and DATA move its window.</summary>
        private void OnSmp(byte flags, ushort id, uint sequence, uint window, byte[] payload)
        {
            Channel channel;
            lock (gate)
            {
                if (flags == Syn)
                {
                    sessions[id] = new Channel(id, true, window);
                    return;
                }
                if (!sessions.TryGetValue(id, out channel))
                {
                    return;
                }
                if (flags == Fin)
                {
                    sessions.Remove(id);
                    channel.Closed = true;
                    requests.RemoveAll(r => r.Channel == channel);
                    return;
                }
                channel.PeerWindow = window;
                if ((flags & Data) != 0 && sequence + 2 >= channel.Advertised)
                {
                    channel.Advertised = sequence + 8;
                    control.Enqueue(Frame(Ack, id, channel.Sent, channel.Advertised, Array.Empty<byte>()));
                }
            }
            send.Release();
            if ((flags & Data) == 0)
            {
                return;
            }
            byte[] pending = channel.Incoming.Concat(payload).ToArray();
            int offset = 0;
            while (pending.Length - offset >= 8)
            {
                int length = BinaryPrimitives.ReadUInt16BigEndian(pending.AsSpan(offset + 2));
                if (pending.Length - offset < length)
                {
                    break;
                }
                OnPacket(channel, pending[offset], pending[offset + 1], pending.AsSpan(offset + 8, length - 8).ToArray());
                offset += length;
            }
            channel.Incoming = pending.AsSpan(offset).ToArray();
        }

        /// <summary>PRELOGIN: version, no encryption (ENCRYPT_NOT_SUP), MARS as the client asked.</summary>
        private void OnPrelogin(byte[] payload)
        {
            bool marsRequested = false;
            for (int i = 0; i + 4 < payload.Length && payload[i] != 0xFF; i += 5)
            {
                int offset = BinaryPrimitives.ReadUInt16BigEndian(payload.AsSpan(i + 1));
                if (payload[i] == 4 && offset < payload.Length)
                {
                    marsRequested = payload[offset] == 1;
                }
            }
            var options = new (byte Token, byte[] Value)[]
            {
                (0, new byte[] { 16, 0, 0x03, 0xE8, 0, 0 }),
                (1, new byte[] { 0x02 }),
                (2, new byte[] { 0 }),
                (3, Array.Empty<byte>()),
                (4, new byte[] { marsRequested ? (byte)1 : (byte)0 }),
            };
            var writer = new TdsWriter();
            int dataOffset = options.Length * 5 + 1;
            foreach (var (token, value) in options)
            {
                writer.Byte(token);
                writer.Byte((byte)(dataOffset >> 8));
                writer.Byte((byte)dataOffset);
                writer.Byte(0);
                writer.Byte((byte)value.Length);
                dataOffset += value.Length;
            }
            writer.Byte(0xFF);
            foreach (var (_, value) in options)
            {
                writer.Bytes(value);
            }
            lock (gate)
            {
                Enqueue(plain, writer.ToPackets(packetSize, spid));
                this.marsRequested = marsRequested;
            }
            send.Release();
        }

        /// <summary>Runs the queued requests one at a time (all MARS sessions share the SQLite session).</summary>
        private void Work()
        {
            try
            {
                while (true)
                {
                    work.Wait(closed.Token);
                    Request request;
                    lock (gate)
                    {
                        if (requests.Count == 0)
                        {
                            continue;
                        }
                        // Requests of every MARS session run strictly one after another, each to
                        // its end. SQL Server lets a request on one session run while another
                        // session's SELECT is still returning rows.
                        request = requests[0];
                        requests.RemoveAt(0);
                        executing = request.Channel;
                    }
                    var writer = new TdsWriter();
                    bool inTransaction = session?.InTransaction ?? false;
                    try
                    {
                        Process(request, writer);
                    }
                    catch (Exception e) when (e is not OperationCanceledException)
                    {
                        server.Log($"Unexpected error: {e}");
                        writer = new TdsWriter();
                        writer.Error(50000, e.Message, ServerName);
                        writer.Done(0xFD, TdsWriter.DoneError, 0, 0);
                    }
                    lock (gate)
                    {
                        executing = null;
                        if (request.Channel.Attention)
                        {
                            request.Channel.Attention = false;
                            session?.ClearCancel();
                            // A transaction the cancelled request opened is rolled back here. SQL
                            // Server leaves a transaction open after an attention unless
                            // XACT_ABORT is on, and the client must roll it back itself.
                            if (session != null && session.InTransaction && !inTransaction)
                            {
                                session.Rollback();
                                session.TransactionLost = false;
                            }
                            AcknowledgeAttention(request.Channel);
                        }
                        else
                        {
                            Enqueue(request.Channel, writer.ToPackets(packetSize, spid));
                        }
                    }
                    send.Release();
                }
            }
            catch (Exception e)
            {
                LogUnexpected(e);
                Dispose();
            }
            finally
            {
                session?.Dispose();
            }
        }

        /// <summary>Writes the frames that may go: control frames, then each session's packets within its window.</summary>
        private void Send()
        {
            try
            {
                while (true)
                {
                    send.Wait(closed.Token);
                    while (true)
                    {
                        byte[] frame;
                        lock (gate)
                        {
                            frame = NextFrame();
                        }
                        if (frame == null)
                        {
                            break;
                        }
                        stream.Write(frame);
                    }
                }
            }
            catch (Exception e)
            {
                LogUnexpected(e);
                Dispose();
            }
        }

        private byte[] NextFrame()
        {
            if (control.Count > 0)
            {
                return control.Dequeue();
            }
            foreach (Channel channel in sessions.Values.Prepend(plain))
            {
                if (channel.Outgoing.Count == 0 || (channel.Smp && channel.Sent + 1 >= channel.PeerWindow))
                {
                    continue;
                }
                byte[] packet = channel.Outgoing.Dequeue();
                channel.MidMessage = (packet[1] & 0x01) == 0;
                if (!channel.Smp)
                {
                    return packet;
                }
                channel.Sent++;
                return Frame(Data, channel.Id, channel.Sent, channel.Advertised, packet);
            }
            return null;
        }

        private static byte[] Frame(byte flags, ushort id, uint sequence, uint window, byte[] payload)
        {
            var frame = new byte[16 + payload.Length];
            frame[0] = 0x53;
            frame[1] = flags;
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(2), id);
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(4), (uint)frame.Length);
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(8), sequence);
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(12), window);
            payload.CopyTo(frame, 16);
            return frame;
        }

        private void Enqueue(Channel channel, List<byte[]> packets)
        {
            if (!channel.Closed)
            {
                packets.ForEach(channel.Outgoing.Enqueue);
            }
        }

        /// <summary>Drops the responses not begun yet and answers DONE with the attention bit.</summary>
        private void AcknowledgeAttention(Channel channel)
        {
            var kept = new Queue<byte[]>();
            for (bool inMessage = channel.MidMessage; inMessage && channel.Outgoing.Count > 0;)
            {
                byte[] packet = channel.Outgoing.Dequeue();
                kept.Enqueue(packet);
                inMessage = (packet[1] & 0x01) == 0;
            }
            channel.Outgoing = kept;
            var writer = new TdsWriter();
            writer.Done(0xFD, TdsWriter.DoneAttention, 0, 0);
            Enqueue(channel, writer.ToPackets(packetSize, spid));
        }

        private void Process(Request request, TdsWriter writer)
        {
            if (request.Type == Login)
            {
                OnLogin(request.Payload, writer);
                return;
            }
            if (session == null)
            {
                writer.Error(18456, "Login failed: no login on this connection.", ServerName, 14);
                writer.Done(0xFD, TdsWriter.DoneError, 0, 0);
                return;
            }
            if ((request.Status & 0x18) != 0)
            {
                session.Reset(keepTransaction: (request.Status & 0x10) != 0);
            }
            var reader = new TdsReader(request.Payload);
            switch (request.Type)
            {
                case SqlBatch:
                    reader.SkipAllHeaders();
                    RunBatch(writer, reader.Chars((request.Payload.Length - reader.Position) / 2), null, false);
                    break;
                case Rpc:
                    OnRpc(reader, writer);
                    break;
                case TransactionManager:
                    OnTransaction(reader, writer);
                    break;
                default:
                    // Bulk load (0x07), and any other type not handled above, is refused with
                    // error 50000; SQL Server serves bulk load.
                    writer.Error(50000, $"The SQL Server replacement does not serve TDS requests of type 0x{request.Type:X2}.", ServerName);
                    writer.Done(0xFD, TdsWriter.DoneError, 0, 0);
                    break;
            }
        }

        /// <summary>LOGIN7: any user; opens (or creates) the database named and answers LOGINACK with the environment.</summary>
        private void OnLogin(byte[] payload, TdsWriter writer)
        {
            int requested = BinaryPrimitives.ReadInt32LittleEndian(payload.AsSpan(8));
            int offset = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(68));
            int length = BinaryPrimitives.ReadUInt16LittleEndian(payload.AsSpan(70));
            // A LOGIN7 without a database name goes to master. The user name and password fields
            // are not read here, while SQL Server checks them and refuses a wrong one with error
            // 18456.
            string database = length == 0 ? "master" : new TdsReader(payload, offset).Chars(length);
            try
            {
                session = new SqlSession(server.OpenDatabase(database));
            }
            catch (SqlServerError e)
            {
                server.Log($"Login to {database} refused: {e.Message}");
                writer.Error(e.Number, e.Message, ServerName, 11);
                writer.Done(0xFD, TdsWriter.DoneError, 0, 0);
                return;
            }
            int size = Math.Clamp(requested <= 0 ? 4096 : requested, 512, 32767);
            writer.EnvChange(1, database, "master");
            // The language the client asked for in LOGIN7 is not read; the session always reports
            // us_english.
            writer.EnvChange(2, "us_english", string.Empty);
            writer.EnvChangeCollation();
            writer.LoginAck();
            writer.EnvChange(4, size.ToString(CultureInfo.InvariantCulture), packetSize.ToString(CultureInfo.InvariantCulture));
            writer.Done(0xFD, 0, 0, 0);
            packetSize = size;
        }

        /// <summary>RPC: sp_executesql (id 10 or by name) with its typed parameters, sp_reset_connection, or a procedure of the schema.</summary>
        private void OnRpc(TdsReader reader, TdsWriter writer)
        {
            reader.SkipAllHeaders();
            int nameLength = reader.UShort();
            // Only procedure id 10 (sp_executesql) is known. Other ids SQL Server serves, such as
            // sp_prepare (11) and sp_execute (12), are run as a procedure named ?.
            string name = nameLength == 0xFFFF ? (reader.UShort() == 10 ? "sp_executesql" : "?") : reader.Chars(nameLength);
            reader.UShort();
            var values = new List<(string Name, SqlType Type, object Value)>();
            while (!reader.AtEnd)
            {
                string parameter = reader.BVarChar();
                // The status flags byte is skipped, so an output parameter is passed in as an
                // input value. It is never sent back in a RETURNVALUE token as SQL Server does.
                reader.Byte();
                var (type, value) = reader.TypedValue();
                values.Add((parameter, type, value));
            }
            var parameters = new Dictionary<string, SqlParameterValue>(StringComparer.OrdinalIgnoreCase);
            string text;
            if (string.Equals(name, "sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                text = values.Count > 0 ? values[0].Value as string ?? string.Empty : string.Empty;
                List<string> declared = values.Count > 1 && values[1].Value is string declarations
                    ? TsqlTranslator.SplitList(TsqlTranslator.Tokenize(declarations)).Select(d => d[0].Text).ToList()
                    : new List<string>();
                for (int i = 2; i < values.Count; i++)
                {
                    string parameterName = values[i].Name.Length > 0 ? values[i].Name : i - 2 < declared.Count ? declared[i - 2] : "@" + (i - 2);
                    parameters[parameterName] = new SqlParameterValue(values[i].Type, values[i].Value);
                }
            }
            else if (string.Equals(name, "sp_reset_connection", StringComparison.OrdinalIgnoreCase))
            {
                session.Reset(keepTransaction: false);
                writer.ReturnStatus(0);
                writer.Done(0xFE, 0, 0, 0);
                return;
            }
            else
            {
                text = "EXEC " + new Token(TokenKind.Name, name);
                values.ForEach(v => parameters[v.Name] = new SqlParameterValue(v.Type, v.Value));
            }
            RunBatch(writer, text, parameters, true);
        }

        /// <summary>Runs the statements: result sets, one DONE (DONEINPROC in an RPC) per statement, then RETURNSTATUS and DONEPROC for an RPC.</summary>
        private void RunBatch(TdsWriter writer, string text, IReadOnlyDictionary<string, SqlParameterValue> parameters, bool rpc)
        {
            byte doneToken = rpc ? (byte)0xFF : (byte)0xFD;
            bool noCount = session.NoCount;
            StatementResult pending = null;
            void Flush(ushort more)
            {
                if (pending != null)
                {
                    ushort command = pending.Kind switch
                    {
                        StatementKind.Query => 0xC1,
                        StatementKind.Insert or StatementKind.Merge => 0xC3,
                        StatementKind.Delete => 0xC4,
                        StatementKind.Update => 0xC5,
                        _ => 0,
                    };
                    writer.Done(doneToken, (ushort)(more | (pending.ShowCount ? TdsWriter.DoneCount : 0)), command, pending.ShowCount ? pending.Count : 0);
                }
                pending = null;
            }
            try
            {
                session.Execute(text, parameters, result =>
                {
                    Flush(TdsWriter.DoneMore);
                    if (result.Columns != null)
                    {
                        writer.ColumnMetadata(result.Columns);
                        result.Rows.ForEach(row => writer.Row(result.Columns, row));
                    }
                    pending = result;
                });
                if (rpc)
                {
                    Flush(TdsWriter.DoneMore);
                    // The return status is always 0, whatever the procedure ends with. SQL Server
                    // sends the value of the procedure's RETURN statement.
                    writer.ReturnStatus(0);
                    writer.Done(0xFE, 0, 0, 0);
                }
                else if (pending != null)
                {
                    Flush(0);
                }
                else
                {
                    writer.Done(0xFD, 0, 0, 0);
                }
            }
            catch (SqlServerError e)
            {
                Flush(TdsWriter.DoneMore);
                if (e.Number != 3617)
                {
                    string statement = text.ReplaceLineEndings(" ");
                    server.Log($"{session.Database.Name}: error {e.Number}: {e.Message} (in: {(statement.Length > 300 ? statement.Substring(0, 300) + "…" : statement)})");
                }
                writer.Error(e.Number, e.Message, ServerName);
                LostTransaction(writer);
                writer.Done(rpc ? (byte)0xFE : (byte)0xFD, TdsWriter.DoneError, 0, 0);
            }
            finally
            {
                if (rpc)
                {
                    session.NoCount = noCount;
                }
            }
        }

        /// <summary>Transaction manager request: begin, commit, rollback (optionally beginning anew), save; no promotion.</summary>
        private void OnTransaction(TdsReader reader, TdsWriter writer)
        {
            reader.SkipAllHeaders();
            int type = reader.UShort();
            try
            {
                switch (type)
                {
                    case 5:
                        Begin(reader, writer);
                        break;
                    case 7:
                    case 8:
                        string name = reader.AtEnd ? string.Empty : reader.BVarChar();
                        bool beginNew = !reader.AtEnd && (reader.Byte() & 0x01) != 0;
                        if (type == 8 && name.Length > 0)
                        {
                            session.Rollback(name);
                            break;
                        }
                        if (type == 7)
                        {
                            session.Commit();
                        }
                        else
                        {
                            session.Rollback();
                        }
                        writer.EnvChange(type == 7 ? (byte)9 : (byte)10, Array.Empty<byte>(), Descriptor());
                        if (beginNew)
                        {
                            Begin(reader, writer);
                        }
                        break;
                    case 9:
                        session.Save(reader.BVarChar());
                        break;
                    default:
                        // Getting the DTC address (type 0), propagating (1) and promoting (6) all
                        // end in error 8501 here; SQL Server serves these requests.
                        throw new SqlServerError(8501, "The SQL Server replacement has no distributed transactions (the transaction cannot be promoted).");
                }
                writer.Done(0xFD, 0, 0, 0);
            }
            catch (SqlServerError e)
            {
                if (e.Number != 3617)
                {
                    server.Log($"{session.Database.Name}: transaction request {type}: error {e.Number}: {e.Message}");
                }
                writer.Error(e.Number, e.Message, ServerName);
                LostTransaction(writer);
                writer.Done(0xFD, TdsWriter.DoneError, 0, 0);
            }
        }

        private void Begin(TdsReader reader, TdsWriter writer)
        {
            if (!reader.AtEnd)
            {
                // The isolation level byte is read past and not applied, while SQL Server runs the
                // new transaction at that level.
                reader.Byte();
            }
            session.Begin();
            transactionId++;
            writer.EnvChange(8, Descriptor(), Array.Empty<byte>());
        }

        /// <summary>Tells the client when SQLite rolled the open transaction back itself.</summary>
        private void LostTransaction(TdsWriter writer)
        {
            if (session.TransactionLost)
            {
                session.TransactionLost = false;
                writer.EnvChange(10, Array.Empty<byte>(), Descriptor());
            }
        }

        private byte[] Descriptor() => BitConverter.GetBytes(transactionId);

        /// <summary>A TDS session: the plain connection, or one MARS session (with its sequence numbers and windows).</summary>
        private sealed class Channel
        {
            public Channel(ushort id, bool smp, uint peerWindow)
            {
                Id = id;
                Smp = smp;
                PeerWindow = peerWindow;
            }

            public ushort Id { get; }

            public bool Smp { get; }

            public uint PeerWindow { get; set; }

            public uint Advertised { get; set; } = 4;

            public uint Sent { get; set; }

            public bool Closed { get; set; }

            public bool Attention { get; set; }

            public bool MidMessage { get; set; }

            public byte[] Incoming { get; set; } = Array.Empty<byte>();

            public MemoryStream Message { get; set; }

            public byte MessageType { get; set; }

            public byte MessageStatus { get; set; }

            public Queue<byte[]> Outgoing { get; set; } = new Queue<byte[]>();
        }

        private sealed class Request
        {
            public Request(Channel channel, byte type, byte status, byte[] payload)
            {
                Channel = channel;
                Type = type;
                Status = status;
                Payload = payload;
            }

            public Channel Channel { get; }

            public byte Type { get; }

            public byte Status { get; }

            public byte[] Payload { get; }
        }
    }
}
