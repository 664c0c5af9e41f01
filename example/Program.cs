// The host's part: loads the plug-in and plays a small level, one typed command a line.
var host = new Example.Host();
Console.WriteLine("Level loaded. Commands: press, click, set, wait, hurt, drop, leave, show, quit.");
while (!host.Quit && Console.ReadLine() is { } line)
    Console.WriteLine(host.Run(line));
if (!host.Quit) host.Run("quit");
