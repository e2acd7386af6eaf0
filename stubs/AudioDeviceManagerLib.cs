// Stands in for AudioDeviceManagerLib, the sound card driver's COM type library that manages its audio endpoints (state, default device, format, line-in loopback).
using System;
using System.Collections.Generic;
using NAudio.CoreAudioApi;

namespace AudioDeviceManagerLib
{
    public enum EDataFlow
    {
        eRender,
        eCapture,
        eAll
    }

    public struct WAVEFORMATEXTENSIBLE
    {
        public ushort wFormatTag;
        public ushort nChannels;
        public uint nSamplesPerSec;
        public uint nAvgBytesPerSec;
        public ushort nBlockAlign;
        public ushort wBitsPerSample;
        public ushort cbSize;
        public ushort wValidBitsPerSample;
        public uint dwChannelMask;
        public Guid SubFormat;
    }

    /// <summary>
    /// Calls here only update static dictionaries shared by all instances: unlike the driver's
    /// library, nothing reaches an endpoint's state, default, format or loopback. A device that was
    /// never set reads loopback as false.
    /// </summary>
    public class AudioDeviceManagerCOM
    {
        private static readonly Dictionary<string, bool> _deviceStates = new Dictionary<string, bool>();
        private static readonly Dictionary<string, bool> _loopbackStates = new Dictionary<string, bool>();
        private static readonly Dictionary<string, WAVEFORMATEXTENSIBLE> _formats = new Dictionary<string, WAVEFORMATEXTENSIBLE>();
        private static readonly Dictionary<DataFlow, string> _defaultDevices = new Dictionary<DataFlow, string>();

        public void SetDeviceState(string deviceId, bool enabled)
        {
            _deviceStates[deviceId] = enabled;
        }

        public void SetAsDefaultDevice(DataFlow dataFlow, string deviceId)
        {
            _defaultDevices[dataFlow] = deviceId;
        }

        public void SetAudioFormat(string deviceId, ref WAVEFORMATEXTENSIBLE format)
        {
            _formats[deviceId] = format;
        }

        public void GetCaptureLoopbackState(string deviceId, out bool enabled)
        {
            _loopbackStates.TryGetValue(deviceId, out enabled);
        }

        public void SetCaptureLoopbackState(string deviceId, bool enabled)
        {
            _loopbackStates[deviceId] = enabled;
        }
    }

    public class AudioDeviceManagerCOMClass : AudioDeviceManagerCOM
    {
    }
}
