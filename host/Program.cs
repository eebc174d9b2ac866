// The program that does Unity's part: builds a scene in code, runs frames and feeds input read from standard input.
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		Console.Error.WriteLine("usage: dotnet run --project host -- <Logo|Menu|Region|MapEditor>");
		return 2;
	}
}
