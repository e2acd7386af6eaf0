using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using SonicMapperProfileCOMDllLib;
using NahimicSettingsControlLib;

namespace PellaRen
{
    /// <summary>
    /// Provides a struct defining a 2 components position
    /// </summary>
    public struct SMPosition
    {
        /// <summary>
        /// Both ratios go to the display and the profile exactly as given.
        /// </summary>
        public float XRatio;
        public float YRatio;

        public SMPosition(float xRatio = 0.0f, float yRatio = 0.0f)
        {
            XRatio = xRatio;
            YRatio = yRatio;
        }
    }

    /// <summary>
    /// Provide structs describing an application properties
    /// </summary>
    public class ApplicationInfo : IEquatable<ApplicationInfo> ,INotifyPropertyChanged, IComparable
    {
        #region const

        public const double SonicMapperTransparencyMin = 0;      // Percentage min
        public const double SonicMapperTransparencyMax = 100;    // Percentage max
        public const double SonicMapperSignalTransparencyMin = 0; // Percentage min
        public const double SonicMapperSignalTransparencyMax = 100; // Percentage max
        public const double SonicMapperSizeMin = 0;              // Percentage min
        public const double SonicMapperSizeMax = 100;            // Percentage max
        /// <summary>
        /// Scaled size bounds: SonicMapperSize 0 maps to 0.075 and 100 maps to 0.30.
        /// </summary>
        private const double _sonicMapperScaledSizeMin = 0.075;  // Min size of the Signal Waves
        private const double _sonicMapperScaledSizeMax = 0.30;   // Max size of the Signal Waves
        public const double SonicMapperSmoothnessMin = 0;        // Percentage min
        public const double SonicMapperSmoothnessMax = 100;      // Percentage max

        #endregion

        #region public members
        /// <summary>
        /// Assigned only in a constructor. In the default-application constructor the COM call
        /// fills it by ref.
        /// </summary>
        public readonly string Id = null;     // GUID (not editable)

        /// <summary>
        /// Name, ExeName, FullPath and Directory query the shared COM profile on every read, and
        /// nothing is cached.
        /// </summary>
        public string Name
        {
            get
            {
                string gameName;
                _appProfileCOM.GetApplicationName(Id, out gameName);
                return gameName;
            }
        }

        public string ExeName
        {
            get
            {
                string gameExeName;
                _appProfileCOM.GetApplicationExeName(Id, out gameExeName);
                return gameExeName;
            }
        }

        public string FullPath
        {
            get
            {
                string gameFullPath;
                _appProfileCOM.GetApplicationFullPath(Id, out gameFullPath);
                return gameFullPath;
            }
        }

