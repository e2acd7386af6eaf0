/*
 * Holds the property-store keys that AudioDevice reads from endpoint properties and compares
 * against in property-change callbacks. Each key pairs a format GUID with a property id.
 */
using System;

using NAudio.CoreAudioApi;

namespace AudioDeviceManager
{
    public static class CustomPropertyKeys
    {
        public static readonly PropertyKey PKEY_AudioEngine_FilterName = new PropertyKey(new Guid(0x233164c8, 0x1b2c, 0x4c7d, 0xbc, 0x68, 0xb6, 0x71, 0x68, 0x7a, 0x25, 0x67), 1);
    
        // Key for nahimic form factor override
        public static readonly PropertyKey PKEY_NahimicFormFactor = new PropertyKey(
            new Guid("BE8DB2AA-0E62-4E79-8279-992034e0308b"), 0
        );

        // Key for device description
        public static readonly PropertyKey PKEY_DeviceDescription = new PropertyKey(
            new Guid("b3f8fa53-0004-438e-9003-51a46e139bfc"), 6
        );

        // Key for hardware id
        public static readonly PropertyKey PKEY_DeviceHardwareId = new PropertyKey(
            new Guid("b3f8fa53-0004-438e-9003-51a46e139bfc"), 2
        );
    }
}
