// Stand-in for obs-websocket-dotnet (OBSWebsocketDotNet), the client of the OBS Studio program,
// which is not here: a plain stand-in of OBS that connects at once and keeps, per instance, the
// stream service settings and whether the stream is active. As the OBS of this device, it prints
// its connection and where it starts streaming and when it stops.
using System;
using OBSWebsocketDotNet.Types;
using UnityEngine;
using UnityPlugins;

namespace OBSWebsocketDotNet
{
    public class OBSWebsocket
    {
        private StreamingService service = new StreamingService { Settings = new StreamingServiceSettings() };
        private bool streaming;
        private string url;

        /// <summary>Raised on Unity's main thread once a connection is made.</summary>
        public event EventHandler Connected;

        public bool IsConnected { get; private set; }

        public void ConnectAsync(string url, string password)
        {
            MainThread.Ensure();
            this.url = url;
            MainThread.Post(() =>
            {
                IsConnected = true;
                Debug.Log("OBS " + url + " connected");
                Connected?.Invoke(this, EventArgs.Empty);
            });
        }

        public void StartStream()
        {
            streaming = true;
            Debug.Log("OBS " + url + " streams to " + service.Settings.Server + " key " + service.Settings.Key);
        }

        public void StopStream()
        {
            streaming = false;
            Debug.Log("OBS " + url + " stops streaming");
        }

        public OutputStatus GetStreamStatus()
        {
            return new OutputStatus { IsActive = streaming };
        }

        /// <summary>A copy, as a reply from OBS would be: changes count once they are set back.</summary>
        public StreamingService GetStreamServiceSettings()
        {
            return new StreamingService
            {
                Settings = new StreamingServiceSettings { Server = service.Settings.Server, Key = service.Settings.Key }
            };
        }

        public void SetStreamServiceSettings(StreamingService service)
        {
            this.service = service;
        }
    }
}
