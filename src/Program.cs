/*
 * Runs a ModStudioUI window built from the command-line arguments.
 */
using System;
using System.Windows.Forms;

namespace IxleVel
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(new ModStudioUI(args));
		}
	}
}
