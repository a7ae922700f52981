using System;
using System.IO;
using System.Threading;
using System.Xml;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace TelnoVel.Lotus
{
	/// <summary>
	/// The storage manager
	/// </summary>
	public class StorageManager
	{
		private StorageDevice _storageDevice = null;
        private AutoResetEvent _event = new AutoResetEvent(false);
        private Thread _thread;
        private bool _exit = false;
        private bool _dirty = false;
        private bool _loaded = false;

		/// <summary>
        /// Initialize
        /// </summary>
        public StorageManager()
        {
			_thread = new Thread(ThreadProc);
			_thread.Start();
		}

        /// <summary>
        /// Shut down (must be done before Dispose)
        /// </summary>
        public void Shutdown()
        {
            _exit = true;
            _event.Set();
            _thread.Join();
        }

        /// <summary>
        /// Storage is not allowed in trial mode
        /// </summary>
        public bool IsStorageAllowed
        {
            get { return !Guide.IsTrialMode; }
        }

        /// <summary>
        /// Check if storage device is offered and valid
        /// </summary>
        public bool IsStorageDeviceValid
        {
            get { return (_storageDevice != null) && _storageDevice.IsConnected; }
        }

        /// <summary>
        /// Check if storage has been loaded
        /// </summary>
        public bool IsStorageLoaded
        {
            get { return _loaded; }
        }

        /// <summary>
        /// Select our storage device, we have to do this at the right time so we
        /// don't screw up LCR or XBLA Activation
        /// </summary>
        public void SelectStorageDevice()
        {
            lock (this)
            {
                if (IsStorageAllowed && !IsStorageDeviceValid)
                    Guide.BeginShowStorageDeviceSelector(SelectStorageDeviceCallback, null);
            }
        }

        /// <summary>
        /// Container name for our storage
        /// </summary>
        private string StorageContainerName
        {
            get { return GameMain.Instance.Strings.Get("Title"); }
        }

        /// <summary>
        /// Select storage device, we want this be done at a certain time so we don't
        /// screw up the TCR or XBLA Activation
        /// </summary>
        private void SelectStorageDeviceCallback(IAsyncResult result)
        {
            lock (this)
            {
                _storageDevice = Guide.EndShowStorageDeviceSelector(result);

                // we'll only allow it be loaded once, if they select another device it will be us
                // overwriting that one and not loading from it
                if (IsStorageAllowed && IsStorageDeviceValid && !_loaded)
                {
                    try
                    {
                        // open a storage container
                        using (StorageContainer container = _storageDevice.OpenContainer(StorageContainerName))
                        {
                            // Check to see whether the save exists.
                            string filePath = Path.Combine(container.Path, "savegame.xml");
                            if (File.Exists(filePath))
                            {
                                // Open the file.
                                XmlDocument xmlDocument = new XmlDocument();
                                xmlDocument.Load(filePath);

                                // process...
                                GameMain.Instance.Info.Load(xmlDocument);
                                _loaded = true;
                            }
                        }
                    }
                    catch
                    {
                        // well this could fail I guess, 
                    }
                }
            }
        }

        /// <summary>
        /// Save game info to storage
        /// </summary>
        public void Save()
        {
            _dirty = true;
            _event.Set();
        }

        /// <summary>
        /// This is our thread processing method
        /// </summary>
        private void ThreadProc()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 3 } );

            while (!_exit)
            {
                _event.WaitOne();
                if (!_exit)
                {
                    Thread.Sleep(100);
                    _event.Reset();
                }

                lock (this)
                {
                    if (_dirty && IsStorageAllowed && IsStorageDeviceValid)
                    {
                        try
                        {
                            // open a storage container
                            using (StorageContainer container = _storageDevice.OpenContainer(StorageContainerName))
                            {
                                // Create the file.
                                string filePath = Path.Combine(container.Path, "savegame.xml");

                                // Open the file.
                                XmlDocument xmlDocument = new XmlDocument();

                                // process... a Save called from here on marks the newer data dirty again
                                _dirty = false;
                                GameMain.Instance.Info.Save(xmlDocument);

                                // write it
                                xmlDocument.Save(filePath);
                            }
                        }
                        catch
                        {
                            // well, this could fail...
                            _dirty = true;
                        }
                    }
                }
            }
        }
    }
}