        public string Directory 
        {
            get
            {
                string gameDirectory;
                _appProfileCOM.GetApplicationDirectory(Id, out gameDirectory);
                return gameDirectory;
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the setters below and whenever a listed enhancer changes.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Saves this application profile
        /// </summary>
        public void Save()
        {
            // Mutex to avoid too concurrent access
            lock (this)
            {
                // Locking this instance serializes saves with ActivatedEnhancers, but not with the
                // property setters.
                _appProfileCOM.SaveApplication(Id);
            }
        }

        #endregion

        #region Enhancers

        private ObservableSet<CEnhancerInfo> _Enhancers = null;
        /// <summary>
        /// Gets the enhancers for this application
        /// </summary>
        public ObservableSet<CEnhancerInfo> Enhancers
        {
            get
            {
                return _Enhancers;
            }
        }

        /// <summary>
        /// Gets the enhancers that are currently activated for this application
        /// </summary>
        public ObservableSet<CEnhancerInfo> ActivatedEnhancers
        {
            get
            {
                // Mutex to avoid too concurrent access
                lock (this)
                {
                    // A new set is built on each call, so changes to it never reach Enhancers.
                    ObservableSet<CEnhancerInfo> activatedEnhancers = new ObservableSet<CEnhancerInfo>();

                    foreach (CEnhancerInfo enhancer in this._Enhancers)
                    {
                        if (enhancer.IsEnabled)
                        {
                            activatedEnhancers.Add(enhancer);
                        }
                    }
                    return activatedEnhancers;
                }
            }
        }   
        #endregion

        #region SonicMapper related
        /// <summary>
        /// Quick Access to check if SonicMapper is currently enabled for this application
        /// </summary>
        public bool IsSonicMapperEnabled
        {
            get
            {
                bool isEnabled;
                _appProfileCOM.GetSonicMapperState(Id, out isEnabled);
                return isEnabled;
            }
            set
            {
                _appProfileCOM.SetSonicMapperState(Id, value);
                this.OnPropertyChanged("IsSonicMapperEnabled");
            }
        }

        /// <summary>
        /// Quick Access to check if this application is a SonicMapper test application
        /// </summary>
        public bool IsTestApplication
        {
            get
            {
                bool bIsTestApplication;
                _appProfileCOM.IsTestApplication(Id, out bIsTestApplication);
                return bIsTestApplication;
            }
        }

        /// <summary>
        /// Quick Access to check if this application is a Registered app
        /// </summary>
        public bool IsCertifiedApplication
        {
            get
            {
                bool bIsCertifiedApp;
                _appProfileCOM.IsCertifiedApplication(Id, out bIsCertifiedApp);
                return bIsCertifiedApp;
            }
        }

        /// <summary>
        /// SonicMapper Display Transparency in percent
        /// </summary>
        public double SonicMapperTransparency
        {
            get
            {
                float SonicMapperOpacity = 0.0f;
                _appProfileCOM.GetOpacity(Id, ref SonicMapperOpacity);
                // The profile stores opacity in [0, 1], and transparency is its complement in
                // percent. For example, opacity 0.8 reads as 20.
                double sonicMapperTransparency = 100.0 - Scale(SonicMapperOpacity, 0, 1, SonicMapperTransparencyMin, SonicMapperTransparencyMax);

                return sonicMapperTransparency;
            }
            set
            {
                // Inverse of the getter: 25 percent transparency stores opacity 0.75. Values
                // outside 0..100 are not clamped.
                float newSonicMapperOpacity = (float)(1.0 - Scale(value, SonicMapperTransparencyMin, SonicMapperTransparencyMax, 0, 1));

                // The live display and the stored profile are set to the same value.
                SonicMapperDisplay.SetOpacity(PtrGfxClient, newSonicMapperOpacity);
                _appProfileCOM.SetOpacity(Id, newSonicMapperOpacity);
                this.OnPropertyChanged("SonicMapperTransparency");
            }
        }

        /// <summary>
        /// SonicMapper Signal Transparency in percent
        /// </summary>
        public double SonicMapperSignalTransparency
        {
            get
            {
                float SonicMapperOpacity = 0.0f;
                _appProfileCOM.GetBarOpacity(Id, ref SonicMapperOpacity);
                // Same complement mapping as SonicMapperTransparency, applied to the signal bars'
                // opacity.
                double sonicMapperTransparency = 100.0 - Scale(SonicMapperOpacity, 0, 1, SonicMapperSignalTransparencyMin, SonicMapperSignalTransparencyMax);

                return sonicMapperTransparency;
            }
            set
            {
                float newSonicMapperOpacity = (float)(1.0 - Scale(value, SonicMapperSignalTransparencyMin, SonicMapperSignalTransparencyMax, 0, 1));

                SonicMapperDisplay.SetBarOpacity(PtrGfxClient, newSonicMapperOpacity);
                _appProfileCOM.SetBarOpacity(Id, newSonicMapperOpacity);
                this.OnPropertyChanged("SonicMapperSignalTransparency");
            }
        }

        /// <summary>
        /// Sonic Display size in percent
        /// </summary>
        public double SonicMapperSize
        {
            get
            {
                float SonicMapperScale = 0.0f;
                _appProfileCOM.GetSize(Id, ref SonicMapperScale);
                // Maps the stored scale [0.075, 0.30] to percent. For example, 0.1875 reads as 50.
                double sonicMapperSize = Scale(SonicMapperScale, _sonicMapperScaledSizeMin, _sonicMapperScaledSizeMax, SonicMapperSizeMin, SonicMapperSizeMax);

                return sonicMapperSize;
            }
            set
            {
                // 50 percent stores 0.075 + 0.5 × 0.225 = 0.1875.
                float newSonicMapperScale = (float)Scale(value, SonicMapperSizeMin, SonicMapperSizeMax, _sonicMapperScaledSizeMin, _sonicMapperScaledSizeMax);

                SonicMapperDisplay.SetSize(PtrGfxClient, newSonicMapperScale);
                _appProfileCOM.SetSize(Id, newSonicMapperScale);
                this.OnPropertyChanged("SonicMapperSize");
            }
        }

        /// <summary>
        /// SonicMapper Display position
        /// </summary>
        public SMPosition SonicMapperPosition
        {
            get
            {
                // Each coordinate is read separately and stays 0 if its COM call leaves it
                // unchanged.
                SMPosition SonicMapperPos = new SMPosition();
                float xPos = 0.0f, yPos = 0.0f;
                _appProfileCOM.GetXPosition(Id, ref xPos);
                _appProfileCOM.GetYPosition(Id, ref yPos);

                SonicMapperPos.XRatio = xPos;
                SonicMapperPos.YRatio = yPos;

                return SonicMapperPos;
            }
            set
            {
                // The display gets both ratios in one call, while the profile stores them as two
                // separate values.
                SonicMapperDisplay.SetPosition(PtrGfxClient, value.XRatio, value.YRatio);
                _appProfileCOM.SetXPosition(Id, value.XRatio);
                _appProfileCOM.SetYPosition(Id, value.YRatio);
                this.OnPropertyChanged("SonicMapperPosition");
            }
        }         
        /// <summary>
        /// SonicMapper Signal Smoothness in percent
        /// </summary>
        public double SonicMapperSignalSmoothness
        {
            get
            {
                // Starts at 1, so a call that leaves it unchanged reads as (1 - 0.1) / 1.2 = 75
                // percent.
                float barSmoothnessRaw = 1;
                _appProfileCOM.GetBarSmoothness(Id, ref barSmoothnessRaw);

                // Provide an inverse conversion to fit UI:
                //  from [0.1f, 1.3f] float that is done internaly by SonicMapper as UI adjustment
                //  to [0.0, 100.0] percentages that is more convenient for GUI
                double barSmoothness = Scale(barSmoothnessRaw, 0.1f, 1.3f, SonicMapperSmoothnessMin, SonicMapperSmoothnessMax);

                return barSmoothness;
            }
            set
            {
                // Provide an inverse conversion to fit UI:
                //  from [0.0, 100.0] percentages that is more convenient for GUI
                //  to [0.1f, 1.3f] float that is done internaly by SonicMapper as UI adjustment
                float newBarSmoothnessRaw = (float)Scale(value, SonicMapperSmoothnessMin, SonicMapperSmoothnessMax, 0.1f, 1.3f);

                // Set/Get a global setting (which smoothness for signals)
                // Here, this is done using the NS API
                INSStore nsStore;
                // The value goes both to the global NS setting, shared by every application, and
                // to this application's profile. The getter reads only the profile. For example,
                // 50 percent stores 0.7.
                ZaldeNix.NahimicSettingsControl.s_NahimicSettings.OpenStore(out nsStore);
                INSSetting bandSmootheness;
                nsStore.OpenSetting(ENahimicSetting.kSetting_SonicMapper_Bands_Displacement_Coefficient, out bandSmootheness);
                bandSmootheness.SetFloatSetting(newBarSmoothnessRaw);

                _appProfileCOM.SetBarSmoothness(Id, newBarSmoothnessRaw);     // Set local (App based setting)
                this.OnPropertyChanged("SonicMapperSignalSmoothness");
            }
        }

        /// <summary>
        /// Virtual Code of the Short key used to toggle the Radar on/off
        /// </summary>
        public uint ShortKeyToggleDisplay
        {
            get
            {
                uint shortcut = 0;
                // ShortKeyConverter reads this value as a key code in the low byte with up to
                // three more codes above it. The value stays 0 if the call leaves it unchanged.
                _appProfileCOM.GetShortcut(Id, ESonicMapperShortcut.SHORTCUT_TOGGLE_DISPLAY, ref shortcut);

                return shortcut;
            }
            set
            {
                _appProfileCOM.SetShortcut(Id, ESonicMapperShortcut.SHORTCUT_TOGGLE_DISPLAY, value);
                this.OnPropertyChanged("ShortKeyToggleDisplay");
            }
        }

        /// <summary>
        /// Virtual Code of the Short key used to toggle between enhancers of this application
        /// </summary>
        public uint ShortKeyNextEnhancer
        {
            get
            {
                uint shortcut = 0;
                _appProfileCOM.GetShortcut(Id, ESonicMapperShortcut.SHORTCUT_NEXT_ENHANCER, ref shortcut);

                return shortcut;
            }
            set
            {
                _appProfileCOM.SetShortcut(Id, ESonicMapperShortcut.SHORTCUT_NEXT_ENHANCER, value);
                this.OnPropertyChanged("ShortKeyNextEnhancer");
            }
        }

        /// <summary>
        /// Virtual Code of the Short key used to toggle the audio enhancer of this application
        /// </summary>
        public uint ShortKeyToggleAudioEnhancer
        {
            get
            {
                uint shortcut = 0;
                _appProfileCOM.GetShortcut(Id, ESonicMapperShortcut.SHORTCUT_TOGGLE_AUDIO_ENHANCER, ref shortcut);

                return shortcut;
            }
            set
            {
                _appProfileCOM.SetShortcut(Id, ESonicMapperShortcut.SHORTCUT_TOGGLE_AUDIO_ENHANCER, value);
                this.OnPropertyChanged("ShortKeyToggleAudioEnhancer");
            }
        }

        /// <summary>
        /// Virtual Code of the Short key used to increase this application`s SonicMapper display opacity
        /// </summary>
        public uint ShortKeyOpacityIncrease
        {
            get
            {
                uint shortcut = 0;
                _appProfileCOM.GetShortcut(Id, ESonicMapperShortcut.SHORTCUT_INCREASE_OPACITY, ref shortcut);

                return shortcut;
            }
            set
            {
                _appProfileCOM.SetShortcut(Id, ESonicMapperShortcut.SHORTCUT_INCREASE_OPACITY, value);
                this.OnPropertyChanged("ShortKeyOpacityIncrease");
            }
        }

        /// <summary>
        /// Virtual Code of the Short key used to decrease this application`s SonicMapper display opacity
        /// </summary>
        public uint ShortKeyOpacityDecrease
        {
            get
            {
                uint shortcut = 0;
                _appProfileCOM.GetShortcut(Id, ESonicMapperShortcut.SHORTCUT_DECREASE_OPACITY, ref shortcut);

                return shortcut;
            }
            set
            {
                _appProfileCOM.SetShortcut(Id, ESonicMapperShortcut.SHORTCUT_DECREASE_OPACITY, value);
                this.OnPropertyChanged("ShortKeyOpacityDecrease");
            }
        }
        
        /// <summary>
        /// Virtual Code of the Short key used to change this application`s SonicMapper display position
        /// </summary>
        public uint ShortKeyNextPosition
        {
            get
            {
                uint shortcut = 0;
                _appProfileCOM.GetShortcut(Id, ESonicMapperShortcut.SHORTCUT_NEXT_POSITION, ref shortcut);

                return shortcut;
            }
            set
            {
                _appProfileCOM.SetShortcut(Id, ESonicMapperShortcut.SHORTCUT_NEXT_POSITION, value);
                this.OnPropertyChanged("ShortKeyNextPosition");
            }
        }

        /// <summary>
        /// Virtual Code of the Short key used to change this application`s SonicMapper display Size
        /// </summary>
        public uint ShortKeyNextSize
        {
            get
            {
                uint shortcut = 0;
                _appProfileCOM.GetShortcut(Id, ESonicMapperShortcut.SHORTCUT_NEXT_SIZE, ref shortcut);

                return shortcut;
            }
            set
            {
                _appProfileCOM.SetShortcut(Id, ESonicMapperShortcut.SHORTCUT_NEXT_SIZE, value);
                this.OnPropertyChanged("ShortKeyNextSize");
            }
        }
        #endregion
        
        #region private/protected members
        /// <summary>
        /// SonicMapper 3.0 API for the application profile - Used to query appllications Properties
        /// </summary>
        private static SonicMapperApplicationProfileCOM _appProfileCOM = new SonicMapperApplicationProfileCOMClass();
        /// <summary>
        /// The Nahimic Settings Ctrl instance created for the Confiugration Software
        /// </summary>
        private INSControl _nsCtrl = null;
        /// <summary>
        /// The pointer to SMGraphicsClient instance
        /// </summary>
        public IntPtr PtrGfxClient = IntPtr.Zero;

        #endregion

        #region constructors
        /// <summary>
        /// Application info constructor using the default application id on the software
        /// </summary>
        /// <param name="nsCtrl"></param>
        public ApplicationInfo(INSControl nsCtrl)
        {
            this._nsCtrl = nsCtrl;
            // Id is readonly, so this by-ref fill is allowed only inside a constructor.
            _appProfileCOM.GetDefaultApplicationID(ref Id);
            PtrGfxClient = IntPtr.Zero;

            // Enhancers are built last because each one is tied to the Id just set.
            this.InitEnhancers();
        }

        /// <summary>
        /// Application info constructor using the given applicaton profile GUID id
        /// </summary>
        /// <param name="nsCtrl"></param>
        /// <param name="id"></param>
        public ApplicationInfo(INSControl nsCtrl, string id)
        {
            this._nsCtrl = nsCtrl;
            this.Id = id;
            PtrGfxClient = IntPtr.Zero;

            this.InitEnhancers();
        }

        public ApplicationInfo(INSControl nsCtrl, string id, IntPtr pGFXClient)
        {
            this._nsCtrl = nsCtrl;
            this.Id = id;
            PtrGfxClient = pGFXClient;

            this.InitEnhancers();
        }

        /// <summary>
        /// Builds Enhancers from a fresh enhancer COM instance bound to _nsCtrl. The AllThreats
        /// type is left out, and each kept enhancer's changes are forwarded as EnhancerState and
        /// ActivatedEnhancers notifications.
        /// </summary>
        private void InitEnhancers()
        {
            // Fill the SonicMapper Enhancers list
            _Enhancers = new ObservableSet<CEnhancerInfo>();

            SonicMapperEnhancerProfileCOM enhProfCOM = new SonicMapperEnhancerProfileCOMClass();
            enhProfCOM.SetNSInstance(_nsCtrl);

            int nbEnhancers = 0;
            enhProfCOM.GetEnhancerCount(out nbEnhancers);
            // A count of 0 leaves Enhancers empty but not null.
            for (int i = 0; i < nbEnhancers; i++)
            {
                string enhancerId = "";
                enhProfCOM.GetEnhancerID(i, ref enhancerId);
                CEnhancerInfo enhancerInfo = new CEnhancerInfo(enhancerId, this.Id, _nsCtrl);
                // We filter for AllThreats (because doesn't show it in UI)
                if (enhancerInfo.EnhancerType != EnhancerType.kEnhancerType_AllThreats)
                {
                    enhancerInfo.PropertyChanged += new PropertyChangedEventHandler(Enhancer_PropertyChanged);
                    _Enhancers.Add(enhancerInfo);
                }
            }
        }
        #endregion

        void Enhancer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both names are raised so that bindings on either one refresh when an enhancer is
            // toggled.
            this.OnPropertyChanged("EnhancerState");
            this.OnPropertyChanged("ActivatedEnhancers");
        }

        public override string ToString()
        {
            // Display text for lists; queries COM on each call.
            return Name;
        }

        /// <summary>
        /// IEquatable interface implementation.
        /// </summary>
        public bool Equals(ApplicationInfo appInf)
        {
            // Ids compare without regard to case, so the same GUID in upper or lower case counts
            // as one application.
            return appInf != null && appInf.Id.ToLower().Equals(Id.ToLower());
        }

        /// <summary>
        /// IComparable interface implementation.
        /// </summary>
        int IComparable.CompareTo(Object obj)
        {
            // Returning 1 puts a null before any application.
            if (obj == null) return 1;

            ApplicationInfo moduleInfo = obj as ApplicationInfo;

            if (moduleInfo != null)
            {
                // Sort order is enabled apps first, then certified ones, then by Name. Negating
                // bool.CompareTo puts true first; for example, enabled against disabled gives -1.
                // Each comparison may query COM several times.
                if (this.Equals(moduleInfo))
                    return 0;

                // make enabled and registered apps appear first
                if (this.IsSonicMapperEnabled == moduleInfo.IsSonicMapperEnabled)
                {
                    if (this.IsCertifiedApplication == moduleInfo.IsCertifiedApplication)
                        return Name.CompareTo(moduleInfo.Name);
                    else
                        return -IsCertifiedApplication.CompareTo(moduleInfo.IsCertifiedApplication);
                }
                else
                    return -IsSonicMapperEnabled.CompareTo(moduleInfo.IsSonicMapperEnabled);
            }
            else
                throw new ArgumentException("Object is not a ApplicationInfo");
        }

        /// <summary>
        /// Linear map from [MinValue, MaxValue] to [MinScaledValue, MaxScaledValue] without
        /// clamping. For example, Scale(50, 0, 100, 0.075, 0.30) = 0.1875. Equal MinValue and
        /// MaxValue divide by zero and give NaN or infinity.
        /// </summary>
        public static double Scale(double value, double MinValue, double MaxValue, double MinScaledValue, double MaxScaledValue)
        {
            // Scale [MinValue; MaxValue] to [0; 1]s
            double dScaled = (value - MinValue) / (MaxValue - MinValue);
            // then [0; 1] to [MinScaledValue; MaxScaledValue]
            return (dScaled * (MaxScaledValue - MinScaledValue)) + MinScaledValue;
        }
    }

