// Stands in for SonicMapperDisplay, Sonic Radar's native radar renderer: clients that keep
// what they are told and, once started, give frames of the target's size made from the background; hotkeys
// are captured from the keyboard.
using System;
using System.Collections.Generic;
using System.Linq;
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

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int vKey);

        private static bool IsDown(int vKey)
        {
            return (GetAsyncKeyState(vKey) & 0x8000) != 0;
        }

        // Ctrl, Shift and Alt, which go with a key instead of being one
        private static readonly int[] _modifiers = { 0x11, 0x10, 0x12 };
        // The keys a shortcut may end on: from Backspace (below are the mouse buttons), without the modifiers and their left and right forms
        private static readonly int[] _keys = Enumerable.Range(0x08, 0xF8).Except(_modifiers).Except(Enumerable.Range(0xA0, 6)).ToArray();

        // Watches the keyboard until a key is newly pressed, or the capture is cancelled (key 0). The key is packed as
        // ShortKeyConverter reads it: its virtual key in the low byte, then those of the modifiers held, one a byte.
        public static void CaptureShortcut(IntPtr client, int action, out int ctrl, out int key)
        {
            key = 0;
            HashSet<int> held = new HashSet<int>(_keys.Where(IsDown));
            lock (_capturing)
            {
                _capturing.Add(client);
                while (key == 0)
                {
                    Monitor.Wait(_capturing, 10);
                    if (!_capturing.Contains(client))
                    {
                        break;
                    }
                    foreach (int vKey in _keys)
                    {
                        if (!IsDown(vKey))
                        {
                            held.Remove(vKey);
                        }
                        else if (held.Add(vKey))
                        {
                            key = vKey;
                            break;
                        }
                    }
                }
                _capturing.Remove(client);
            }
            int shift = 8;
            foreach (int modifier in _modifiers)
            {
                if (key != 0 && IsDown(modifier))
                {
                    key |= modifier << shift;
                    shift += 8;
                }
            }
            ctrl = key >> 8;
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
