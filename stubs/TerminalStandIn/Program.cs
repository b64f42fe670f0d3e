// STAND-IN, not the project's logic: it stands for a Digi Connect adapter (UDP discovery on
// 127.0.0.1:2362, raw TCP port 127.0.0.1:2101) whose serial bus holds one terminal at bus address
// 21 (hex) with cabinets 01 to 04 behind it, as ../../../shared/STANDINS.md describes. Each TCP
// connection is its own fresh bus. Every reply is computed from what was sent; the identity values
// below are constants of the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using deBusCommunication;

namespace TerminalStandIn
{
    class Program
    {
        static readonly byte[] Mac = { 0x00, 0x40, 0x9D, 0x21, 0x00, 0x01 };
        const string ProductName = "Digi Connect ME";

        static void Main(string[] args)
        {
            new Thread(Discovery) { IsBackground = true }.Start();
            TcpListener listener = new TcpListener(IPAddress.Loopback, 2101);
            listener.Start();
            Console.WriteLine("terminal stand-in listening on 127.0.0.1:2101");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Bus().Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers the 14-byte discovery request with the adapter's MAC (bytes 10..15) and its
        /// product name from byte 36, ended by 0x0D.
        /// </summary>
        static void Discovery()
        {
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 2362));
            while (true)
            {
                IPEndPoint sender = null;
                byte[] request = udp.Receive(ref sender);
                if (request.Length != 14 || Encoding.ASCII.GetString(request, 0, 4) != "DIGI" || request[6] != 0x00)
                    continue;
                byte[] reply = new byte[36 + ProductName.Length + 1];
                Encoding.ASCII.GetBytes("DIGI").CopyTo(reply, 0);
                reply[5] = 0x01;
                reply[6] = 0x01;
                reply[7] = 0x06;
                Mac.CopyTo(reply, 10);
                Encoding.ASCII.GetBytes(ProductName).CopyTo(reply, 36);
                reply[reply.Length - 1] = 0x0D;
                udp.Send(reply, reply.Length, sender);
            }
        }
    }

    /// <summary>
    /// Status and data of one reply; null stands for no reply at all.
    /// </summary>
    class Answer
    {
        public byte Status;
        public byte[] Data;

        public Answer(byte status, IEnumerable<byte> data)
        {
            Status = status;
            Data = data.ToArray();
        }
    }

    /// <summary>
    /// One bus: the terminal and its cabinets, with all their state.
    /// </summary>
    class Bus : Adapter
    {
        const int SerialNumber = 0x00210001;
        const int DeviceType = 0x0102;
        // firmware 1.05, hardware 1.02, coprocessor 1.03, each minor then major
        static readonly byte[] Versions = { 0x05, 0x01, 0x02, 0x01, 0x03, 0x01 };
        const string LanguageCode = "en-de";
        // bootloader 1.01 and IO controller 2.04, minor then major
        static readonly byte[] BootAndIoVersions = { 0x01, 0x01, 0x04, 0x02 };
        const int CoprocessorType = 0x0007;
        const byte ProductLevel = 0xFF;
        static readonly int[] TimingValues = { 12, 5, 300 };
        const int CabinetSerialBase = 0x00300000;
        const int CabinetType = 0x0030;
        const byte FileKeyRecords = 0x05, FileUserProperties = 0x0B, FileLocationReports = 0x10;

        private byte address = 0x21;
        private bool bootMode;
        private readonly List<byte[]> firmwarePages = new List<byte[]>();
        private byte[] mode = new byte[0];
        private byte status = 0x01;
        private byte outputs;
        private TimeSpan clockOffset = TimeSpan.Zero;
        private byte[] mainConfiguration = new byte[32];
        private byte[] extensionConfiguration = new byte[14];
        private byte openFile;
        private readonly Dictionary<byte, SortedDictionary<int, byte[]>> files = new Dictionary<byte, SortedDictionary<int, byte[]>>();
        private readonly Dictionary<int, SortedDictionary<int, byte[]>> userProperties = new Dictionary<int, SortedDictionary<int, byte[]>>();
        private readonly Dictionary<byte, byte[]> loggingCodes = new Dictionary<byte, byte[]>();
        private readonly Dictionary<string, byte[]> cells = new Dictionary<string, byte[]>();
        private readonly Queue<byte[]> events = new Queue<byte[]>();
        private readonly int[] lastReleasedSlot = new int[4];

        private DateTime Clock
        {
            get { return DateTime.Now + clockOffset; }
        }

        public void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                List<byte> pending = new List<byte>();
                byte[] buffer = new byte[4096];
                int read;
                try
                {
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        pending.AddRange(buffer.Take(read));
                        int start, stop;
                        while ((start = pending.IndexOf(0xFD)) >= 0 && (stop = pending.IndexOf(0xFE, start)) >= 0)
                        {
                            byte[] reply = Handle(new ArrayList(pending.GetRange(start + 1, stop - start - 1)));
                            pending.RemoveRange(0, stop + 1);
                            if (reply != null)
                                stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (System.IO.IOException)
                {
                }
            }
        }

        /// <summary>
        /// Checks the frame's checksum, skips the message counter and hands the command to the
        /// addressed device; a frame with a wrong checksum or for nobody gets no reply.
        /// </summary>
        private byte[] Handle(ArrayList escaped)
        {
            ArrayList payload = restoreControlChars(escaped);
            if (payload.Count < 5)
                return null;
            byte crcFirst = (byte)payload[payload.Count - 2], crcSecond = (byte)payload[payload.Count - 1];
            payload.RemoveRange(payload.Count - 2, 2);
            payload.Insert(0, SOC);
            byte[] crc = createCRC(payload);
            payload.RemoveAt(0);
            if (crc[0] != crcFirst || crc[1] != crcSecond)
                return null;
            byte[] frame = (byte[])payload.ToArray(typeof(byte));
            byte[] command = frame.Skip(frame[2] == 0x31 ? 4 : 2).ToArray();
            if (command.Length == 0)
                return null;
            Answer answer;
            try
            {
                answer = Device(frame[0], command);
            }
            catch (IndexOutOfRangeException)
            {
                answer = Error(0x30);
            }
            catch (ArgumentException)
            {
                answer = Error(0x30);
            }
            if (answer == null)
                return null;

            ArrayList reply = new ArrayList { SOM, (byte)0x11, address, command[0], answer.Status };
            reply.AddRange(answer.Data);
            crc = createCRC(reply);
            reply.RemoveAt(0);
            reply.Add(crc[0]);
            reply.Add(crc[1]);
            reply = replaceControlChars(reply);
            reply.Insert(0, SOM);
            reply.Add(STOP);
            return (byte[])reply.ToArray(typeof(byte));
        }

        private Answer Ok(params byte[] data)
        {
            return new Answer(bootMode ? (byte)0x34 : (byte)0x00, data);
        }

        private Answer Ok(IEnumerable<byte> data)
        {
            return Ok(data.ToArray());
        }

        private static Answer Error(byte status)
        {
            return new Answer(status, new byte[0]);
        }

        private static byte[] Word(int value)
        {
            return new[] { (byte)value, (byte)(value >> 8) };
        }

        private static byte[] Long(int value)
        {
            return new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16), (byte)(value >> 24) };
        }

        private static byte[] Fit(IEnumerable<byte> data, int length)
        {
            return data.Concat(new byte[length]).Take(length).ToArray();
        }

        private byte[] VersionData()
        {
            return Long(SerialNumber).Concat(Word(DeviceType)).Concat(Versions).Concat(Encoding.ASCII.GetBytes(LanguageCode))
                .Concat(BootAndIoVersions).Concat(Word(CoprocessorType)).Concat(new[] { ProductLevel }).ToArray();
        }

        private Answer Device(byte destination, byte[] c)
        {
            if (destination == BusAdresses.BROADCASTADDRESS)
                return c[0] == 0x04 ? SetAddress(c) : null;
            if (destination == (address & 0xF0) && c[0] == 0x03)
                return Ok(VersionData().Take(10));
            if (destination != address)
                return null;
            bool bareReset = c[0] == 0x01 && (c.Length == 1 || c.Length == 3);
            if (bootMode && !bareReset && !(c[0] == 0x02 && c.Length == 1))
            {
                firmwarePages.Add(c);
                return Ok(Word(firmwarePages.Count - 1));
            }
            switch (c[0])
            {
                case 0x01:
                    openFile = 0;
                    bootMode = c.Length == 3 && c[1] == 0xBB && c[2] == 0xBB;
                    if (bootMode)
                        firmwarePages.Clear();
                    return Ok();
                case 0x02:
                    return Ok(VersionData());
                case 0x06:
                    return Ok(TimingValues.SelectMany(Word));
                case 0x09:
                    return Console(c);
                case 0x0A:
                    mode = c.Skip(1).ToArray();
                    return Ok();
                case 0x0B:
                    if (events.Count == 0)
                        return Ok();
                    byte[] next = events.Dequeue();
                    return Ok(next.Take(8).Concat(Word(events.Count)).Concat(next.Skip(8)));
                case 0x0D:
                    return Ok(status, outputs);
                case 0x0E:
                    status = 0x01;
                    outputs = 0;
                    return Ok();
                case 0x0F:
                    outputs = c[2];
                    return Ok();
                case 0x10:
                    return File(c);
                case 0x32:
                    return Route(c);
                case 0x80:
                    return Cell(c);
                case 0x81:
                    if (c.Length > 2)
                        loggingCodes[c[1]] = c.Skip(2).ToArray();
                    return Ok(loggingCodes.ContainsKey(c[1]) && c.Length == 2 ? loggingCodes[c[1]] : new byte[0]);
                default:
                    return Error(0x30);
            }
        }

        /// <summary>
        /// 04 serial(4) type(2) new address, sent to 00: only the device with that serial and type
        /// takes the address and answers.
        /// </summary>
        private Answer SetAddress(byte[] c)
        {
            if (!c.Skip(1).Take(6).SequenceEqual(Long(SerialNumber).Concat(Word(DeviceType))))
                return null;
            address = c[7];
            return Ok();
        }

        private Answer Console(byte[] c)
        {
            switch (c[1] << 8 | c[2])
            {
                case 0x0118:
                    clockOffset = new DateTime(2000 + c[8], c[7], c[6], c[5], c[4], c[3]) - DateTime.Now;
                    return Ok();
                case 0x0140:
                    DateTime now = Clock;
                    return Ok(0x01, (byte)now.Second, (byte)now.Minute, (byte)now.Hour, (byte)now.Day, (byte)now.Month, (byte)(now.Year % 100));
                case 0x0238:
                    mainConfiguration = Fit(c.Skip(3), 32);
                    return Ok();
                case 0x0241:
                    return Ok(new byte[] { 0x02 }.Concat(mainConfiguration));
                case 0x8138:
                    extensionConfiguration = Fit(c.Skip(3), 14);
                    return Ok();
                case 0x8141:
                    return Ok(new byte[] { 0x81 }.Concat(extensionConfiguration));
                default:
                    return Error(0x30);
            }
        }

        private SortedDictionary<int, byte[]> Records(byte type)
        {
            if (!files.ContainsKey(type))
                files[type] = new SortedDictionary<int, byte[]>();
            return files[type];
        }

        /// <summary>
        /// 10 op type ...: one file is open at a time; records are read and written only in it.
        /// </summary>
        private Answer File(byte[] c)
        {
            if (c[1] == 0x08)
            {
                files.Clear();
                userProperties.Clear();
                openFile = 0;
                return Ok();
            }
            byte type = c[2];
            switch (c[1])
            {
                case 0x02:
                    openFile = type;
                    return Ok();
                case 0x03:
                    openFile = 0;
                    return Ok();
                case 0x07:
                    Records(type).Clear();
                    if (type == FileUserProperties)
                        userProperties.Clear();
                    openFile = type;
                    return Ok();
            }
            if (type != openFile)
                return Error(0x31);
            int id = c[3] | c[4] << 8;
            if (type == FileUserProperties)
                return c[1] == 0x05 ? WriteUserProperty(id, c) : ReadUserProperty(id, c[5]);
            if (type == FileLocationReports && c[1] == 0x04)
                return LocationReport(id);
            if (c[1] == 0x05)
            {
                // elements are numbered from 1: there is no element 0 to write
                if (id == 0)
                    return Error(0x33);
                Records(type)[id] = c.Skip(3).ToArray();
                return Ok();
            }
            if (c[1] == 0x04)
                return Records(type).ContainsKey(id) ? Ok(new byte[] { 0x04, type }.Concat(Records(type)[id])) : Error(0x33);
            return Error(0x30);
        }

        /// <summary>
        /// 10 05 0B user(2) block count entries; a write of block 0 replaces all blocks of the user.
        /// </summary>
        private Answer WriteUserProperty(int user, byte[] c)
        {
            if (c[5] == 0 || !userProperties.ContainsKey(user))
                userProperties[user] = new SortedDictionary<int, byte[]>();
            userProperties[user][c[5]] = c.Skip(6).ToArray();
            return Ok();
        }

        private Answer ReadUserProperty(int user, byte block)
        {
            if (!userProperties.ContainsKey(user) || !userProperties[user].ContainsKey(block))
                return Error(0x33);
            return Ok(new byte[] { 0x04, FileUserProperties }.Concat(Word(user)).Concat(new[] { block }).Concat(userProperties[user][block]));
        }

        /// <summary>
        /// Record 1 is the terminal, records 2 to 5 the cabinets 01 to 04; the words mark the bus
        /// addresses present, big-endian, bit n%32 of word n/32.
        /// </summary>
        private Answer LocationReport(int index)
        {
            if (index < 1 || index > 5)
                return Error(0x33);
            byte[] present = { address, 0x01, 0x02, 0x03, 0x04 };
            uint[] words = new uint[8];
            foreach (byte a in present)
                words[a / 32] |= 1u << (a % 32);
            List<byte> data = new List<byte> { 0x04, FileLocationReports };
            data.AddRange(Word(index));
            data.AddRange(Word(present.Length));
            foreach (uint w in words)
                data.AddRange(new[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w });
            data.Add(0x01);
            if (index == 1)
            {
                data.Add(address);
                data.AddRange(Versions.Take(4));
                data.AddRange(Word(DeviceType));
                data.AddRange(Long(SerialNumber));
                data.Add(0x00);
            }
            else
            {
                data.Add(present[index - 1]);
                data.AddRange(new byte[] { 0x02, 0x01, 0x00, 0x01 });
                data.AddRange(Word(CabinetType));
                data.AddRange(Long(CabinetSerialBase + index - 1));
                data.Add(address);
            }
            return Ok(data);
        }

        /// <summary>
        /// 80 type index(2) kind [value]: stores the value as that cell; answers the cell's value.
        /// </summary>
        private Answer Cell(byte[] c)
        {
            string key = c[1] + "/" + (c[2] | c[3] << 8) + "/" + c[4];
            if (c.Length > 5)
                cells[key] = c.Skip(5).ToArray();
            return Ok(cells.ContainsKey(key) ? cells[key] : new byte[0]);
        }

        /// <summary>
        /// 32 addr inner: passes inner to the cabinet at addr (or on to the next hop) and answers
        /// with addr, inner's command, inner's status and inner's data.
        /// </summary>
        private Answer Route(byte[] c)
        {
            int cabinet = c[1];
            if (cabinet < 1 || cabinet > 4)
                return Error(0x33);
            byte[] inner = c.Skip(2).ToArray();
            Answer answer = inner[0] == 0x32 ? Route(inner) : Cabinet(cabinet, inner);
            if (answer.Status != 0x00)
                return answer;
            return Ok(new[] { (byte)cabinet, inner[0], answer.Status }.Concat(answer.Data));
        }

        private Answer Cabinet(int cabinet, byte[] c)
        {
            switch (c[0])
            {
                case 0x0F:
                    uint mask = (uint)(c[3] << 24 | c[4] << 16 | c[5] << 8 | c[6]);
                    if (mask == 0)
                        return Error(0x33);
                    int slot = 1;
                    while ((mask & 1) == 0)
                    {
                        mask >>= 1;
                        slot++;
                    }
                    lastReleasedSlot[cabinet - 1] = slot;
                    DateTime now = Clock;
                    events.Enqueue(new byte[] { (byte)now.Second, (byte)now.Minute, (byte)now.Hour, (byte)now.Day, (byte)now.Month, (byte)(now.Year % 100), 0, 0, 0x02, c[11], c[12] }
                        .Concat(Word(slot)).ToArray());
                    return Ok();
                case 0x0D:
                    uint slots = 0;
                    foreach (byte[] record in Records(FileKeyRecords).Values)
                        if (record.Length > 23 && record[21] == cabinet && record[23] == 0 && record[22] >= 1 && record[22] <= 32)
                            slots |= 1u << (record[22] - 1);
                    return Ok(0x01, (byte)(slots >> 24), (byte)(slots >> 16), (byte)(slots >> 8), (byte)slots);
                case 0x0B:
                    int last = lastReleasedSlot[cabinet - 1];
                    return last == 0 ? Ok() : Ok((byte)((last - 1) << 3));
                default:
                    return Error(0x30);
            }
        }
    }
}
