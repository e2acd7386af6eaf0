/*
 * Receives box state and box version notifications through the COM client interface. It keeps the
 * main window so that state changes can be handed to that window's UI thread.
 */
using System;
using StrixBoxConfigCOMLib;

namespace UISonicStudioSC
{
    class StrixRaidModeNotification : IStrixBoxConfigNotificationClient
    {
        private MainWindow _mainWindow;

        public StrixRaidModeNotification(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        #region IStrixBoxConfigNotificationClient 메버

        public void BoxStateChanged(EBoxState EBoxState)
        {
            if (_mainWindow != null)
            {
                // BeginInvoke queues the work on the window's dispatcher at DataBind priority and
                // returns without waiting for it to run.
                _mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
                    {
                    }
                ));
            }
        }

        public void BoxVersionChanged(uint uBoxVersion)
        {
        }

        #endregion
    }
}
