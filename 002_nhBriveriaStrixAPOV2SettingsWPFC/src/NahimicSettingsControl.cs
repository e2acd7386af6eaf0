/*
 * Gives the whole process one shared settings control object and one shared observer handler, plus
 * a parallel pair for the expert control. Each static property creates its object the first time
 * it is read and returns that same instance on every later read.
 */
namespace ZaldeNix
{
    public static class NahimicSettingsControl
    {
        /// <summary>
        /// Backing field for s_NahimicSettings; it stays null until that property is first read.
        /// </summary>
        static private NahimicSettingsControlLib.NSControl _s_NahimicSettings = null;
        static private NahimicSettingsObserverHandler _s_NahimicSettingsObserverHandler = null;

        static public NahimicSettingsControlLib.NSControl s_NahimicSettings
        {
            get
            {
                // The object is created on first access and then reused, so every caller in the
                // process works against this one control instance.
                if (_s_NahimicSettings == null)
                {
                    _s_NahimicSettings = new NahimicSettingsControlLib.NSControlClass();
                }
                return _s_NahimicSettings;
            }
        }

        static public NahimicSettingsObserverHandler s_NahimicSettingsObserverHandler
        {
            get
            {
                // Built lazily in the same way as the control, so all handlers subscribe to one
                // shared observer handler.
                if (_s_NahimicSettingsObserverHandler == null)
                {
                    _s_NahimicSettingsObserverHandler = new NahimicSettingsObserverHandler();
                }
                return _s_NahimicSettingsObserverHandler;
            }
        }
    }
}

namespace ZaldeNix
{
    /// <summary>
    /// Expert counterpart of NahimicSettingsControl: it lazily creates one expert control and one
    /// expert observer handler and shares them across the process.
    /// </summary>
    public static class NahimicSettingsControlExpert
    {
        static private NahimicSettingsControlExpertLib.NSControlExpert _s_NahimicSettings = null;
        static private NahimicSettingsObserverHandlerExpert _s_NahimicSettingsObserverHandlerExpert = null;

        static public NahimicSettingsControlExpertLib.NSControlExpert s_NahimicSettings
        {
            get
            {
                // Created on first access and reused afterwards. StoreSettingsPanel reaches
                // devices through this instance.
                if (_s_NahimicSettings == null)
                {
                    _s_NahimicSettings = new NahimicSettingsControlExpertLib.NSControlExpertClass();
                }
                return _s_NahimicSettings;
            }
        }

        static public NahimicSettingsObserverHandlerExpert s_NahimicSettingsObserverHandlerExpert
        {
            get
            {
                if (_s_NahimicSettingsObserverHandlerExpert == null)
                {
                    _s_NahimicSettingsObserverHandlerExpert = new NahimicSettingsObserverHandlerExpert();
                }
                return _s_NahimicSettingsObserverHandlerExpert;
            }
        }
    }
}
