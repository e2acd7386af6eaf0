/*
 * Drives a native graphics client through SonicMapperDisplay and lists application profiles read
 * from a COM profile object. On load it creates the client, aims it at this window's handle,
 * paints a solid background and starts it. An 80 ms dispatcher timer then copies each rendered
 * frame into a WriteableBitmap shown in the UI. COM notifications reach the observer interface
 * members and are queued onto the dispatcher. A one-shot threading timer batches a profile's
 * property changes into one save, a selection change runs any pending save at once before the tabs
 * are rebound, and Uninit stops the display, the timer and the COM monitoring.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using Common;

namespace PellaRen
{
    public partial class MainWindow : Window, SonicMapperProfileCOMDllLib.ISonicMapperAppProfileObserver
    {
        /// <summary>
        /// Id used to register the demo application; UpdateApplications removes its entry from the
        /// list again when the COM object reports more than one application id.
        /// </summary>
        private const string _appProfileTestId = "{be54394a-f70a-4b7e-a19c-de41a8b9f706}";
        /// <summary>
        /// Holds one ApplicationInfo per COM application id and becomes ApplicationListBox's item
        /// source once Window_Loaded has filled it.
        /// </summary>
        private CObservableSortedSet<ApplicationInfo> _appList = new CObservableSortedSet<ApplicationInfo> ();
        /// <summary>
        /// Set only after Window_Loaded has created the graphics client and the display timer, so
        /// Uninit knows whether there is anything to stop.
        /// </summary>
        private bool _bWindowsHasBeenLoaded;
        private SonicMapperAboutWindow _wAboutWindow;
        /// <summary>
        /// Handle returned by SonicMapperDisplay.Init; every SonicMapperDisplay call,
        /// HotkeysControl and each listed ApplicationInfo receive it.
        /// </summary>
        private IntPtr _pGfxClient;
        /// <summary>
        /// Bgra32 bitmap sized to the display border at load; each timer tick overwrites its pixels
        /// with the client's latest frame.
        /// </summary>
        private WriteableBitmap _smDisplayImage;
        private DispatcherTimer _updateSonicMapperDisplayTimer;
        private SonicMapperProfileCOMDllLib.SonicMapperApplicationProfileCOM _appProfileCOM = new SonicMapperProfileCOMDllLib.SonicMapperApplicationProfileCOMClass();
        private string _UISonicRadarAppName = "SonicRadar.exe";
        public ApplicationInfo currentApplication;
        /// <summary>
        /// One-shot timer that batches saves; it is null when no save is pending and is read and
        /// written only under lock(this), together with _delayedSaveAppInfo.
        /// </summary>
        private System.Threading.Timer _delayedSaveTimer;
        /// <summary>
        /// Application whose save the pending timer will perform.
        /// </summary>
        private ApplicationInfo _delayedSaveAppInfo;
        private HelpWindow _helpWindow;

        public MainWindow()
        {
            this.InitializeComponent();
            // Switches the window chrome whenever the window is minimized or restored.
            StateChanged += new EventHandler (MainWindow_StateChanged);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowInTaskbar = true;
            ShowActivated = true;
            this.Visibility = Visibility.Visible;

            // Init must come first, because SetTarget, SetBackground and Start all take the handle
            // it returns.
            _pGfxClient = SonicMapperDisplay.Init (true);
            // PresentationSource.FromVisual returns the source hosting the Image, here the
            // window's HwndSource, so the client draws to the window handle at the border's size.
            System.Windows.Interop.HwndSource S_SonicMapperDisplayImageSource = (System.Windows.Interop.HwndSource)PresentationSource.FromVisual (SonicMapperDisplayImage);
            // ActualWidth and ActualHeight hold real sizes only after layout, which is why this
            // setup runs in Loaded rather than in the constructor.
            int iWidth = (int)SonicMapperDisplayBorder.ActualWidth;
            int iHeight = (int)SonicMapperDisplayBorder.ActualHeight;
            SonicMapperDisplay.SetTarget (_pGfxClient, S_SonicMapperDisplayImageSource.Handle, (IntPtr)0, iWidth, iHeight);
            System.Windows.Media.Color color = System.Windows.Media.Colors.Black;
            try
            {
                // If the resource is missing or is not a Color, the exception is swallowed and the
                // background stays black.
                color = (System.Windows.Media.Color)this.FindResource ("RadarBackgroundColorBrush");
            }
            catch
            {
            }
            int bpp = 4;
            // Four bytes per pixel, so for example a 400 by 300 border needs 480,000 bytes.
            int bufferSize = iWidth * iHeight * bpp;
            IntPtr background = System.Runtime.InteropServices.Marshal.AllocHGlobal (bufferSize);
            byte[] backgroundBuffer = new byte[bufferSize];
            // Each step fills one pixel in B, G, R, A byte order, matching the Bgra32 layout used
            // for the frames.
            for (int index = 0; index < bufferSize;)
            {
                backgroundBuffer[index] = color.B;
                backgroundBuffer[index + 1] = color.G;
                backgroundBuffer[index + 2] = color.R;
                backgroundBuffer[index + 3] = color.A;
                index += bpp;
            }
            // The unmanaged copy is freed as soon as SetBackground returns, so that call must not
            // keep the pointer.
            System.Runtime.InteropServices.Marshal.Copy (backgroundBuffer, 0, background, bufferSize);
            SonicMapperDisplay.SetBackground (_pGfxClient, background, iWidth, iHeight);
            System.Runtime.InteropServices.Marshal.FreeHGlobal (background);
            SonicMapperDisplay.Start (_pGfxClient);

            List <System.Windows.Media.Color> Colors = new List <System.Windows.Media.Color> ();

            Colors.Add (System.Windows.Media.Colors.Red);
            Colors.Add (System.Windows.Media.Colors.Blue);
            Colors.Add (System.Windows.Media.Colors.Green);

            BitmapPalette mypalette = new BitmapPalette (Colors);
            // Uses the same width and height given to SetTarget, with 4 bytes per pixel as the
            // tick's stride expects.
            _smDisplayImage = new WriteableBitmap
                          ((int)SonicMapperDisplayBorder.ActualWidth, (int)SonicMapperDisplayBorder.ActualHeight,
                                                96,
                                                96,
                                                PixelFormats.Bgra32,
                                                null);
            SonicMapperDisplayImage.Source = _smDisplayImage;
            SonicMapperDisplayImage.UpdateLayout ();
            SonicMapperDisplayImage.InvalidateVisual ();

            _updateSonicMapperDisplayTimer = new DispatcherTimer ();
            _updateSonicMapperDisplayTimer.Tick += new EventHandler (updateSonicMapperDisplayTimer_Tick);
            // 80 ms between ticks gives about 12.5 frame copies per second.
            _updateSonicMapperDisplayTimer.Interval = new TimeSpan (0, 0, 0, 0, 80);
            _updateSonicMapperDisplayTimer.Start ();
            // The strings returned by the scan are shown in the new-application popup, but only
            // when the list is not empty.
            List<String> appInfoList = ApplicationScanner.Scan(_appProfileCOM, _pGfxClient);
            // The demo entry is registered before UpdateApplications reads the application ids.
            AddDemoApplication();
            _bWindowsHasBeenLoaded = true;
            // Fills _appList before it is bound, so the list box starts out populated.
            UpdateApplications();

            ApplicationListBox.ItemsSource = _appList;
            // Monitoring starts and this window subscribes only after the first list is built;
            // later changes arrive through AppProfileAdded and AppProfileChanged.
            _appProfileCOM.StartMonitor(SonicMapperProfileCOMDllLib.EApplicationProfileNotification.CO_BOTH_CHANGE_AND_ADD);
            _appProfileCOM.SubscribeForNotification(this);
            if (appInfoList.Count > 0)
            {
                DisplayNewApps(appInfoList);
            }

            HotkeysControl.SetGfxClient (_pGfxClient);
            // Selecting the first item raises SelectionChanged, which binds the tabs and passes
            // that application to the display client.
            if (ApplicationListBox.Items != null && ApplicationListBox.Items.Count > 0)
            {
                ApplicationListBox.SelectedIndex = 0;
            }

            // Uninit is also called from Window_Unloaded, so it can run more than once.
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
            
            VersionTextBlock.Text = "V" + AppSettings.CurrentVersion;

            // The startup help window uses the parameterless constructor, while the help button
            // creates it with false.
            if (AppSettings.ShowHelpWindowAtStartup)
            {
                _helpWindow = new HelpWindow ();
                _helpWindow.Unloaded += new RoutedEventHandler (HelpButton_Unloaded);
                _helpWindow.WindowState = WindowState.Normal;
                _helpWindow.Show ();
                _helpWindow.Activate ();
            }
        }
        /// <summary>
        /// Any exception from the COM call is ignored, so loading goes on even when the demo entry
        /// cannot be added.
        /// </summary>
        private void AddDemoApplication()
        {
            try
            {
                _appProfileCOM.AddDemoApplication("Test", "smdummydemo.exe", "TestInstallDirectory", _appProfileTestId);
            }
            catch
            {

            }
        }
        private void DisplayNewApps(List <String> appInfoList)
        {
            NewAppGrid.Visibility = System.Windows.Visibility.Visible;
            NewAppList.ItemsSource = appInfoList;
        }
        void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Uninit ();
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninit ();
        }
        /// <summary>
        /// The display and timer are stopped only if Window_Loaded finished; the COM unsubscribe
        /// and StopMonitor run in every case.
        /// </summary>
        private void Uninit()
        {
            if (_bWindowsHasBeenLoaded)
            {
                SonicMapperDisplay.Stop (_pGfxClient);
                _updateSonicMapperDisplayTimer.Stop ();
            }

            _appProfileCOM.UnsubscribeForNotification (this);
            _appProfileCOM.StopMonitor ();
        }


        /// <summary>
        /// Closes the child windows so they do not outlive the main window; their Unloaded handlers
        /// also clear these fields.
        /// </summary>
        private void Window_Closing (object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_wAboutWindow != null)
            {
                _wAboutWindow.Close ();
                _wAboutWindow = null;
            }
            if (_helpWindow != null)
            {
                _helpWindow.Close ();
                _helpWindow = null;
            }
        }

        /// <summary>
        /// Minimized switches to a standard border and Normal goes back to borderless; Maximized
        /// and other states keep the current style.
        /// </summary>
        void MainWindow_StateChanged(object sender, EventArgs e)
        {
            switch (WindowState)
            {
                case System.Windows.WindowState.Minimized:
                    WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                    break;

                case System.Windows.WindowState.Normal:
                    WindowStyle = System.Windows.WindowStyle.None;
                    break;
                case System.Windows.WindowState.Maximized:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Asks the client for the frame's byte size, fetches the frame into an unmanaged buffer of
        /// that size, then writes it with stride outWidth * 4; a 400 by 300 frame is 480,000 bytes
        /// with stride 1600. A size of zero skips the tick.
        /// </summary>
        private void updateSonicMapperDisplayTimer_Tick(object sender, EventArgs e)
        {
            int imgByteSize = 0;
            int outWidth = 0;
            int outHeight = 0;

            SonicMapperDisplay.GetCurrentImageBytes (_pGfxClient, ref imgByteSize);
            if (imgByteSize > 0)
            {
                byte[] imageBytes = new byte[imgByteSize];
                // Marshal.SizeOf of a byte is 1, so length equals imgByteSize.
                int length = Marshal.SizeOf (imageBytes[0]) * imageBytes.Length;
                IntPtr ptr = Marshal.AllocHGlobal (length);

                SonicMapperDisplay.GetCurrentImage (_pGfxClient, ref outWidth, ref outHeight, ptr);
                // The rectangle uses the frame size the client reports, which must fit inside
                // _smDisplayImage as sized at load.
                _smDisplayImage.WritePixels (new Int32Rect (0, 0, outWidth, outHeight), ptr, imgByteSize, outWidth * 4, 0, 0);

                Marshal.FreeHGlobal (ptr);
                SonicMapperDisplayImage.Source = _smDisplayImage;
            }
        }

        /// <summary>
        /// Keeps at most one about window, creating a new one only when the field is null.
        /// </summary>
        private void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            if (_wAboutWindow == null)
            {
                _wAboutWindow = new SonicMapperAboutWindow ();
                _wAboutWindow.Unloaded += new RoutedEventHandler (AboutButton_Unloaded);
            }
            _wAboutWindow.WindowState = WindowState.Normal;
            _wAboutWindow.Show ();
            _wAboutWindow.Activate ();
        }
        /// <summary>
        /// Clearing the field makes the next click create a fresh about window.
        /// </summary>
        private void AboutButton_Unloaded(object sender, RoutedEventArgs e)
        {
            _wAboutWindow = null;
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            if (_helpWindow == null)
            {
                _helpWindow = new HelpWindow (false);
                _helpWindow.Unloaded += new RoutedEventHandler (HelpButton_Unloaded);
            }
            _helpWindow.WindowState = WindowState.Normal;
            _helpWindow.Show ();
            _helpWindow.Activate ();
        }
        private void HelpButton_Unloaded(object sender, RoutedEventArgs e)
        {
            _helpWindow = null;
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close ();
        }

        #region Rendering
        /// <summary>
        /// The window is borderless when in Normal state, so dragging its bar moves it.
        /// </summary>
        private void WindowBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove ();
        }
        #endregion // Rendering

        #region Applications

        /// <summary>
        /// Copies all COM application ids into a string array and wraps each in an ApplicationInfo
        /// whose changes feed AppInfo_PropertyChanged; runs at load and on every AppProfileAdded
        /// notification.
        /// </summary>
        void UpdateApplications()
        {

            {
                lock (this)
                {
                    Array appIds;
                    _appProfileCOM.GetApplicationIDs(out appIds);
                    string[] arrAppIds = new string[appIds.Length];
                    int k = arrAppIds.Count();
                    for (int i = 0; i < k; ++i)
                    {
                        arrAppIds[i] = (string)appIds.GetValue(i);
                    }

                    for (int i = 0; i < k; ++i)
                    {
                        String appId = arrAppIds[i];
                        ApplicationInfo newApp = new ApplicationInfo(ZaldeNix.NahimicSettingsControl.s_NahimicSettings, appId, _pGfxClient);
                        newApp.PropertyChanged += new PropertyChangedEventHandler (AppInfo_PropertyChanged);
                        _appList.Add (newApp);
                    }

                    // A probe built from the test id alone, used only for Contains and Remove, so
                    // finding a match depends on how ApplicationInfo compares.
                    ApplicationInfo testAppInfo = new ApplicationInfo (ZaldeNix.NahimicSettingsControl.s_NahimicSettings, _appProfileTestId);
                    // The demo entry is removed only when more than one id was reported; with the
                    // demo as the only id (k = 1) it stays listed.
                    if ((k > 1) && (_appList.Contains (testAppInfo)))
                    {
                        _appList.Remove (testAppInfo);

                        if (ApplicationListBox.SelectedItem == null)
                        {
                            // Removing an entry can leave nothing selected, so the first item is
                            // selected again.
                            ApplicationListBox.SelectedIndex = 0;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Each change re-arms a 50 ms one-shot timer for the sending application, and a change
        /// from a different application first saves the previous one at once. For example, three
        /// edits to one application within 50 ms produce a single save 50 ms after the last edit.
        /// </summary>
        void AppInfo_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ApplicationInfo _appInfo = (ApplicationInfo)sender;
            lock (this)
            {
                // A timer pending for another application saves that one now.
                if (_delayedSaveTimer != null && !_appInfo.Equals (_delayedSaveAppInfo))
                {
                    // DelayedSave saves the previous application now and clears the timer field,
                    // so a new timer is created below.
                    _delayedSaveTimer.Dispose ();
                    DelayedSave (_delayedSaveAppInfo);
                }
                _delayedSaveAppInfo = _appInfo;

                // If timer exists, reset it.
                if (_delayedSaveTimer == null)
                {
                    // Timeout.Infinite makes the timer fire only once; its callback runs on a
                    // thread-pool thread, not on the dispatcher.
                    _delayedSaveTimer = new System.Threading.Timer (DelayedSave, _appInfo, 50, Timeout.Infinite);
                }
                else
                {
                    _delayedSaveTimer.Change (50, Timeout.Infinite);
                }
            }
        }
        /// <summary>
        /// Called by the timer or directly; under the same lock as AppInfo_PropertyChanged it saves
        /// and clears the timer field, so the next change starts a new timer.
        /// </summary>
        public void DelayedSave(Object appInfoObject)
        {
            ApplicationInfo _appInfo;
            lock (this)
            {
                _appInfo = (ApplicationInfo)appInfoObject;
                _appInfo.Save ();
                _delayedSaveTimer = null;
            }
        }

        #endregion // Applications 

        #region SonicMapperProfileCOMDllLib.ISonicMapperAppProfileObserver Members

        /// <summary>
        /// COM may call in on another thread; BeginInvoke queues the list rebuild onto the UI
        /// thread.
        /// </summary>
        void SonicMapperProfileCOMDllLib.ISonicMapperAppProfileObserver.AppProfileAdded(string bstrID)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                Console.WriteLine("AppProfileAdded " + bstrID);
                UpdateApplications();
            }));
        }

        /// <summary>
        /// Acts only when the changed profile is the selected one; setting DataContext to null and
        /// back makes the bindings read the new values.
        /// </summary>
        void SonicMapperProfileCOMDllLib.ISonicMapperAppProfileObserver.AppProfileChanged(string bstrID)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                Console.WriteLine("AppProfileChanged " + bstrID);
                ApplicationInfo info = (ApplicationInfo)ApplicationListBox.SelectedItem;
                if (info != null && info.Id.Equals(bstrID))
                {
                    UpdateControls(null);
                    UpdateControls(info);
                }
            }));
        }

        #endregion // SonicMapperProfileCOMDllLib.ISonicMapperAppProfileObserver 

        #region UpdateControls

        /// <summary>
        /// The three tabs and their controls always share one DataContext; passing null clears all
        /// of them.
        /// </summary>
        void UpdateControls (ApplicationInfo info)
        {
            DisplayTab.DataContext = info;
            DisplayControl.DataContext = info;

            HotkeysTab.DataContext = info;
            HotkeysControl.DataContext = info;

            AdvancedTab.DataContext = info;
            AdvancedControl.DataContext = info;
        }

        #endregion // UpdateControls

        #region SelectionChange

        /// <summary>
        /// A pending save is set to fire immediately (due time 0), so edits to the previous
        /// application are saved before the tabs are rebound.
        /// </summary>
        private void ApplicationListBox_SelectionChanged (object sender, SelectionChangedEventArgs e)
        {
            lock (this)
            {
                if (_delayedSaveTimer != null)
                {
                    _delayedSaveTimer.Change (0, Timeout.Infinite);
                }
            }

            ListBox items = (ListBox)sender;
            var selectedItem = (ApplicationInfo)items.SelectedItem;

            currentApplication = selectedItem;
            if (selectedItem != null)
            {
                UpdateControls (currentApplication);
                // The display client identifies the selected application by its full path.
                SonicMapperDisplay.ApplicationSelected (_pGfxClient, selectedItem.FullPath);
            }
        }
        #endregion // SelectionChange

        #region Dispaly tab
        private void DisplayControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        private void DisplayControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion // Dispaly tab

        /// <summary>
        /// The current application is sent to the display client again each time the window is
        /// activated.
        /// </summary>
        private void Window_Activated (object sender, EventArgs e)
        {
            if (currentApplication != null)
            {
                SonicMapperDisplay.ApplicationSelected (_pGfxClient, currentApplication.FullPath);
            }
        }

        #region CloseNewAppPopUp
        private void CloseNewAppPopUp_Click (object sender, RoutedEventArgs e)
        {
            NewAppGrid.Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion // CloseNewAppPopUp

        #region IgnoreVirtualSurroundWarning

        private void IgnoreVirtualSurroundWarning_Click(object sender, RoutedEventArgs e)
        {
            this.VirtualSurroundWarningPopup.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void DoNotShowVirtualSurroundWarning_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the user's choice to stop showing the virtual surround warning; unchecking
            // turns it back on.
            AppSettings.ShowVirtualSurroundWarning = false;
        }

        private void DoNotShowVirtualSurroundWarning_Unchecked(object sender, RoutedEventArgs e)
        {
            AppSettings.ShowVirtualSurroundWarning = true;
        }

        #endregion // IgnoreVirtualSurroundWarning

    } // MainWindow
}
