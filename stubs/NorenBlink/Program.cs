// Stand-in for the Noren Blink terminal: serves the add-in's pipe, takes its subscriptions and sends
// the ticks of a CSV file (header: XLLinkItem members; one row a tick) for each subscribed symbol.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using MelleNix;
using NorenPlugin;

string[] lines = File.ReadAllLines(args[0]).Where(line => line.Trim().Length > 0).ToArray();
string[] header = lines[0].Split(',');
var ticks = new List<XLLinkItem>();
foreach (string line in lines.Skip(1))
{
    var tick = new XLLinkItem();
    string[] cells = line.Split(',');
    for (int i = 0; i < header.Length; i++)
    {
        var member = typeof(XLLinkItem).GetProperty(header[i].Trim());
        member.SetValue(tick, Convert.ChangeType(cells[i].Trim(), member.PropertyType, CultureInfo.InvariantCulture));
    }
    ticks.Add(tick);
}
string Key(XLLinkItem tick) => tick.Exchange + "|" + tick.Trading_Symbol;
var known = ticks.Select(Key).Distinct().ToArray();
var subscribed = new HashSet<string>();

using var pipe = new NamedPipeServerStream(LoginHelper.PipeName, PipeDirection.InOut, 1,
    OperatingSystem.IsWindows() ? PipeTransmissionMode.Message : PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
Console.WriteLine("Waiting for the add-in on pipe " + LoginHelper.PipeName);
pipe.WaitForConnection();
Console.WriteLine("Add-in connected");

var reader = new Thread(() =>
{
    var buffer = new byte[2048];
    int count;
    while ((count = pipe.Read(buffer, 0, buffer.Length)) > 0)
    {
        string text = Encoding.UTF8.GetString(buffer, 0, count);
        Console.WriteLine("Request: " + text);
        lock (subscribed)
        {
            foreach (string key in known)
            {
                int at = text.LastIndexOf(key, StringComparison.Ordinal);
                if (at < 0)
                    continue;
                if (at + key.Length < text.Length && text[at + key.Length] == '#')
                    subscribed.Remove(key);
                else
                    subscribed.Add(key);
            }
        }
    }
});
reader.Start();

var sent = new bool[ticks.Count];
while (reader.IsAlive)
{
    int next;
    lock (subscribed)
        next = Enumerable.Range(0, ticks.Count).FirstOrDefault(i => !sent[i] && subscribed.Contains(Key(ticks[i])), -1);
    if (next >= 0)
    {
        sent[next] = true;
        byte[] message = NorenXLStores.ProtoSerialize(ticks[next]);
        pipe.Write(message, 0, message.Length);
        Console.WriteLine("Sent: " + lines[next + 1]);
    }
    Thread.Sleep(500);
}
Console.WriteLine("Add-in disconnected");
