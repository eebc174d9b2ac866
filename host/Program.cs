// The program that does Unity's part: builds a scene in code, runs frames and feeds input read from standard input.
using System;
using System.Globalization;
using System.IO;

public static class Program
{
	public static int Main(string[] args)
	{
		if (args.Length < 1 || !Scenes.Names.Contains(args[0]))
		{
			Console.Error.WriteLine("usage: dotnet run --project host -- <" + string.Join("|", Scenes.Names) + ">  (input lines on stdin)");
			return 2;
		}
		// Numbers in the input lines are read with a point whatever the machine's language (which the texts follow)
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Runner.Start(Path.Combine(Directory.GetCurrentDirectory(), "Assets"), args[0]);
		Runner.Run(Console.In);
		return 0;
	}
}
