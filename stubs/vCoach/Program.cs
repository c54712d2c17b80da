// Stand-in for vCoach.exe, the main application that vCoachLaunch starts; it is not part of this
// project. It prints each argument it got on its own line and returns the number of its arguments.
using System;

namespace vCoach
{
	class Program
	{
		static int Main(string[] args)
		{
			foreach (string s in args)
				Console.WriteLine(s);

			return args.Length;
		}
	}
}
