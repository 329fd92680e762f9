/*
 * Event data carrying one information string, set at construction and exposed read-only.
 */
using MelleNix.pipeclient;
using System;

namespace MelleNix
{
    public class RtdServerEventArgs : EventArgs
    {
        private readonly String information;

        public RtdServerEventArgs(String information)
        {
            this.information = information;
        }

        public String Information { get { return this.information; } }
    }
}
