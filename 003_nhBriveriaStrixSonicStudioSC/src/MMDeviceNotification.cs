/*
 * Turns Windows audio endpoint notifications, received through NAudio's notification client
 * interface, into updates of the main window's device lists and views. Each callback queues its
 * work on the main window's dispatcher with BeginInvoke at DataBind priority, so the notifying
 * thread returns at once and the work runs later on the UI thread. Device arrival and removal edit
 * the RenderDevices or CaptureDevices collections, while state, default and property changes call
 * main window handlers. After changing a list, the code queues a second, Send-priority refresh of
 * the matching list box. Exceptions raised inside most of the queued actions are caught and
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace UISonicStudioSC
{
    public class MMDeviceNotification : IMMNotificationClient
    {
        /// <summary>
        /// Main window whose device collections, list boxes and handlers every queued action reads
        /// and changes; those actions run on its dispatcher thread.
        /// </summary>
        private MainWindow _mainWindow;
        public MMDeviceNotification(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// Render changes go to HandleDefaultRenderDeviceChanged and capture changes to
        /// ChooseDefaultDevice; any other flow value is ignored. The role is not forwarded, so
        /// notifications that differ only in role reach the handler in the same way.
        /// </summary>
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // The flow and id are passed as BeginInvoke arguments, so the delegate receives the
            // values as they were when the notification arrived.
            _mainWindow.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, 
                new Action<DataFlow, string>((dvFlow, dvID) =>
                {
                    try
                    {
                        if (dvFlow == DataFlow.Render)
                            _mainWindow.HandleDefaultRenderDeviceChanged(dvID);
                        else if (dvFlow == DataFlow.Capture)
                            _mainWindow.ChooseDefaultDevice(DataFlow.Capture, dvID);
                    }
                    catch 
                    { 
                    }
                }), flow, defaultDeviceId);
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
            _mainWindow.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
                new Action<string>((dvID) =>
                {
                    try
                    {
                        // A new enumerator is created for each notification and disposed before
                        // the action ends.
                        MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                        if (enumerator != null)
                        {
                            MMDevice dv = enumerator.GetDevice(dvID);
                            if (dv != null)
                            {
                                // The list Contains checks below use AudioDevice's own equality,
                                // so duplicate detection depends on how that type compares
                                // devices.
                                AudioDeviceManager.AudioDevice audioDevice = new AudioDeviceManager.AudioDevice(dv);
                                if (audioDevice != null)
                                {
                                    // Records who owns the wrapper: once it is added to a list,
                                    // the list holds it; otherwise it is disposed further down.
                                    bool bAdded = false;
                                    // FilterAudioDevice decides which endpoints the window lists;
                                    // a rejected device is never added and is disposed.
                                    if (_mainWindow.FilterAudioDevice(audioDevice))
                                    {
                                        if (audioDevice.DataFlow == DataFlow.Render)
                                        {
                                            if (!_mainWindow.RenderDevices.Contains(audioDevice))
                                            {
                                                bAdded = true;
                                                _mainWindow.RenderDevices.Add(audioDevice);
                                                // The list box is refreshed in a separate queued
                                                // step at Send priority, after the collection has
                                                // already changed.
                                                _mainWindow.RenderDeviceListBox.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                    new Action(() =>
                                                    {
                                                        _mainWindow.RenderDeviceListBox.Items.Refresh();
                                                    }));
                                            }
                                        }
                                        else
                                        {
                                            if (!_mainWindow.CaptureDevices.Contains(audioDevice))
                                            {
                                                bAdded = true;
                                                _mainWindow.CaptureDevices.Add(audioDevice);
                                                _mainWindow.CaptureDeviceListBox.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                    new Action(() =>
                                                    {
                                                        _mainWindow.CaptureDeviceListBox.Items.Refresh();
                                                    }));
                                            }
                                        }
                                    }

                                    // Covers both a filtered-out device and one already listed, so
                                    // a second arrival of the same device leaves the list
                                    // unchanged.
                                    if (!bAdded)
                                    {
                                        audioDevice.Dispose();
                                        audioDevice = null;
                                    }
                                }
                                dv = null;
                            }
                            enumerator.Dispose();
                            enumerator = null;
                        }
                    }
                    catch 
                    { 
                    }
                }), pwstrDeviceId);
        }

        /// <summary>
        /// Removal builds a temporary wrapper from the id and relies on equality for Remove to find
        /// the listed entry. The temporary wrapper is disposed at the end.
        /// </summary>
        public void OnDeviceRemoved(string deviceId)
        {
            _mainWindow.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
                new Action<string>((dvID) =>
                {
                    try
                    {
                        MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                        if (enumerator != null)
                        {
                            MMDevice dv = enumerator.GetDevice(dvID);
                            if (dv != null)
                            {
                                AudioDeviceManager.AudioDevice audioDevice = new AudioDeviceManager.AudioDevice(dv);
                                if (audioDevice != null)
                                {
                                    if (audioDevice.DataFlow == DataFlow.Render)
                                    {
                                        _mainWindow.RenderDevices.Remove(audioDevice);
                                    }
                                    else
                                    {
                                        _mainWindow.CaptureDevices.Remove(audioDevice);        
                                    }

                                    if (audioDevice != null)
                                    {
                                        // The refresh is always queued through the render list
                                        // box's dispatcher; the flow passed as an argument chooses
                                        // which list box is refreshed.
                                        _mainWindow.RenderDeviceListBox.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                            new Action<DataFlow>((dvFlow) =>
                                            {
                                                if (dvFlow == DataFlow.Render)
                                                    _mainWindow.RenderDeviceListBox.Items.Refresh();
                                                else
                                                    _mainWindow.CaptureDeviceListBox.Items.Refresh();
                                            }),audioDevice.DataFlow);
                                    }

                                    // Only the temporary lookup wrapper is disposed here.
                                    audioDevice.Dispose();
                                    audioDevice = null;
                                }
                                dv = null;
                            }
                            enumerator.Dispose();
                            enumerator = null;
                        }
                    }
                    catch 
                    { 
                    }
                }), deviceId);
        }

        /// <summary>
        /// For render devices, Active adds the device and forces a data update, and NotPresent
        /// removes it; other render states change no data. For capture devices, Active, Unplugged
        /// and Disabled trigger mic/line-in selection and a capture data update; NotPresent does
        /// not.
        /// </summary>
        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            _mainWindow.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
                new Action<string, DeviceState>((dvID, dvState) =>
                {
                    // A null id ends the action before any enumerator is created.
                    if (dvID == null)
                        return;
                    MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
                    if(enumerator != null)
                    {
                        MMDevice dv = enumerator.GetDevice(dvID);
                        if (dv != null)
                        {
                            // bProcess is set as soon as the filter passes. Any tracked device
                            // therefore gets the refresh below, even when its state matches no
                            // branch or a handler throws.
                            bool bProcess = false;
                            try
                            {
                                // This overload of FilterAudioDevice receives the raw MMDevice,
                                // not an AudioDevice wrapper.
                                if (_mainWindow.FilterAudioDevice(dv))
                                {
                                    bProcess = true;
                                    if(dv.DataFlow == DataFlow.Render)
                                    {
                                        if (dvState == DeviceState.Active)
                                        {
                                            _mainWindow.DynamicAddRenderAudioDevice(dvID);
                                            _mainWindow.ForceUpdateRenderAudioDeviceData(dvID);
                                        }
                                        else if (dvState == DeviceState.NotPresent)
                                        {
                                            _mainWindow.DynamicRemoveRenderAudioDevice(dvID);
                                        }
                                    }
                                    else
                                    {
                                        if (
                                            dvState == DeviceState.Active ||
                                            dvState == DeviceState.Unplugged ||
                                            dvState == DeviceState.Disabled
                                           )
                                        {
                                            // A further Send-priority dispatch runs
                                            // SelectMicLineIn before the capture data update, in
                                            // that order.
                                            _mainWindow.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                                new Action(() =>
                                                {
                                                _mainWindow.SelectMicLineIn(dvState);
                                                _mainWindow.UpdateAudioDeviceData(DataFlow.Capture);
                                                }));
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }

                            if(bProcess)
                            {
                                // dv.DataFlow is evaluated when BeginInvoke is called, so the
                                // queued refresh never touches dv after it is disposed below.
                                _mainWindow.RenderDeviceListBox.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                                    new Action<DataFlow>((dvFlow) =>
                                    {
                                        if (dvFlow == DataFlow.Render)
                                            _mainWindow.RenderDeviceListBox.Items.Refresh();
                                        else
                                            _mainWindow.CaptureDeviceListBox.Items.Refresh();
                                        // The second argument is true only when the device went
                                        // NotPresent or Unplugged.
                                        _mainWindow.CheckSupportedDevice(false, dvState == DeviceState.NotPresent || dvState == DeviceState.Unplugged );
                                    }), dv.DataFlow);
                            }
                        }
                        dv?.Dispose();
                        dv = null;
                    }
                    enumerator.Dispose();
                    enumerator = null;
                }), deviceId, newState);
        }

        /// <summary>
        /// Only four property keys are handled. Any other key returns at once on the notifying
        /// thread, and nothing is queued.
        /// </summary>
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            if (
                !key.Equals(PropertyKeys.PKEY_AudioEngine_DeviceFormat) && 
                !key.Equals(PropertyKeys.PKEY_AudioEndpoint_FullRangeSpeakers) &&
                !key.Equals(PropertyKeys.PKEY_LoopbackStateProperty) &&
                !key.Equals(PropertyKeys.PKEY_DeviceInterface_FriendlyName)
                )
                return;

            _mainWindow.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
                new Action<string>((dvID) =>
                {
                    try
                    {
                        // The wrapper is built straight from the id string, with no enumerator
                        // lookup.
                        AudioDeviceManager.AudioDevice audioDevice = new AudioDeviceManager.AudioDevice(dvID);
                        if (audioDevice != null)
                        {
                            // Data is refreshed only for a device that has a FilterName and passes
                            // isProductDevice with a fixed property key (GUID, property id 0).
                            if (audioDevice.FilterName != null && audioDevice.isProductDevice(new PropertyKey(new Guid("833c3b6E-9227-11e4-b4a9-0800200c9a66"), 0)))
                            {
                                _mainWindow.UpdateAudioDeviceData(audioDevice.DataFlow);
                            }
                            audioDevice.Dispose();
                            audioDevice = null;
                        }
                    }
                    catch
                    {
                    }
                }), pwstrDeviceId);
        }

    }
}
