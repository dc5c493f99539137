using System;
using System.Windows.Forms;

using CD2WebAudio3Lib;

namespace CD2WebAudio3UI
{
	public class TheApp
	{
		/// <summary>
		/// Runs the main window. Disposing main_functions on exit deletes the temporary files.
		/// </summary>
		public static void Run(String[] pArgs)
		{
			Application.EnableVisualStyles();
			using (main_functions.Get_Instance())
			{
				Application.Run(new frmMain());
			}
		}
	}
}
