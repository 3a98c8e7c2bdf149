// Stand-in for the operating system / MAUI platform backend: a console head for the app. It reads
// typed commands from stdin, one a line, until quit or the end of input, and prints what a user
// would see (page texts, alerts, opened addresses and folders, notifications) as it happens.
using EvleLia.Host;

var session = new HostSession(Console.Out);
await session.StartAsync();
while (!session.Ended.IsCompleted)
{
    var read = Task.Run(Console.In.ReadLine);
    if (await Task.WhenAny(read, session.Ended) != read || await read is not { } line)
        break;
    await session.RunAsync(line);
}
// The app's own threads don't keep the host alive, as quitting ends an app's process.
Environment.Exit(0);
