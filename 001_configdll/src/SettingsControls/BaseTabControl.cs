/*
 * Base for the settings tabs: it keeps the data context cast to ApplicationInfo and a native
 * graphics client pointer set through SetGfxClient, and it enables the tab only while an
 * ApplicationInfo context is present.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PellaRen
{
    public class BaseTabControl : UserControl
    {
        protected IntPtr _pGfxClient = IntPtr.Zero;
        protected PellaRen.ApplicationInfo _appInfo = null;

        public BaseTabControl()
        {
            _appInfo = (ApplicationInfo)DataContext;
            DataContextChanged += new DependencyPropertyChangedEventHandler(BaseSettingsControl_DataContextChanged);
            IsEnabled = (_appInfo != null);
        }

        void BaseSettingsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The context is cast again on every change, so derived tabs never keep an old
            // ApplicationInfo.
            _appInfo = (ApplicationInfo)DataContext;
            IsEnabled = (_appInfo != null);
        }

        public void SetGfxClient(IntPtr pGfxClient)
        {
            _pGfxClient = pGfxClient;
        }
    }
}
