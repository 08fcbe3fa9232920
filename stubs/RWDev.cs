// Stand-in for the UHF reader and its vendor library (namespace UHF, class RWDev).
// The real reader and library can't be had here: this models one reader in memory and
// computes every answer from its state and from the tags in its field. No port or socket is
// opened. Settings: UHF_READER_TYPE (model code in hex, default 8A), UHF_TAGS (a file of EPCs in
// hex, one a line: the tags in front of the antenna), UHF_CHUNK (most bytes the link carries in
// one active-mode read; unlimited when unset).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace UHF
{
    public static class RWDev
    {
        public const int OK = 0x00, Delivered = 0x01, CommError = 0x30, PortInUse = 0x35, BadAddress = 0x36,
            NotOpen = 0x37, BaudMismatch = 0x38, ParamError = 0xFF;

        private class Tag
        {
            public DateTime First, Last;
            public int Reads;
        }

        private class NetModule
        {
            public string[] Ip = { "192.168.1.190", "255.255.255.0", "192.168.1.1", "192.168.1.1", "0.0.0.0" };
            public string Tcp = "0,0,6000,\"192.168.1.100\",6000";
            public NetModule Copy() { return new NetModule { Ip = (string[])Ip.Clone(), Tcp = Tcp }; }
        }

        private static readonly Dictionary<int, string> links = new Dictionary<int, string>();
        private static int nextNetHandle = 1024;
        private static byte address = 0x00, power = 30, scanTime = 0, ant = 0x01, beep = 1, output = 0, checkAnt = 0,
            baud = 5, saveLen = 0, dmaxfre = 0x31, dminfre = 0x80;
        private static readonly byte[] version = { 2, 5 };
        private static bool flashMode, atMode;
        private static readonly Dictionary<string, Tag> tagBuffer = new Dictionary<string, Tag>();
        private static readonly Dictionary<string, int> inventory = new Dictionary<string, int>();
        private static readonly List<byte> activeOut = new List<byte>();
        private static NetModule module = new NetModule(), savedModule = new NetModule();
        private const string Mac = "02-00-5E-10-00-01";

        public static int OpenComPort(int port, ref byte comAdr, byte baudRate, ref int portHandle)
        {
            if (port < 1 || port > 255) return BadAddress;
            if (links.ContainsKey(port)) return PortInUse;
            if (baudRate != baud) return BaudMismatch;
            return Attach(port, "COM" + port, ref comAdr, ref portHandle);
        }

        public static int OpenNetPort(string ip, int port, ref byte comAdr, ref int portHandle)
        {
            if (!IsIp(ip) || port < 1 || port > 65535) return BadAddress;
            string name = ip + ":" + port;
            if (links.ContainsValue(name)) return PortInUse;
            return Attach(nextNetHandle++, name, ref comAdr, ref portHandle);
        }

        private static int Attach(int handle, string name, ref byte comAdr, ref int portHandle)
        {
            if (comAdr != 0xFF && comAdr != address) return CommError;
            links[handle] = name;
            flashMode = false;
            comAdr = address;
            portHandle = handle;
            return OK;
        }

        public static int CloseComPort(int portHandle) { return links.Remove(portHandle) ? OK : NotOpen; }

        public static int CloseNetPort(int portHandle) { return CloseComPort(portHandle); }

        // Every command goes through here: the link must be open, the reader not in flash mode,
        // and the address the reader's own or the broadcast 0xFF.
        private static int Reach(ref byte comAdr, int portHandle)
        {
            if (!links.ContainsKey(portHandle)) return NotOpen;
            if (flashMode || (comAdr != address && comAdr != 0xFF)) return CommError;
            comAdr = address;
            return OK;
        }

        public static int GetReaderInformation(ref byte comAdr, byte[] versionInfo, ref byte readerType, ref byte trType,
            ref byte maxFre, ref byte minFre, ref byte rfPower, ref byte inventoryScanTime, ref byte antenna,
            ref byte beepEn, ref byte outputRep, ref byte checkAntenna, int portHandle)
        {
            int ret = Reach(ref comAdr, portHandle);
            if (ret != OK) return ret;
            versionInfo[0] = version[0];
            versionInfo[1] = version[1];
            readerType = 0x8A;
            byte model;
            if (byte.TryParse(Environment.GetEnvironmentVariable("UHF_READER_TYPE"), NumberStyles.HexNumber, null, out model)
                && Array.IndexOf(new byte[] { 0x8A, 0x8B, 0x0C, 0x20, 0x16, 0x21 }, model) >= 0)
                readerType = model;
            trType = 0x08; // the reader's protocol byte: it carries no band bits
            maxFre = dmaxfre;
            minFre = dminfre;
            rfPower = power;
            inventoryScanTime = scanTime;
            antenna = ant;
            beepEn = beep;
            outputRep = output;
            checkAntenna = checkAnt;
            return OK;
        }

        public static int SetAddress(ref byte comAdr, byte newAddress, int portHandle)
        {
            int ret = Reach(ref comAdr, portHandle);
            if (ret != OK) return ret;
            if (newAddress == 0xFF) return ParamError;
            address = comAdr = newAddress;
            return OK;
        }

        public static int SetRfPower(ref byte comAdr, byte rfPower, int portHandle)
        {
            return Set(ref comAdr, portHandle, rfPower <= 30, () => power = rfPower);
        }

        public static int GetRfPower(ref byte comAdr, ref byte rfPower, int portHandle)
        {
            int ret = Reach(ref comAdr, portHandle);
            if (ret == OK) rfPower = power;
            return ret;
        }

        // The band's bits 3-2 ride in the top of maxFre and bits 1-0 in the top of minFre; the low
        // six bits of each are the channel.
        public static int SetRegion(ref byte comAdr, byte maxFre, byte minFre, int portHandle)
        {
            int band = ((maxFre & 0xC0) >> 4) | (minFre >> 6);
            bool valid = Array.IndexOf(new[] { 1, 2, 3, 4, 8, 12 }, band) >= 0 && (minFre & 0x3F) <= (maxFre & 0x3F);
            return Set(ref comAdr, portHandle, valid, () => { dmaxfre = maxFre; dminfre = minFre; });
        }

        public static int SetBaudRate(ref byte comAdr, byte baudRate, int portHandle)
        {
            return Set(ref comAdr, portHandle, Array.IndexOf(new byte[] { 0, 1, 2, 5, 6 }, baudRate) >= 0, () => baud = baudRate);
        }

        public static int SetInventoryScanTime(ref byte comAdr, byte inventoryScanTime, int portHandle)
        {
            return Set(ref comAdr, portHandle, true, () => scanTime = inventoryScanTime);
        }

        public static int SetSaveLen(ref byte comAdr, byte len, int portHandle)
        {
            return Set(ref comAdr, portHandle, len <= 1, () => saveLen = len);
        }

        public static int GetSaveLen(ref byte comAdr, ref byte len, int portHandle)
        {
            int ret = Reach(ref comAdr, portHandle);
            if (ret == OK) len = saveLen;
            return ret;
        }

        public static int SetFlashRom(ref byte comAdr, int portHandle)
        {
            return Set(ref comAdr, portHandle, true, () => flashMode = true);
        }

        private static int Set(ref byte comAdr, int portHandle, bool valid, Action apply)
        {
            int ret = Reach(ref comAdr, portHandle);
            if (ret != OK) return ret;
            if (!valid) return ParamError;
            apply();
            return OK;
        }

        // The tags in the field are read afresh at each read call; each read marks them seen.
        private static List<string> ReadField()
        {
            var seen = new List<string>();
            string file = Environment.GetEnvironmentVariable("UHF_TAGS");
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return seen;
            DateTime now = DateTime.Now;
            foreach (string line in File.ReadAllLines(file))
            {
                string epc = line.Trim().ToUpperInvariant();
                if (epc.Length == 0 || epc.Length % 2 != 0) continue;
                seen.Add(epc);
                Tag tag;
                if (!tagBuffer.TryGetValue(epc, out tag)) tagBuffer[epc] = tag = new Tag { First = now };
                tag.Last = now;
                tag.Reads++;
                int count;
                inventory.TryGetValue(epc, out count);
                inventory[epc] = count + 1;
            }
            return seen;
        }

        private static byte Antenna() { return (byte)(ant & -ant); }

        private static void PutTime(List<byte> to, DateTime t)
        {
            uint v = (uint)(((t.Year - 2000) & 0x3F) << 26 | t.Month << 22 | t.Day << 17 | t.Hour << 12 | t.Minute << 6 | t.Second);
            to.AddRange(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
        }

        private static void PutRecordHead(List<byte> to, Tag tag)
        {
            PutTime(to, tag.First);
            PutTime(to, tag.Last);
            to.Add((byte)(tag.Reads >> 8));
            to.Add((byte)tag.Reads);
            to.Add(Antenna());
        }

        // CRC-16, preset 0xFFFF, reflected polynomial 0x8408.
        private static int Crc16(List<byte> bytes)
        {
            int crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
            }
            return crc;
        }

        public static int ReadActiveModeData(byte[] data, ref int totalLen, int portHandle)
        {
            byte adr = address;
            int ret = Reach(ref adr, portHandle);
            if (ret != OK) return ret;
            foreach (string epc in ReadField())
            {
                byte[] epcBytes = Hex(epc);
                var frame = new List<byte> { (byte)(15 + epcBytes.Length + 2 - 1), address, 0xEE, 0x00 };
                PutRecordHead(frame, tagBuffer[epc]);
                frame.AddRange(epcBytes);
                int crc = Crc16(frame);
                frame.Add((byte)crc);
                frame.Add((byte)(crc >> 8));
                activeOut.AddRange(frame);
            }
            int chunk;
            if (!int.TryParse(Environment.GetEnvironmentVariable("UHF_CHUNK"), out chunk) || chunk <= 0) chunk = data.Length;
            totalLen = Math.Min(Math.Min(chunk, data.Length), activeOut.Count);
            activeOut.CopyTo(0, data, 0, totalLen);
            activeOut.RemoveRange(0, totalLen);
            return OK;
        }

        public static int GetTagBufferInfo(ref byte comAdr, byte[] data, ref int totalLen, int portHandle)
        {
            int ret = Reach(ref comAdr, portHandle);
            if (ret != OK) return ret;
            ReadField();
            var records = new List<byte>();
            foreach (var pair in tagBuffer)
            {
                var record = new List<byte>();
                PutRecordHead(record, pair.Value);
                record.Add((byte)(pair.Key.Length / 2));
                record.AddRange(Hex(pair.Key));
                if (records.Count + record.Count > data.Length) break;
                records.AddRange(record);
            }
            records.CopyTo(data);
            totalLen = records.Count;
            return OK;
        }

        public static int ClearTagBuffer(ref byte comAdr, int portHandle)
        {
            return Set(ref comAdr, portHandle, true, tagBuffer.Clear);
        }

        // Each record: antenna flags, EPC length, EPC, read count, RF power of the read.
        public static int ReadBuffer_G2(ref byte comAdr, ref int dataLen, ref int tagNum, byte[] epcList, int portHandle)
        {
            int ret = Reach(ref comAdr, portHandle);
            if (ret != OK) return ret;
            ReadField();
            var records = new List<byte>();
            tagNum = 0;
            foreach (var pair in inventory)
            {
                byte[] epc = Hex(pair.Key);
                if (records.Count + epc.Length + 4 > epcList.Length) break;
                records.Add(Antenna());
                records.Add((byte)epc.Length);
                records.AddRange(epc);
                records.Add((byte)Math.Min(pair.Value, 255));
                records.Add(power);
                tagNum++;
            }
            records.CopyTo(epcList);
            dataLen = records.Count;
            return Delivered;
        }

        public static int ClearBuffer_G2(ref byte comAdr, int portHandle)
        {
            return Set(ref comAdr, portHandle, true, inventory.Clear);
        }

        public static int ChangeATMode(ref byte comAdr, byte mode, int portHandle)
        {
            return Set(ref comAdr, portHandle, mode <= 1, () => atMode = mode == 1);
        }

        // The network module answers AT commands only in AT mode; outside it stays silent.
        public static int TransparentCMD(ref byte comAdr, byte timeout, byte cmdLen, byte[] cmd, ref byte recvLen,
            byte[] response, int portHandle)
        {
            int ret = Reach(ref comAdr, portHandle);
            if (ret != OK) return ret;
            recvLen = 0;
            if (!atMode) return OK;
            string reply = AtCommand(Encoding.ASCII.GetString(cmd, 0, cmdLen).TrimEnd('\r', '\n'));
            byte[] bytes = Encoding.ASCII.GetBytes(reply);
            Array.Copy(bytes, response, bytes.Length);
            recvLen = (byte)bytes.Length;
            return OK;
        }

        private static string AtCommand(string at)
        {
            const string Ok = "\r\nOK\r\n", Error = "\r\nERROR\r\n";
            if (at == "AT!IC?") return "\r\n+IC:\"" + string.Join("\",\"", module.Ip) + "\"" + Ok;
            if (at == "AT!EC?") return "\r\n+EC:\"" + Mac + "\"" + Ok;
            if (at == "AT!LD") module = new NetModule();
            else if (at == "AT!S") savedModule = module.Copy();
            else if (at == "AT!R") { module = savedModule.Copy(); atMode = false; }
            else if (at.StartsWith("AT!IC=0,"))
            {
                string[] fields = at.Substring(8).Split(',');
                if (fields.Length != 5) return Error;
                var ip = (string[])module.Ip.Clone();
                for (int i = 0; i < 5; i++)
                {
                    if (fields[i].Length == 0) continue;
                    string value = fields[i].Trim('"');
                    if (fields[i] != "\"" + value + "\"" || !IsIp(value)) return Error;
                    ip[i] = value;
                }
                module.Ip = ip;
            }
            else if (at.StartsWith("AT!TC=0,"))
            {
                // work mode, connection mode, local port, "remote host", remote port, and two empty fields
                string[] f = at.Substring(8).Split(',');
                int mode, active, local, remote;
                if (f.Length != 7 || !int.TryParse(f[0], out mode) || (uint)mode > 2 || !int.TryParse(f[1], out active) || (uint)active > 1
                    || !int.TryParse(f[2], out local) || (uint)local > 65535 || !int.TryParse(f[4], out remote) || (uint)remote > 65535
                    || f[3].Length < 2 || f[3][0] != '"' || f[3][f[3].Length - 1] != '"' || !IsIp(f[3].Trim('"')))
                    return Error;
                module.Tcp = string.Join(",", f, 0, 5);
            }
            else return Error;
            return Ok;
        }

        private static bool IsIp(string text)
        {
            IPAddress ip;
            return text != null && text.Split('.').Length == 4 && IPAddress.TryParse(text, out ip);
        }

        private static byte[] Hex(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return bytes;
        }
    }
}
