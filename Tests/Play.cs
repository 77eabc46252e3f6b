// Runs the Player as a user would: a separate process fed commands on stdin, against the settings server stand-in.
using System.Diagnostics;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	public static readonly string Root = FindRoot();
	static readonly string PlayerDll = Path.Combine(AppContext.BaseDirectory, "Player.dll");
	static Process server;

	static string FindRoot()
	{
		var d = new DirectoryInfo(AppContext.BaseDirectory);
		while (!File.Exists(Path.Combine(d.FullName, "Game.csproj"))) d = d.Parent;
		return d.FullName;
	}

	/// Starts the settings server stand-in (python3 -m http.server over stubs/server) unless one answers already.
	public static void Server()
	{
		if (server != null || PortOpen()) return;
		server = Process.Start(new ProcessStartInfo("python3", "-m http.server 8765 --bind 127.0.0.1")
			{ WorkingDirectory = Path.Combine(Root, "stubs", "server"), RedirectStandardOutput = true, RedirectStandardError = true });
		AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { server.Kill(); } catch { } };
		for (int i = 0; i < 100 && !PortOpen(); i++) Thread.Sleep(50);
	}

	static bool PortOpen()
	{
		try { using var c = new TcpClient(); c.Connect("127.0.0.1", 8765); return true; } catch { return false; }
	}

	public static string NewData() => Directory.CreateTempSubdirectory("player").FullName;

	/// Runs the Player with these arguments and commands; returns all it printed. data keeps saved progress between runs.
	public static string Run(string args, string commands, string data = null, string lang = "en_US.UTF-8", bool server = true)
	{
		if (server) Server();
		var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = AppContext.BaseDirectory };
		psi.ArgumentList.Add(PlayerDll);
		foreach (var a in Split(args)) psi.ArgumentList.Add(a);
		psi.Environment["PLAYER_DATA"] = data ?? NewData();
		psi.Environment["LANG"] = lang;
		psi.Environment["LC_ALL"] = lang;
		using var p = Process.Start(psi);
		var err = p.StandardError.ReadToEndAsync();
		p.StandardInput.Write(commands.Replace(";", "\n") + "\nquit\n");
		p.StandardInput.Close();
		var output = p.StandardOutput.ReadToEnd();
		p.WaitForExit();
		return output + err.Result;
	}

	static IEnumerable<string> Split(string args) => string.IsNullOrWhiteSpace(args) ? [] : args.Split(' ', StringSplitOptions.RemoveEmptyEntries);

	/// The part of a transcript after the last echo of a command.
	public static string After(string output, string command) => output.Substring(output.LastIndexOf("> " + command));
}
