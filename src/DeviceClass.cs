using UHF;

namespace UHFReader288Demo
{
    /// <summary>
    /// A network module found by the device search, known by the handle the search library gave it.
    /// </summary>
    public class DeviceClass
    {
        /// <summary>The search target that matches every device.</summary>
        public static readonly uint Broadcast = 0xFFFFFFFF;

        public int DevHandle;
        public string DeviceName;
        public uint DeviceIP;
        public string DeviceMac;

        public DeviceClass(int devHandle)
        {
            DevHandle = devHandle;
            DevControl.DM_GetDeviceInfo(devHandle, out DeviceName, out DeviceIP, out DeviceMac);
        }

        public DevControl.tagErrorCode Login(string user, string password)
        {
            return DevControl.DM_Login(DevHandle, user, password);
        }

        /// <summary>Writes a new name and IP to the device; kept here only when the device takes them.</summary>
        public DevControl.tagErrorCode SetConfig(string name, uint ip)
        {
            DevControl.tagErrorCode result = DevControl.DM_SetDeviceInfo(DevHandle, name, ip);
            if (result == DevControl.tagErrorCode.OK)
            {
                DeviceName = name;
                DeviceIP = ip;
            }
            return result;
        }
    }
}
