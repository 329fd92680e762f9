// Does Excel's part for the add-in: starts MelleNix.Connect as an RTD server, connects one topic for each
// KEY FIELD pair on the command line, prints what RefreshData returns, then closes as Excel does.
using System;
using System.Collections.Generic;
using System.Threading;
using MelleNix;

var connect = new Connect();
var topics = new Dictionary<int, string>();
connect.ServerStart(new UpdateEvent(connect, topics));
for (int i = 0; i + 1 < args.Length; i += 2)
{
    int topicId = topics.Count + 1;
    Array strings = new[] { args[i], args[i + 1] };
    bool newValues = true;
    lock (topics)
        topics[topicId] = args[i] + " " + args[i + 1];
    Console.WriteLine($"ConnectData {topicId} {topics[topicId]}: {connect.ConnectData(topicId, ref strings, ref newValues)}");
}
Thread.Sleep(5000);
foreach (int topicId in topics.Keys)
    connect.DisconnectData(topicId);
connect.ServerTerminate();
Thread.Sleep(500);

class UpdateEvent : IRTDUpdateEvent
{
    private readonly Connect connect;
    private readonly Dictionary<int, string> topics;

    public UpdateEvent(Connect connect, Dictionary<int, string> topics)
    {
        this.connect = connect;
        this.topics = topics;
    }

    public int HeartbeatInterval { get; set; }

    public void UpdateNotify()
    {
        int count = 0;
        var values = (object[,])connect.RefreshData(ref count);
        lock (topics)
            for (int i = 0; i < count; i++)
                Console.WriteLine($"Topic {values[0, i]} {topics[(int)values[0, i]]} = {values[1, i]}");
    }

    public void Disconnect()
    {
    }
}
