// The Player program: boots the game with the given arguments, then runs one command a line from standard input.
using System;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Console.Write(Host.Boot(args));
			string line;
			while (!Host.Quit && (line = Console.ReadLine()) != null)
			{
				Console.WriteLine("> " + line);
				Console.Write(Host.Run(line));
			}
			if (!Host.Quit) Host.Run("quit");
			return 0;
		}
	}
}
