/*
 * Wraps one Core Audio endpoint, read through NAudio, as a bindable object for WPF. A constructor
 * finds the endpoint by default role, by MMDevice, by device id or by a hardware-id search. Init
 * then caches its id, name, description, state, flow, form factor, jack location, default status
 * and audio sessions. The form-factor type and override come from the static NSControl, which
 * falls back to the endpoint's own form factor. Init registers the object for endpoint and session
 * notifications, and endpoint callbacks are moved to the WPF dispatcher before they change
 * properties. Dispose must run to unregister those callbacks and to release the enumerator and
 * session manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;
using NahimicSettingsControlLib;

namespace AudioDeviceManager
{
    /// <summary>
    /// The same instance is passed as the callback target to both the enumerator and the session
    /// manager. Equality and hashing depend on the endpoint id alone.
    /// </summary>
    public class AudioDevice : IMMNotificationClient, INotifyPropertyChanged, IDisposable, IAudioSessionNotificationNew
    {
        /// <summary>
        /// Each instance has its own enumerator, and the endpoint callback is registered on it, so
        /// it must stay alive until Dispose unregisters that callback.
        /// </summary>
        private MMDeviceEnumerator _mmEnumerator;
        private MMDevice _mmDevice;
        private bool _isDisposed;
        private bool _isDefault;
        /// <summary>
        /// This is set only after Init has registered the endpoint callback. Dispose reads it to
        /// skip unregistering when Init returned early because the id was null.
        /// </summary>
        private bool _bRegistered;
        private string _name;
        private string _description;
        private string _filterName;
        private string _hwid;
        private string _id;
        private DataFlow _dataFlow;
        private DeviceState _state;
        private EAudioDeviceType _type;
        private EAudioDeviceType _nahimicType;

        /// <summary>
        /// This guards UnregisterSessionNotification in Dispose. It is true only when Init obtained
        /// a session manager.
        /// </summary>
        private bool _isSessionManagerRegistered;
        private AudioSessionManager _sessionManager;
        /// <summary>
        /// Sessions and their meters are kept at matching indexes in two lists. Both lists stay
        /// null when no session manager could be obtained.
        /// </summary>
        private List<AudioSessionControl> _sessionControlList;
        private List<AudioMeterInformation> _localAudioMeterList;
        /// <summary>
        /// One NSControl is shared by every AudioDevice and is queried for the form-factor override
        /// by endpoint id.
        /// </summary>
        private static NSControl _nsControl = new NSControl();

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Global VU : par interface
        public AudioMeterInformation GlobalVuMeterInfo
        {
            // Returns null when there is no endpoint, for example when the default-endpoint
            // constructor failed.
            get { return (_mmDevice == null) ? null : _mmDevice.AudioMeterInformation; }
        }

        public List<AudioMeterInformation> GlobalVuMeterInfos
        {
            get
            {
                // Wraps the single device-wide meter in a one-element list. That element is null
                // when there is no endpoint.
                List<AudioMeterInformation> output = new List<AudioMeterInformation>();
                output.Add(GlobalVuMeterInfo);
                return output;
            }
        }

        // Local VU : par sessions
        public List<AudioMeterInformation> LocalVuMeterInfos
        {
            // Index i here belongs to Sessions[i]. The list is null if Init found no session
            // manager.
            get { return _localAudioMeterList; }
        }

        // Local VU : par sessions
        public List<AudioSessionControl> Sessions
        {
            get { return _sessionControlList; }
        }

        public MMDevice GetMMDevice()
        {
            return _mmDevice;
        }

        /// <summary>
        /// Stays Reserved until Init reads the jack information, and Reserved is also the result
        /// when the topology cannot be read.
        /// </summary>
        private GeoLocation _geoLocation = GeoLocation.Reserved;

        public GeoLocation GeoLocation
        {
            get { return _geoLocation; }
        }

        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }
            set
            {
                // Raises PropertyChanged even when the value is unchanged.
                _isDefault = value;
                NotifyPropertyChanged("IsDefault");
            }
        }

        public bool IsCapture
        {
            get { return (_dataFlow == DataFlow.Capture); }
        }

        public bool IsActive
        {
            get { return (_state == DeviceState.Active); }
        }

        public bool IsDisabled
        {
            // A raw state of 0, which matches none of the named flags, also counts as disabled.
            get { return ((_state == DeviceState.Disabled) || (_state == 0)); }
        }

        public bool IsUnplugged
        {
            get { return (_state == DeviceState.Unplugged); }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        public string ID
        {
            get
            {
                try
                {
                    return _id;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public DeviceState State
        {
            get
            {
                return _state;
            }
            set
            {
                // IsDisabled, IsActive and IsUnplugged are computed from _state, so they are
                // announced again along with it.
                _state = value;
                NotifyPropertyChanged("State");
                NotifyPropertyChanged("IsDisabled");
                NotifyPropertyChanged("IsActive");
                NotifyPropertyChanged("IsUnplugged");
            }
        }

        public DataFlow DataFlow
        {
            get { return _dataFlow; }
        }

        public EAudioDeviceType Type
        {
            get { return _type; }
        }

        public string FilterName
        {
            get { return _filterName; }
            // Unlike the other writable properties, this setter raises no PropertyChanged.
            set { _filterName = value; }
        }

        public EAudioDeviceType NahimicType
        {
            get { return _nahimicType; }
            set
            {
                _nahimicType = value;
                NotifyPropertyChanged("NahimicType");
            }
        }

        private ENahimicFormFactorOverride _eFormFactorOverride;
        public ENahimicFormFactorOverride FormFactorOverride
        {
            get { return _eFormFactorOverride; }
            set
            {
                _eFormFactorOverride = value;
                NotifyPropertyChanged("FormFactorOverride");
            }
        }

        /// <summary>
        /// Maps the override read through NSControl onto the matching EAudioDeviceType. Any other
        /// value falls back to the endpoint's own form factor. Without an id it returns
        /// UnknownFormFactor and does not call NSControl.
        /// </summary>
        private EAudioDeviceType GetNahimicType()
        {
            // https://msdn.microsoft.com/en-us/library/windows/desktop/dd370812(v=vs.85).aspx

            if (_id == null)
            {
                return EAudioDeviceType.UnknownFormFactor;
            }

            // Starts at the enum default because the call fills it by reference.
            ENahimicFormFactorOverride e = default(ENahimicFormFactorOverride);
            _nsControl.GetNahimicFormFactorOverride(_id, ref e);

            if (e == ENahimicFormFactorOverride.eFormFactorHeadphones)
            {
                return EAudioDeviceType.Headphones;
            }
            else if (e == ENahimicFormFactorOverride.eFormFactorSpeakers)
            {
                return EAudioDeviceType.Speakers;
            }
            else if (e == ENahimicFormFactorOverride.eFormFactorInternalSpeakers)
            {
                return EAudioDeviceType.InternalSpeakers;
            }
            else if (e == ENahimicFormFactorOverride.eFormFactorMicrophone)
            {
                return EAudioDeviceType.Microphone;
            }
            else if (e == ENahimicFormFactorOverride.eFormFactorInternalMicrophone)
            {
                return EAudioDeviceType.InternalMicrophone;
            }
            else if (e == ENahimicFormFactorOverride.eFormFactorHiFiHeadphones)
            {
                return EAudioDeviceType.HiFiHeadphones;
            }
            else if (e == ENahimicFormFactorOverride.eFormFactorHiFiSpeakers)
            {
                return EAudioDeviceType.HiFiSpeakers;
            }

            // Reads the endpoint form-factor property again instead of using the cached _type.
            return GetAudioType(_mmDevice);
        }

        /// <summary>
        /// Returns the raw override value, with no mapping and no fallback. Init and the
        /// property-change callback call it right after GetNahimicType.
        /// </summary>
        public ENahimicFormFactorOverride GetFormFactorOverride()
        {        
            ENahimicFormFactorOverride e = default(ENahimicFormFactorOverride);
            _nsControl.GetNahimicFormFactorOverride(_id, ref e );

            return e;
        }

        /// <summary>
        /// Returns the string stored under the filter-name key. It returns null when the key is
        /// missing or its value cannot be read as a string.
        /// </summary>
        private static String GetFilterName(MMDevice mmDevice)
        {
            try
            {
                PropertyStoreProperty o = mmDevice.Properties[CustomPropertyKeys.PKEY_AudioEngine_FilterName];

                if (o != null)
                {
                    return (string)o.Value;
                }

                return null;
            }
            catch (Exception)
            {
                // The value is not always present
                return null;
            }
        }
        
        /// <summary>
        /// Returns null when the hardware-id property is missing or is not a string. The
        /// hwid-search constructors skip endpoints that return null here.
        /// </summary>
        private static String GetHardwareId(MMDevice mmDevice)
        {
            try
            {
                PropertyStoreProperty o = mmDevice.Properties[CustomPropertyKeys.PKEY_DeviceHardwareId];

                if (o != null)
                {
                    return (string)o.Value;
                }

                return null;
            }
            catch (Exception)
            {
                // The value is not always present
                return null;
            }
        }

        /// <summary>
        /// Casts the endpoint's UInt32 form factor directly to EAudioDeviceType, so the enum's
        /// numbering must follow the endpoint form-factor values. A missing property or a
        /// non-UInt32 value gives UnknownFormFactor.
        /// </summary>
        private static EAudioDeviceType GetAudioType(MMDevice mmDevice)
        {
            try
            {
                PropertyStoreProperty o = mmDevice.Properties[PropertyKeys.PKEY_AudioEndpoint_FormFactor];

                if ( o != null )
                {
                    UInt32 formFactor = (UInt32)o.Value;
                    return (EAudioDeviceType)formFactor;
                }

                return EAudioDeviceType.UnknownFormFactor;
            }
            catch (Exception )
            {
                // The value is not always present
                return EAudioDeviceType.UnknownFormFactor;
            }
        }

        /// <summary>
        /// Decodes the endpoint's mix format from a property blob. The UI format key is tried
        /// first. If reading or casting it throws, the engine device-format key is read with no
        /// further catch.
        /// </summary>
        public WaveFormat MixerFormat
        {
            get
            {
                PropertyStoreProperty fxp = null;
                byte[] v = null;

                try
                {
                    fxp = _mmDevice.Properties[PropertyKeys.PKEY_DeviceFormatForUI];
                    v = (byte[])fxp.Value;
                }
                catch (Exception)
                {
                    fxp = _mmDevice.Properties[PropertyKeys.PKEY_AudioEngine_DeviceFormat];
                    v = (byte[])fxp.Value;
                }

                if (v != null)
                {
                    // The array is pinned so its address stays fixed while Marshal copies its
                    // leading bytes into a WaveFormat. Only the fields that WaveFormat declares
                    // are read.
                    GCHandle gch = GCHandle.Alloc(v, GCHandleType.Pinned);
                    WaveFormat wf = (WaveFormat)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(WaveFormat)); ;
                    gch.Free();
                    return wf;
                }
                else
                {
                    // Used only when the blob is null. 48000 Hz, 16 bits and 2 channels give a
                    // block align of 2 × 16 / 8 = 4 bytes and 48000 × 4 = 192000 bytes per second.
                    WaveFormat wf = new WaveFormat(48000, 16, 2);
                    return wf;
                }
            }
        }

        /// <summary>
        /// Assigned from outside. While it is null, impedance reads as unsupported and unknown.
        /// </summary>
        private IImpedanceController _impedanceController = null;

        public IImpedanceController ImpedanceController
        {
            get { return _impedanceController; }
            set
            {
                _impedanceController = value;
                // Both dependent properties are announced again because their getters read the
                // controller.
                NotifyPropertyChanged("IsImpedanceSupported");
                NotifyPropertyChanged("Impedance");
            }
        }

        public bool IsImpedanceSupported
        {
            get
            {
                if (_impedanceController == null)
                {
                    return false;
                }

                return _impedanceController.IsImpedanceSupported();
            }
        }

        public EAudioDeviceImpedance Impedance
        {
            get
            {
                if (_impedanceController == null)
                {
                    return EAudioDeviceImpedance.kImpedanceUnknown;
                }

                return _impedanceController.GetImpedance();
            }
            set
            {
                // With no controller, the write is dropped and no change is raised.
                if (_impedanceController == null)
                {
                    return;
                }

                _impedanceController.SetImpedance(value);
                NotifyPropertyChanged("Impedance");
            }
        }
        
        /// <summary>
        /// Looks up the Multimedia default for the flow. If the lookup or Init throws, _mmDevice is
        /// set to null, the exception is swallowed, and GlobalVuMeterInfo then returns null.
        /// </summary>
        public AudioDevice(DataFlow dataFlow)
        {
            _mmEnumerator = new MMDeviceEnumerator();
            try
            {
                _mmDevice = _mmEnumerator.GetDefaultAudioEndpoint(dataFlow, Role.Multimedia);
                Init();
            }
            catch (Exception)
            {
                _mmDevice = null;
            }
        }

        public AudioDevice(MMDevice mmDevice)
        {
            _mmEnumerator = new MMDeviceEnumerator();
            _mmDevice = mmDevice;
            Init();
        }

        /// <summary>
        /// Picks the first endpoint, in any flow and in the Active, Disabled or Unplugged state,
        /// whose hardware id contains hwid ignoring case and whose form factor and jack location
        /// equal the arguments. For example, hwid "ab" matches a stored id "XAB1". Throws if
        /// nothing matches.
        /// </summary>
        public AudioDevice(string hwid, EAudioDeviceType type, GeoLocation geoLocation)
        {
            _mmEnumerator = new MMDeviceEnumerator();

            // Enumerate devices in a loop to find a match.
            MMDeviceCollection enumDevices = _mmEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active | DeviceState.Disabled | DeviceState.Unplugged);

            foreach (MMDevice mm in enumDevices)
            {
                string currHwid = GetHardwareId(mm);
                EAudioDeviceType currType = GetAudioType(mm);
                GeoLocation currGeoLoc = GetGeoLocation(mm);

                // GeoLoc match all != Reserved
                if ( (currHwid != null) && (currHwid.ToUpper().Contains(hwid.ToUpper())) && (type == currType)
                     && (currGeoLoc == geoLocation) )
                {
                    _mmDevice = mm;
                    Init();

                    return;
                }
            }

            throw new Exception("Cannot find the requested device");
        }

        /// <summary>
        /// The same search without the location test, so among endpoints that share hwid and form
        /// factor, the first in enumeration order wins.
        /// </summary>
        public AudioDevice(string hwid, EAudioDeviceType type)
        {
            _mmEnumerator = new MMDeviceEnumerator();

            // Enumerate devices in a loop to find a match.
            MMDeviceCollection enumDevices = _mmEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active | DeviceState.Disabled | DeviceState.Unplugged);

            foreach (MMDevice mm in enumDevices)
            {
                string currHwid = GetHardwareId(mm);
                EAudioDeviceType currType = GetAudioType(mm);

                if ((currHwid != null) && (currHwid.ToUpper().Contains(hwid.ToUpper())) && (type == currType))
                {
                    _mmDevice = mm;
                    Init();

                    return;
                }
            }

            throw new Exception("Cannot find the requested device");
        }

        /// <summary>
        /// Wraps the endpoint with exactly this id. Errors from GetDevice are not caught here.
        /// </summary>
        public AudioDevice(string mmDeviceId)
        {
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            MMDevice device = enumerator.GetDevice(mmDeviceId);
            _mmEnumerator = enumerator;
            _mmDevice = device;

            Init();
        }

        /// <summary>
        /// Fills the cached fields from _mmDevice, with each property read in its own try so one
        /// failing read does not stop the rest. If the id cannot be read, it returns at once:
        /// nothing is registered and all other fields keep their defaults.
        /// </summary>
        private void Init()
        {
            try
            {
                _id = _mmDevice.ID;
            }
            catch (Exception)
            {
                _id = null;
            }

            if (_id == null)
            {
                return;
            }

            // Registered before the remaining reads, so from this point on Dispose has an endpoint
            // callback to remove.
            _mmEnumerator.RegisterEndpointNotificationCallback(this);
            _bRegistered = true;

            _isDefault = false;

            try
            {
                // Default status means being the Multimedia-role default for this endpoint's own
                // flow, decided by comparing ids. A failed lookup leaves it false.
                MMDevice mmDefaultEndpoint = _mmEnumerator.GetDefaultAudioEndpoint(_mmDevice.DataFlow, Role.Multimedia);

                if ((mmDefaultEndpoint != null) && (_mmDevice != null))
                {
                    _isDefault = (_mmDevice.ID == mmDefaultEndpoint.ID);
                }               
            }
            catch (Exception)
            {
                _isDefault = false;
            }

            try
            {
                _name = _mmDevice.FriendlyName;
            }
            catch (Exception)
            {
                _name = "unknown";
            }

            try
            {
                // If the property is missing, _description stays null. Only a read that throws
                // sets it to "unknown".
                PropertyStoreProperty o = _mmDevice.Properties[CustomPropertyKeys.PKEY_DeviceDescription];
                if (o != null)
                {
                    _description = (string)o.Value;
                }
            }
            catch (Exception)
            {
                _description = "unknown";
            }

            try
            {
                _state = _mmDevice.State;
            }
            catch (Exception)
            {
                _state = DeviceState.NotPresent;
            }

            try
            {
                _dataFlow = _mmDevice.DataFlow;
            }
            catch (Exception)
            {
                _dataFlow = DataFlow.All;
            }

            try
            {
                _sessionManager = _mmDevice.AudioSessionManager;
            }
            catch (Exception)
            {
                _sessionManager = null;
            }

            // Session VU meter
            if (_sessionManager != null)
            {
                // Takes a snapshot of the sessions that exist now. Later sessions arrive through
                // OnSessionCreated once the notification below is registered.
                SessionCollection sessions = _sessionManager.Sessions;

                _sessionControlList = new List<AudioSessionControl>();
                _localAudioMeterList = new List<AudioMeterInformation>();

                for (int i = 0; i < sessions.Count; i++)
                {
                    AudioSessionControl session = sessions[i];

                    _sessionControlList.Add(session);
                    _localAudioMeterList.Add(session.AudioMeterInformation);
                }

                _sessionManager.RegisterSessionNotification(this);
                _isSessionManagerRegistered = true;
            }

            if (_mmDevice != null)
            {
                _geoLocation = GetGeoLocation(_mmDevice);
            }
        
            // _type holds the endpoint's own form factor. _nahimicType prefers the NSControl
            // override and falls back to that form factor.
            _type = GetAudioType(_mmDevice);
            _nahimicType = GetNahimicType(); // <= OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
            _eFormFactorOverride = GetFormFactorOverride(); // <= OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)

            // optional, value available when virtual audio device has been install by nahimic

            _filterName = GetFilterName(_mmDevice);
            _hwid = GetHardwareId(_mmDevice);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing because of _isDisposed. Callbacks are unregistered on both
        /// paths, including the finalizer. The session manager and enumerator are disposed only
        /// when called from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (_bRegistered)
            {
                _mmEnumerator.UnregisterEndpointNotificationCallback(this);
                _bRegistered = false;
            }

            if (_isSessionManagerRegistered)
            {
                _isSessionManagerRegistered = false;
                _sessionManager.UnregisterSessionNotification(this);
            }

            if (disposing)
            {
                _sessionManager?.Dispose();
                _mmEnumerator.Dispose();
            }

            _isDisposed = true;
        }

        ~AudioDevice()
        {
            Dispose(false);
        }

        /// <summary>
        /// Follows connector 0 of the endpoint topology to the connector it is wired to, activates
        /// IKsJackDescription on that part, and returns the location of jack 0. Any null step or
        /// any exception gives Reserved.
        /// </summary>
        private static GeoLocation GetGeoLocation(MMDevice mmDevice)
        {

            try
            {
                IDeviceTopology deviceTopology = mmDevice.DeviceTopology as IDeviceTopology;
                if (deviceTopology != null)
                {
                    IConnector connector = null;
                    int nbConnectors = 0;
                    deviceTopology.GetConnectorCount(ref nbConnectors);

                    deviceTopology.GetConnector(0, ref connector);

                    if (connector != null)
                    {
                        IConnector connectorTo = null;
                        connector.GetConnectedTo(ref connectorTo);

                        if (connectorTo != null)
                        {
                            IPart part = (IPart)connectorTo;
                            Guid jackDescriptionId = typeof(IKsJackDescription).GUID;

                            object o = null;
                            part.Activate(1, ref jackDescriptionId, ref o);
                            IKsJackDescription ksJackDescription = (IKsJackDescription)o;

                            if (ksJackDescription != null)
                            {
                                KSJACK_DESCRIPTION jackDescription = new KSJACK_DESCRIPTION();
                                ksJackDescription.GetJackDescription(0, ref jackDescription);

                                return jackDescription.GeoLocation;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Not supported properties return GeoLocation.Reserved
            }

            return GeoLocation.Reserved;
        }

        public override string ToString()
        {
            // Returns the friendly name. This is null if Init returned early, or "unknown" if
            // reading the name failed.
            return this.Name;
        }

        public override bool Equals(object obj)
        {
            // Requires an exact type match, so a subclass instance never equals an AudioDevice.
            // Two devices whose ids are both null compare equal.
            if ( obj == null || obj.GetType() != typeof(AudioDevice ) )
            {
                return false;
            }

            try
            {
                return ( (this.ID == (obj as AudioDevice).ID) );
            }
            catch (Exception)
            {
            }

            return false;
        }

        public override int GetHashCode()
        {
            try
            {
                // A null _id throws here and ends as -1, so all devices without an id share that
                // hash, which matches Equals.
                return _id.GetHashCode();
            }
            catch (Exception)
            {
            }

            return -1;
        }


        #region IMMNotificationClient

        // WARNING : callbacks are not called from UI thread

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, String defaultDeviceId)
        {
            // Runs on the dispatcher at DataBind priority. For each Multimedia change on this
            // flow, it sets true on the new default and false on every other device, so the
            // previous default clears itself. Nothing happens when no WPF Application exists.
            Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (Action)(() =>
            {
                if ((role == Role.Multimedia) && (flow == _dataFlow))
                {
                    IsDefault = (defaultDeviceId == _id);
                }
            }));
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {          
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            // Filtered before dispatching, so only changes to this endpoint are queued.
            if (deviceId != _id)
            {
                return;
            }

            Application theApp = Application.Current;
            if ( theApp == null )
            {
                return;
            }

            theApp.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (Action)(() =>
           {
               State = newState;
           }));
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            ///////////////////////////////////////////////////////////////////
            // WARNING : slow
            // Callback then read
            ///////////////////////////////////////////////////////////////////

            if (pwstrDeviceId != _id)
            {
                return;
            }

            // Only the override key triggers a re-read. Every other property change, including the
            // endpoint's own form factor, is ignored.
            if (!key.Equals(CustomPropertyKeys.PKEY_NahimicFormFactor))
            {  
                return;
            }

            Application theApp = Application.Current;
            if ( theApp == null )
            {
                return;
            }

            theApp.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (Action)(() =>
           {
               // Both values are read again on the UI thread, and each setter raises its own
               // change notification.
               NahimicType = GetNahimicType();
               FormFactorOverride = GetFormFactorOverride();
           }));
        }

        #endregion

        #region IAudioSessionNotificationNew

        /// <summary>
        /// Unlike the endpoint callbacks, this runs on the calling thread without dispatching and
        /// raises no PropertyChanged. It adds to both lists together so their indexes stay aligned,
        /// ignores null sessions, and returns 0 in every case.
        /// </summary>
        public int OnSessionCreated (AudioSessionControl session)
        {
            if (session == null)
            {
                return 0;
            }

            if (_sessionControlList != null)
            {
                _sessionControlList.Add(session);
            }
            
            if (_localAudioMeterList != null)
            {
                _localAudioMeterList.Add(session.AudioMeterInformation);
            }

            return 0;
        }

        #endregion

        /// Test if "PKEY_CompositeFX_Product_Device" property is present in property store
        public bool isProductDevice(PropertyKey PKEY_ProductDevice)
        {
            // True only when the property exists and holds the UInt32 value 1. A missing property,
            // another value, another type or a read error gives false.
            bool ret = false;

            try
            {
                PropertyStoreProperty isProductDev = _mmDevice.Properties[PKEY_ProductDevice];

                if (isProductDev != null)
                {
                    ret = ((UInt32)isProductDev.Value == 1);
                }
            }
            catch (Exception)
            {
                // We are not on product
            }

            return ret;
        }
    }
}
