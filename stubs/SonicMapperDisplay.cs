// Stands in for SonicMapperDisplay, Sonic Radar's native radar renderer: clients that keep
// what they are told and, once started, give frames of the target's size made from the background.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace PellaRen
{
    public static class SonicMapperDisplay
    {
        private class Client
        {
            public int Width, Height;
            public byte[] Background = new byte[0];
            public bool Started;
            public float Opacity = 1, BarOpacity = 1, Size, X, Y;
            public string Application;
        }

        private static readonly Dictionary<IntPtr, Client> _clients = new Dictionary<IntPtr, Client>();
        private static readonly HashSet<IntPtr> _capturing = new HashSet<IntPtr>();
        private static int _lastHandle;

        private static Client Get(IntPtr client)
        {
            lock (_clients)
            {
                Client c;
                _clients.TryGetValue(client, out c);
                return c ?? new Client();
            }
        }

        public static IntPtr Init(bool bMain)
        {
            lock (_clients)
            {
                IntPtr handle = (IntPtr)(++_lastHandle);
                _clients[handle] = new Client();
                return handle;
            }
        }

        public static void Uninit(IntPtr client)
        {
            lock (_clients)
            {
                _clients.Remove(client);
            }
        }

        public static void SetTarget(IntPtr client, IntPtr hWnd, IntPtr hDevice, int width, int height)
        {
            Client c = Get(client);
            c.Width = width;
            c.Height = height;
        }

        public static void SetBackground(IntPtr client, IntPtr buffer, int width, int height)
        {
            byte[] background = new byte[width * height * 4];
            Marshal.Copy(buffer, background, 0, background.Length);
            Get(client).Background = background;
        }

        public static void Start(IntPtr client)
        {
            Get(client).Started = true;
        }

        // Stopping a client also ends its pending shortcut capture (the capture thread must not outlive the window).
        public static void Stop(IntPtr client)
        {
            Get(client).Started = false;
            CaptureShortcutCancel(client);
        }

        public static void GetCurrentImageBytes(IntPtr client, ref int size)
        {
            Client c = Get(client);
            size = c.Started ? c.Width * c.Height * 4 : 0;
        }

        public static void GetCurrentImage(IntPtr client, ref int width, ref int height, IntPtr image)
        {
            Client c = Get(client);
            width = c.Width;
            height = c.Height;
            byte[] frame = new byte[width * height * 4];
            Array.Copy(c.Background, frame, Math.Min(c.Background.Length, frame.Length));
            Marshal.Copy(frame, 0, image, frame.Length);
        }

        public static void SetOpacity(IntPtr client, float opacity)
        {
            Get(client).Opacity = opacity;
        }

        public static void SetBarOpacity(IntPtr client, float opacity)
        {
            Get(client).BarOpacity = opacity;
        }

        public static void SetSize(IntPtr client, float size)
        {
            Get(client).Size = size;
        }

        public static void SetPosition(IntPtr client, float x, float y)
        {
            Client c = Get(client);
            c.X = x;
            c.Y = y;
        }

        public static void ApplicationSelected(IntPtr client, string fullPath)
        {
            Get(client).Application = fullPath;
        }

        // No keyboard hook here: waits until the capture is cancelled, then reports no key.
        public static void CaptureShortcut(IntPtr client, int action, out int ctrl, out int key)
        {
            lock (_capturing)
            {
                _capturing.Add(client);
                while (_capturing.Contains(client))
                {
                    Monitor.Wait(_capturing);
                }
            }
            ctrl = 0;
            key = 0;
        }

        public static void CaptureShortcutCancel(IntPtr client)
        {
            lock (_capturing)
            {
                _capturing.Remove(client);
                Monitor.PulseAll(_capturing);
            }
        }
    }
}
