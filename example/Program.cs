// Does the host's part; README.md tells its arguments and input.
using System;
using System.Globalization;
using Plugin;
using StandInHost;

var host = new FrontHost(args);
var entryPoint = new EntryPoint();
string line;
while ((line = Console.ReadLine()) != null)
{
    // The two extra separators keep parts[2] and parts[3] present: "Site;<time>" gives an empty
    // fourth field and so no items.
    var parts = (line + ";;").Split(';');
    host.AddOrder(parts[0], DateTime.ParseExact(parts[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
        parts[2].Split(',', StringSplitOptions.RemoveEmptyEntries), parts[3].Split(',', StringSplitOptions.RemoveEmptyEntries));
}

// Gives the plug-in's reactions to the new orders a quiet second to finish.
host.WaitIdle(TimeSpan.FromSeconds(1));
foreach (var order in host.GetOrders())
{
    Console.WriteLine($"Order {order.Number} from {order.OriginName}, due {order.ExpectedDeliverTime:dd.MM HH:mm}");
    order.Items.ForEach(item => Console.WriteLine($"  {item.Name}: {item.Comment ?? "(no comment)"}"));
}

// Stopping before printing puts the stop message into the log shown below.
entryPoint.Dispose();
Console.WriteLine("Host log:");
Console.WriteLine(string.Join(Environment.NewLine, host.LogLines));
