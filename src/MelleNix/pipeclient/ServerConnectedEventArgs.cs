/*
 * Event data giving the client id involved when the connection to the server is made.
 */
using System;

namespace MelleNix.pipeclient
{
    public class ServerConnectedEventArgs : EventArgs
    {
        private string _clientId;

        #region Properties

        public string ClientId
        {
            get => _clientId;
            set => _clientId = value;
        }

        #endregion
    }
}
