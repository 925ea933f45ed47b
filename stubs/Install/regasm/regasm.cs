// Stand-in for the .NET Framework's regasm.exe, which the installer starts from the runtime's folder
// to register the translator (CALLEMEX) for COM. There is no COM here: it only checks that the assembly exists.
using System;
using System.IO;

static class Program
{
	static int Main(string[] args)
	{
		if (args.Length == 0 || !File.Exists(args[0]))
		{
			Console.Error.WriteLine("RegAsm : error RA0000 : Unable to locate input assembly");
			return 100;
		}
		Console.WriteLine("Types registered successfully");
		return 0;
	}
}
