/*
 * Event data carrying one received pipe message as raw bytes; PipeClient fills it with the whole
 * accumulated message.
 */
using System;

namespace MelleNix.pipeclient
{
    public class ClientMessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Received message
        /// </summary>
        private byte[] _message;

        #region Properties

        public byte[] Message
        {
            get => _message;
            set => _message = value;
        }

        #endregion
    }
}
