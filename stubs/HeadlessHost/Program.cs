// Stand-in for the launcher's desktop head: starts the launcher on the headless platform, prints
// the page it shows, and runs until the launcher closes itself (or the user ends it with Ctrl+C).
using System;
using System.Threading;
using HeadlessHost;

HeadlessPlatform.Init();
Launcher.App app;
lock (HeadlessPlatform.MainThread)
    app = new Launcher.App();
Console.WriteLine("Showing " + (app.MainPage?.GetType().Name ?? "no page"));
Thread.Sleep(Timeout.Infinite);
