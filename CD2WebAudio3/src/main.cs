/*
 * Entry point that passes command-line arguments unchanged to TheApp.Run.
 */
using System;


using CD2WebAudio3UI;

namespace CD2WebAudio3
{
	public class main 
	{
		/// <summary>
		/// Main thread runs in a single-threaded COM apartment.
		/// </summary>
		[STAThread]
		public static void Main(String[] args)
		{
			TheApp.Run(args);
		}
	}
}
