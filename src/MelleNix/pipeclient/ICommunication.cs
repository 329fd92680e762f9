/*
 * Contracts for a communication endpoint: Start and Stop for its lifetime, and for clients a
 * string send that completes with a TaskResult, plus events for received messages, connection and
 * disconnection.
 */
using System;
using System.Threading.Tasks;

namespace MelleNix.pipeclient
{
    public interface ICommunication
    {
        void Start();

        void Stop();
    }

    public interface ICommunicationClient : ICommunication
    {
        Task<TaskResult> SendMessage(string message);

        event EventHandler<ClientMessageReceivedEventArgs>? ClientMessageReceivedEvent;

        event EventHandler<ServerConnectedEventArgs>? ServerConnectedEvent;

        event EventHandler<ServerDisconnectedEventArgs>? ServerDisconnectedEvent;
    }
}
