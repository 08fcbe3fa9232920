// Stand-in for the network-module search library (DevControl), which can't be had here.
// The devices "on the LAN" are read at DM_Init from the file that the setting DM_DEVICES names,
// one a line: name, IP, MAC, user, password (none when it is unset). Changes made through
// DM_SetDeviceInfo are kept in memory until the next DM_Init. Nothing goes on the network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace UHF
{
    public static class DevControl
    {
        public enum tagErrorCode { OK, NotInitialized, InvalidHandle, LoginFailed, NotLoggedIn, InvalidParameter }

        public delegate void SearchCallback(int devHandle);

        private class Device
        {
            public string Name, Mac, User, Password;
            public uint Ip;
        }

        private class Handle
        {
            public Device Device;
            public bool LoggedIn;
        }

        private static SearchCallback onFound;
        private static List<Device> devices = new List<Device>();
        private static readonly Dictionary<int, Handle> handles = new Dictionary<int, Handle>();
        private static int nextHandle = 1;

        public static tagErrorCode DM_Init(SearchCallback callback)
        {
            if (callback == null) return tagErrorCode.InvalidParameter;
            devices = new List<Device>();
            handles.Clear();
            string file = Environment.GetEnvironmentVariable("DM_DEVICES");
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    string[] f = line.Split(',');
                    IPAddress ip;
                    if (f.Length != 5 || !IPAddress.TryParse(f[1].Trim(), out ip)) continue;
                    byte[] b = ip.GetAddressBytes();
                    devices.Add(new Device { Name = f[0].Trim(), Ip = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]),
                        Mac = f[2].Trim(), User = f[3].Trim(), Password = f[4].Trim() });
                }
            }
            onFound = callback;
            return tagErrorCode.OK;
        }

        public static tagErrorCode DM_DeInit()
        {
            if (onFound == null) return tagErrorCode.NotInitialized;
            onFound = null;
            handles.Clear();
            return tagErrorCode.OK;
        }

        // Calls the callback once for each device whose IP matches; 0xFFFFFFFF matches all.
        public static tagErrorCode DM_SearchDevice(uint ip, int timeout)
        {
            if (onFound == null) return tagErrorCode.NotInitialized;
            foreach (Device dev in devices)
            {
                if (ip != 0xFFFFFFFF && ip != dev.Ip) continue;
                handles[nextHandle] = new Handle { Device = dev };
                onFound(nextHandle++);
            }
            return tagErrorCode.OK;
        }

        public static tagErrorCode DM_FreeDevice(int devHandle)
        {
            return handles.Remove(devHandle) ? tagErrorCode.OK : tagErrorCode.InvalidHandle;
        }

        public static tagErrorCode DM_GetDeviceInfo(int devHandle, out string name, out uint ip, out string mac)
        {
            Handle h;
            handles.TryGetValue(devHandle, out h);
            name = h == null ? null : h.Device.Name;
            ip = h == null ? 0 : h.Device.Ip;
            mac = h == null ? null : h.Device.Mac;
            return h == null ? tagErrorCode.InvalidHandle : tagErrorCode.OK;
        }

        public static tagErrorCode DM_Login(int devHandle, string user, string password)
        {
            Handle h;
            if (!handles.TryGetValue(devHandle, out h)) return tagErrorCode.InvalidHandle;
            h.LoggedIn = user == h.Device.User && password == h.Device.Password;
            return h.LoggedIn ? tagErrorCode.OK : tagErrorCode.LoginFailed;
        }

        public static tagErrorCode DM_SetDeviceInfo(int devHandle, string name, uint ip)
        {
            Handle h;
            if (!handles.TryGetValue(devHandle, out h)) return tagErrorCode.InvalidHandle;
            if (!h.LoggedIn) return tagErrorCode.NotLoggedIn;
            if (string.IsNullOrEmpty(name) || ip == 0 || ip == 0xFFFFFFFF) return tagErrorCode.InvalidParameter;
            h.Device.Name = name;
            h.Device.Ip = ip;
            return tagErrorCode.OK;
        }
    }
}
