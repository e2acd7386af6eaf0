// Stand-in for NahimicSettingsControlExpertLib, the sound card driver's COM type library for the
// per-device ("expert") Nahimic settings. No sound device is reachable here: the stand-in lists none.
using System;
using System.Collections.Generic;
using System.Linq;
using NahimicSettingsControlLib;

namespace NahimicSettingsControlExpertLib
{
    public interface INSExpertNotificationClient
    {
        void GlobalSettingChanged(ENahimicSetting value);
        void DeviceAdded(Guid deviceId);
        void DeviceRemoved(Guid deviceId);
        void DeviceChanged(Guid deviceId);
        void DeviceSettingChanged(Guid deviceId, ENahimicSetting value);
    }

    public interface INSStore : NahimicSettingsControlLib.INSStore
    {
    }

    public interface INSDevice
    {
        void GetId(ref Guid id);
        void GetHWID(out string hwid);
        void GetFormFactor(ref ENahimicFormFactorOverride formFactor);
        void OpenStore(out INSStore store);
    }

    public class NSControlExpert
    {
        private static readonly List<INSDevice> s_devices = new List<INSDevice>();
        private static readonly List<INSExpertNotificationClient> s_clients = new List<INSExpertNotificationClient>();

        public void GetDeviceCount(out int count) { count = s_devices.Count; }
        /// <summary>
        /// Any index throws here, because the list stays empty.
        /// </summary>
        public void GetDevice(int index, ref INSDevice device) { device = s_devices[index]; }

        public void OpenDevice(Guid id, ref INSDevice device)
        {
            device = s_devices.FirstOrDefault(d => { Guid deviceId = Guid.Empty; d.GetId(ref deviceId); return deviceId == id; });
        }

        /// <summary>
        /// Clients are only listed, and nothing here ever calls them, whereas the driver's library
        /// reports changes through them.
        /// </summary>
        public void RegisterExpertNotificationClient(ref INSExpertNotificationClient client) { s_clients.Add(client); }
        public void UnregisterExpertNotificationClient(ref INSExpertNotificationClient client) { s_clients.Remove(client); }
    }

    public class NSControlExpertClass : NSControlExpert
    {
    }
}
