using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace UnityWinNotify
{
    /// <summary>
    /// The helper's window: it runs the local websocket server on 127.0.0.1 and shows whether the
    /// studio is connected.
    /// </summary>
    public class MainForm : Form
    {
        private readonly int port;
        private readonly Label statusLabel;
        internal ConnectManager connectManager;

        public MainForm(int port)        {
            this.port = port;
            Text = "UnityWinNotify";
            ClientSize = new Size(360, 80);
            statusLabel = new Label();
            statusLabel.Dock = DockStyle.Fill;
            statusLabel.TextAlign = ContentAlignment.MiddleCenter;
            statusLabel.Text = "Studio not connected, listening on 127.0.0.1:" + port;
            Controls.Add(statusLabel);
        }

        /// <summary>
        /// Starts listening once the window exists, so that a connecting client can be shown.
        /// </summary>
        protected override void OnLoad(EventArgs e)        {
            connectManager = new ConnectManager(new IPEndPoint(IPAddress.Loopback, port), this);
            connectManager.start();
            base.OnLoad(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)        {
            connectManager.stop();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Called from the accepting thread.
        /// </summary>
        internal void showConnected(string client)        {
            BeginInvoke(new Action(() => statusLabel.Text = "Studio connected: " + client));
        }
    }
}
