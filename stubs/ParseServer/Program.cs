// Stand-in for the game's server (Parse): the command that starts it; not the real server.
using System;
using System.Threading;

public static class Program
{
	/// <summary>Arguments: [port (default 8081)] [scores file]; runs until the process is stopped.</summary>
	public static void Main(string[] args)
	{
		int port = args.Length > 0 ? int.Parse(args[0]) : 8081;
		ParseStandInServer server = new ParseStandInServer();
		server.start(port, args.Length > 1 ? args[1] : null);
		Console.WriteLine("Parse stand-in listening on " + server.url);
		Thread.Sleep(Timeout.Infinite);
	}
}
