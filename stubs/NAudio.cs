// Stands in for the members that only the maker's modified NAudio had, added from outside to NAudio 1.10.0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;

namespace NAudio.CoreAudioApi.Interfaces
{
    public interface IAudioSessionNotificationNew
    {
        int OnSessionCreated(AudioSessionControl session);
    }

    public interface IDeviceTopology
    {
        void GetConnectorCount(ref int count);
        void GetConnector(int index, ref IConnector connector);
    }

    public interface IConnector
    {
        void GetConnectedTo(ref IConnector connectedTo);
    }

    public interface IPart
    {
        void Activate(uint classContext, ref Guid refiid, ref object objInterface);
    }

    public interface IKsJackDescription
    {
        void GetJackDescription(uint index, ref KSJACK_DESCRIPTION description);
    }
}

namespace NAudio.CoreAudioApi
{
    public enum GeoLocation
    {
        Reserved = 15
    }

    public struct KSJACK_DESCRIPTION
    {
        public GeoLocation GeoLocation;
    }

    public static class NAudioMakerExtensions
    {
        private static readonly Dictionary<IAudioSessionNotificationNew, AudioSessionManager.SessionCreatedDelegate> _sessionHandlers =
            new Dictionary<IAudioSessionNotificationNew, AudioSessionManager.SessionCreatedDelegate>();

        extension(PropertyKeys)
        {
            // The format the Sound control panel shows: the engine's device format
            public static PropertyKey PKEY_DeviceFormatForUI => PropertyKeys.PKEY_AudioEngine_DeviceFormat;
            // The driver's line-in loopback state, in the product's property set
            public static PropertyKey PKEY_LoopbackStateProperty => new PropertyKey(new Guid("833c3b6E-9227-11e4-b4a9-0800200c9a66"), 1);
        }

        extension(WaveFormatExtensible format)
        {
            // Read from the format's own WAVEFORMATEXTENSIBLE bytes: after its length (4) and WAVEFORMATEX (18) come the valid bits (2) and the channel mask (4)
            public int ValidBitsPerSample => BitConverter.ToInt16(Serialized(format), 22);
            public int ChannelMask => BitConverter.ToInt32(Serialized(format), 24);
        }

        extension(WaveFormatExtensible)
        {
            // The maker's 5-argument constructor: NAudio's PCM format, with the valid bits, channel mask and PCM subformat
            // written into its WAVEFORMATEXTENSIBLE bytes (at the offsets above, the subformat after the mask) and read back
            public static WaveFormatExtensible Create(int rate, int bits, int validBits, int channels, int channelMask)
            {
                byte[] bytes = Serialized(new WaveFormatExtensible(rate, bits, channels));
                BitConverter.GetBytes((short)validBits).CopyTo(bytes, 22);
                BitConverter.GetBytes(channelMask).CopyTo(bytes, 24);
                new Guid("00000001-0000-0010-8000-00aa00389b71").ToByteArray().CopyTo(bytes, 28); // KSDATAFORMAT_SUBTYPE_PCM
                // Without the length that Serialize writes first
                IntPtr pointer = Marshal.AllocHGlobal(bytes.Length - 4);
                try
                {
                    Marshal.Copy(bytes, 4, pointer, bytes.Length - 4);
                    return (WaveFormatExtensible)WaveFormat.MarshalFromPtr(pointer);
                }
                finally
                {
                    Marshal.FreeHGlobal(pointer);
                }
            }
        }

        extension(AudioSessionManager manager)
        {
            public void RegisterSessionNotification(IAudioSessionNotificationNew notification)
            {
                AudioSessionManager.SessionCreatedDelegate handler = (sender, session) => notification.OnSessionCreated(new AudioSessionControl(session));
                _sessionHandlers[notification] = handler;
                manager.OnSessionCreated += handler;
            }

            public void UnregisterSessionNotification(IAudioSessionNotificationNew notification)
            {
                AudioSessionManager.SessionCreatedDelegate handler;
                if (_sessionHandlers.Remove(notification, out handler))
                {
                    manager.OnSessionCreated -= handler;
                }
            }
        }

        private static byte[] Serialized(WaveFormatExtensible format)
        {
            MemoryStream stream = new MemoryStream();
            format.Serialize(new BinaryWriter(stream));
            return stream.ToArray();
        }
    }
}