    /// <summary>
    /// Provides a ValueConverter to convert a virtual key code to a more understandable shortcut text
    /// </summary>
    [ValueConversion(typeof(uint), typeof(string))]
    public class ShortKeyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws if value is not a boxed uint.
            uint shortKey = (uint)value;
            string shortKeyString = "";

            // Convert to 4 bytes to check for modifiers + virtual-key code
            byte[] keys = BitConverter.GetBytes(shortKey);
            // BitConverter puts the low byte first on little-endian machines. Byte 0 is always
            // shown, even when zero; bytes 1 to 3 are appended only when non-zero, so bytes [k, m,
            // 0, 0] show as k + m.
            shortKeyString = KeyInterop.KeyFromVirtualKey(keys[0]).ToString();
            for (int i = 1; i < 4; i++)
            {
                if(keys[i] != 0)
                    shortKeyString += " + " + KeyInterop.KeyFromVirtualKey(keys[i]);
            }
                        
            return shortKeyString;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way conversion; edits in the UI are not written back.
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Provides a ValueConverter to convert to a percentage
    /// </summary>
    [ValueConversion(typeof(double), typeof(string))]
    public class PercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            double dValue = (double)value;

            // The cast truncates toward zero, so 99.9 shows as 99%.
            int iValue = (int)dValue;
            string valueString = "";
            valueString = valueString + iValue;
            valueString = valueString + '%';

            return valueString;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
