using System;
using System.Windows.Forms;
using System.IO;

using Yeti.Lame;
using Id3Lib;
using Ripper;

namespace CD2WebAudio3Lib
{
	public class mp3_creator
	{
		public bool Cancel;

		public bool Create_MP3(String pWaveFileName, String pOutputFileName, uint pBitRate, String pAuthor, String pTitle, String pCopyright, int pMilliseconds)
		{
			// An existing output file is kept by renaming it with a 14-digit timestamp suffix.
			if (File.Exists(pOutputFileName))
			{
				File.Move(pOutputFileName, pOutputFileName + @"." + DateTime.Now.ToString("yyyyMMddHHmmss"));
			}

			string waveFileName = pWaveFileName;
			// Paths containing spaces or backslashes are quoted so each stays a single command-line
			// argument, backslashes included.
			if (waveFileName.Contains(" ") || waveFileName.Contains("\\"))
			{
				waveFileName = "\"" + waveFileName + "\"";
			}

			string outputFileName = pOutputFileName;
			if (outputFileName.Contains(" ") || outputFileName.Contains("\\"))
			{
				outputFileName = "\"" + outputFileName + "\"";
			}

			string filePath = AppPath + "lame.exe";
			string bitrate = String.Format("-b {0}", pBitRate);

			System.Diagnostics.Process process = new System.Diagnostics.Process();
			process.StartInfo = new System.Diagnostics.ProcessStartInfo();
			process.StartInfo.FileName = filePath;
			// For a bit rate of 128 the arguments look like -b 128 "C:\in.wav" "C:\out.mp3".
			process.StartInfo.Arguments = String.Format("{0} {1} {2}", bitrate, waveFileName, outputFileName);
			process.Start();
			// Blocks until the encoder exits; its exit code decides both the tagging and the
			// return value.
			process.WaitForExit();
			int result = process.ExitCode;			
			process.Dispose();

			// Write ID3V2 tags in front of the encoded audio:
			if (result == 0)
			{
				// The encoded audio is read fully into memory before the file is recreated,
				// because FileMode.Create empties it.
				byte[] audio = File.ReadAllBytes(pOutputFileName);
				using (FileStream outFile = new FileStream(pOutputFileName, FileMode.Create))
				{
					FrameManager.Serialize(create_ID3v2_Tags(pAuthor, pTitle, pCopyright, pMilliseconds), outFile);
					outFile.Write(audio, 0, audio.Length);
				}
			}

			return (result == 0);
		}

		FrameModel create_ID3v2_Tags(String pAuthor, String pTitle, String pCopyright, int pMilliseconds)
		{
			FrameModel tags = new FrameModel();

			FrameText frame = new FrameText("TPE1");
			tags.Frames.Add(frame);
			frame.Text = pAuthor;
			frame = new FrameText("TIT2");
			tags.Frames.Add(frame);
			frame.Text = pTitle;
			frame = new FrameText("TCOP");
			tags.Frames.Add(frame);
			frame.Text = pCopyright;
			frame = new FrameText("TLEN");
			tags.Frames.Add(frame);
			frame.Text = pMilliseconds.ToString();

			return tags;
		}

		public static String Get_Lame_Version()
		{
			BE_VERSION ver = new BE_VERSION();
			Lame_encDll.beVersion(ver);

			String returnVal ="   LAME version:  ";
			returnVal += ver.byMajorVersion.ToString() + "." + ver.byMinorVersion.ToString() + "\r\n";
			returnVal += "   LAME dll version:  ";
			returnVal += ver.byDLLMajorVersion.ToString() + "." + ver.byDLLMinorVersion.ToString() + "\r\n";
			return returnVal;
		}

		String AppPath
		{
			get
			{
				String returnVal = Application.ExecutablePath;
				// Keeps the executable's folder with its trailing backslash, so "C:\App\run.exe"
				// gives "C:\App\" and a file name can be appended directly.
				returnVal = returnVal.Substring(0, returnVal.LastIndexOf(@"\") + 1);

				return returnVal;
			}
		}
	}
}
