// The start program on the stand-in for the phone: starts the app, prints the page on top, then
// prints alerts, opened URLs and dialled numbers as they come. An empty line prints the page on top
// again; the program ends with its standard input.
using System;
using System.Threading;
using TorbeRo.Host;

// The web services are reached through this address, as through an HTTP proxy.
Phone.Init(Environment.GetEnvironmentVariable("SERVICES_PROXY") ?? "http://localhost:5080");
var app = await Phone.Start();
Thread.Sleep(2000);
PrintTop();
while (Console.ReadLine() != null)
    PrintTop();

void PrintTop() => Console.WriteLine(MainThread.Invoke(() => string.Join(Environment.NewLine, Screen.Texts(Screen.Top(app)))).Result);
