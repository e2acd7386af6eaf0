/*
 * Shows a live preview of the SonicMapper overlay on a fake game screen and lets the user drag it
 * to a new position. When the control loads, it starts a native SonicMapperDisplay module and
 * gives it a scaled background image. An 80 ms timer then copies each rendered frame into a
 * WriteableBitmap. Unloading or dispatcher shutdown stops the module. Dragging turns the mouse
 * point into 0–1 ratios that are stored on the ApplicationInfo.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows.Threading;

using PellaRen;

namespace PellaRen
{
    /// <summary>
    /// Interaction logic for DisplaySettingsControl.xaml
    /// </summary>
    public partial class DisplaySettingsControl : BaseTabControl
    {
        /// <summary>
        /// Handle of the SonicMapperDisplay instance made in Initialize. It is separate from the
        /// inherited _pGfxClient and is valid only while _isInitialized is true.
        /// </summary>
        IntPtr _pGfxClient2;
        WriteableBitmap _smDisplayImage;
        bool _isDragging = false;
        /// <summary>
        /// Guards Uninitialize so the native module is stopped only once, whichever comes first:
        /// Unloaded or dispatcher shutdown.
        /// </summary>
        bool _isInitialized = false;
        DispatcherTimer _updateSonicMapperDisplayTimer;
        /// <summary>
        /// A single SMPosition is changed on each drag step and assigned back to the
        /// ApplicationInfo. SetSMThumbPosition replaces it.
        /// </summary>
        SMPosition _position = new SMPosition();


        #region Window events

        public DisplaySettingsControl()
        {
            InitializeComponent();
            // The test sound path is built from the application base directory, so it is found
            // next to the executable whatever the working directory is.
            TestToggleButton.File = Path.Combine(AppContext.BaseDirectory, "Resources", "Sounds", "SonicRadarTest.wav");
        }

        // Mouse
        void FakeScreenImage_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves change nothing unless a drag is active, because UpdateSonicMapperPosition
            // returns early otherwise.
            UpdateSonicMapperPosition();
        }
        void FakeScreenImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isDragging = true;
            UpdateSonicMapperPosition();
            // Capturing the mouse keeps MouseMove and MouseUp coming after the pointer leaves the
            // image during a drag, so the drag still ends on release.
            FakeScreenImage.CaptureMouse();
            SetCursor_Move();
        }
        void FakeScreenImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            FakeScreenImage.ReleaseMouseCapture();
            SetCursor_Aim();
        }
        void FakeScreenImage_MouseEnter(object sender, MouseEventArgs e)
        {
            SetCursor_Aim();
        }
        void FakeScreenImage_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = null;
        }

        /// <summary>
        /// Updates the SonicMapper position in the FakeScreenImage
        /// </summary>
        void UpdateSonicMapperPosition()
        {
            if (!_isDragging)
                return;

            // The point is clamped to the image bounds and then divided by the size. For example,
            // on a 400x300 image a point at (500, 150) clamps to (400, 150), which gives ratios
            // 1.0 and 0.5.
            Point p = Mouse.GetPosition(FakeScreenImage);
            double newPositionX = Math.Min(p.X, FakeScreenImage.ActualWidth);
            newPositionX = Math.Max(newPositionX, 0);
            double newPositionY = Math.Min(p.Y, FakeScreenImage.ActualHeight);
            newPositionY = Math.Max(newPositionY, 0);
            _position.XRatio = (float)(newPositionX / FakeScreenImage.ActualWidth);
            _position.YRatio = (float)(newPositionY / FakeScreenImage.ActualHeight);
            // The base class disables the tab while _appInfo is null, so a drag only starts when
            // there is an ApplicationInfo to write to.
            _appInfo.SonicMapperPosition = _position;
        }

        /// <summary>
        /// Sets the mouse cursor as aim
        /// </summary>
        void SetCursor_Aim()
        {
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(new Uri("/Resources/Images/CursorSMAim.cur", UriKind.Relative));
            Cursor = new Cursor(info.Stream);
        }

        /// <summary>
        /// Sets the mouse cursor as move
        /// </summary>
        void SetCursor_Move()
        {
            System.Windows.Resources.StreamResourceInfo info = Application.GetResourceStream(new Uri("/Resources/Images/CursorSMMove.cur", UriKind.Relative));
            Cursor = new Cursor(info.Stream);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets the SM thumb position
        /// </summary>
        /// <param name="Position">The SM thumb position</param>
        public void SetSMThumbPosition(SMPosition Position)
        {
            // Replaces only the local object. ApplicationInfo is not changed until the next drag
            // step assigns it.
            _position = Position;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Initializes the SonicMapper background, source and timer
        /// </summary>
        void Initialize()
        {
            //Create a new instance of SonicMapperDisplay module 
            _pGfxClient2 = SonicMapperDisplay.Init(false);

            //Grab the image size
            int imgHeight = (int)FakeScreenImage.Height;
            int imgWidth = (int)FakeScreenImage.Width;
            // Stride is the number of bytes per row. Bgr32 has 32 bits, so (32+7)/8 = 4 bytes per
            // pixel, and a 400-pixel width gives 1600 bytes. imgSize is the height times the
            // stride.
            int imgStride = imgWidth * ((PixelFormats.Bgr32.BitsPerPixel + 7) / 8);
            int imgSize = imgHeight * imgStride;

            //Grab the window handle
            HwndSource source = (HwndSource)PresentationSource.FromVisual(FakeScreenImage);

            //Set targets
            SonicMapperDisplay.SetTarget(_pGfxClient2, source.Handle, IntPtr.Zero, imgWidth, imgHeight);

            //Set background
            try
            {
                // The background is decoded at the image's own width and height so it matches the
                // size passed to SetTarget.
                BitmapImage background = new BitmapImage();
                background.BeginInit();
                background.UriSource = new Uri("pack://application:,,,/Resources/Images/game_preview.png");
                background.DecodePixelWidth = imgWidth;
                background.DecodePixelHeight = imgHeight;
                background.EndInit();

                byte[] pixels = new byte[imgSize];
                int size = System.Runtime.InteropServices.Marshal.SizeOf(pixels[0]) * pixels.Length;
                // The pixels are copied into unmanaged memory for the native call and freed once
                // SetBackground returns. Any exception while loading or copying is dropped, and
                // the module starts without a background.
                IntPtr nativeObject = Marshal.AllocHGlobal(size);
                background.CopyPixels(pixels, imgStride, 0);
                System.Runtime.InteropServices.Marshal.Copy(pixels, 0, nativeObject, size);
                SonicMapperDisplay.SetBackground(_pGfxClient2, nativeObject, imgWidth, imgHeight);
                Marshal.FreeHGlobal(nativeObject); //Release unmanaged memory
            }
            catch (Exception)
            {
            }

            //Start singalHandler
            SonicMapperDisplay.Start(_pGfxClient2);

            //Create the writeable bitmap for display
            _smDisplayImage = new WriteableBitmap(imgWidth, imgHeight, 96, 96, PixelFormats.Bgra32, null);
            // This Bgra32 bitmap is the surface that every timer tick writes into.
            FakeScreenImage.Source = _smDisplayImage;

            //Refresh
            FakeScreenImage.UpdateLayout();
            FakeScreenImage.InvalidateVisual();
            
            //Timer
            _updateSonicMapperDisplayTimer = new DispatcherTimer();
            _updateSonicMapperDisplayTimer.Tick += new EventHandler(updateSonicMapperDisplayTimer_Tick);
            // An 80 ms interval gives about 12.5 refreshes per second.
            _updateSonicMapperDisplayTimer.Interval = new TimeSpan(0, 0, 0, 0, 80);
            _updateSonicMapperDisplayTimer.Start();

            // The shutdown hook makes sure native cleanup also runs if the dispatcher exits before
            // Unloaded fires.
            Dispatcher.ShutdownStarted += new EventHandler(Dispatcher_ShutdownStarted);
            _isInitialized = true;
        }

        /// <summary>
        /// Un-initializes the SonicMapper display and timer
        /// </summary>
        void Uninitialize()
        {
            if (_isInitialized)
            {
                // The timer stops first so that no tick calls into the native module after Stop
                // and Uninit release it.
                _updateSonicMapperDisplayTimer.Stop();
                Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
                SonicMapperDisplay.Stop(_pGfxClient2);
                SonicMapperDisplay.Uninit(_pGfxClient2);
                _isInitialized = false;
                TestToggleButton.Stop();
            }
        }

        #endregion

        #region Events receivers

        /// <summary>
        /// Refreshes the SonicMapper image
        /// </summary>
        void updateSonicMapperDisplayTimer_Tick(object sender, EventArgs e)
        {
            int bufferSize = 0;
            int width = 0;
            int height = 0;
            // The frame is read in two steps: first ask for its byte count, then allocate that
            // many bytes and fetch it. A count of zero means there is no frame, and the tick does
            // nothing.
            SonicMapperDisplay.GetCurrentImageBytes(_pGfxClient2, ref bufferSize);
            if (bufferSize > 0)
            {
                //Resize buffer for current image
                byte[] imageData = new byte[bufferSize];
                int size = Marshal.SizeOf(imageData[0]) * imageData.Length;
                // GetCurrentImage returns the frame's width and height. WritePixels then uses
                // width times 4 bytes as the Bgra32 stride, for example 1600 for a frame 400
                // pixels wide.
                IntPtr nativeObject = Marshal.AllocHGlobal(size);

                //Actually grab image
                SonicMapperDisplay.GetCurrentImage(_pGfxClient2, ref width, ref height, nativeObject);

                //Update image writeable bitmap
                _smDisplayImage.WritePixels(new System.Windows.Int32Rect(0, 0, width, height), nativeObject, bufferSize, width * ((PixelFormats.Bgra32.BitsPerPixel + 7) / 8));

                //Release unmanaged memory
                Marshal.FreeHGlobal(nativeObject);

                FakeScreenImage.Source = _smDisplayImage;
            }
        }

        void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            Uninitialize();
        }

        void BaseTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Initialize runs on Loaded because it needs the HwndSource of the shown image, which
            // exists only once the control sits in a window.
            Initialize();
        }

        void BaseTabControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded releases the native module, and a later Loaded creates a new one.
            Uninitialize();
        }

        void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds a new ApplicationInfo from the static settings object and copies back only
            // the five SonicMapper properties, leaving all other settings as they are.
            ApplicationInfo defaultAppInfo = new ApplicationInfo(ZaldeNix.NahimicSettingsControl.s_NahimicSettings);
            _appInfo.SonicMapperTransparency = defaultAppInfo.SonicMapperTransparency;
            _appInfo.SonicMapperSignalSmoothness = defaultAppInfo.SonicMapperSignalSmoothness;
            _appInfo.SonicMapperSignalTransparency = defaultAppInfo.SonicMapperSignalTransparency;
            _appInfo.SonicMapperPosition = defaultAppInfo.SonicMapperPosition;
            _appInfo.SonicMapperSize = defaultAppInfo.SonicMapperSize;
        }
        #endregion
    }
}
