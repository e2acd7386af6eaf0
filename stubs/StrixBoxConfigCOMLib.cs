// Stands in for StrixBoxConfigCOMLib, the COM type library of the Strix control box: plugged and powered, its custom ("raid") mode kept in memory.
using System.Collections.Generic;

namespace StrixBoxConfigCOMLib
{
    public enum EBoxState
    {
        kUnknown,
        kPlugged
    }

    public enum EBoxMode
    {
        kNone,
        kRecordVolume,
        kEQ,
        kBassBoost,
        kSurround
    }

    public interface IStrixBoxConfigNotificationClient
    {
        void BoxStateChanged(EBoxState EBoxState);
        void BoxVersionChanged(uint uBoxVersion);
    }

    public class StrixBoxConfigCOM
    {
        // The box stays plugged with one firmware version here, so its clients have no change to be told of
        private static readonly List<IStrixBoxConfigNotificationClient> _clients = new List<IStrixBoxConfigNotificationClient>();
        private static EBoxMode _customMode = EBoxMode.kNone;
        private static byte _customModeEnabled = 0;

        public void RegisterNotificationClient(IStrixBoxConfigNotificationClient client)
        {
            _clients.Add(client);
        }

        public void UnregisterNotificationClient(IStrixBoxConfigNotificationClient client)
        {
            _clients.Remove(client);
        }

        public void GetBoxState(out EBoxState state)
        {
            state = EBoxState.kPlugged;
        }

        public void GetBoxVersion(out uint version)
        {
            version = 0x01000000;
        }

        public void GetCustomMode(out EBoxMode mode)
        {
            mode = _customMode;
        }

        public void SetCustomMode(EBoxMode mode)
        {
            _customMode = mode;
        }

        public void GetCustomModeEnabled(out byte enabled)
        {
            enabled = _customModeEnabled;
        }

        public void SetCustomModeEnabled(byte enabled)
        {
            _customModeEnabled = enabled;
        }
    }

    public class StrixControlCOM
    {
        public void IsPowered(out int powered)
        {
            powered = 1;
        }
    }
}
