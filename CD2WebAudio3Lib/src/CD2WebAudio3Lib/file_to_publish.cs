/*
 * Uploads one local file to an FTP folder and resumes after failures. Publish first resolves the
 * server address through resolve_ftp. It then lists the remote folder with file_Exists, and if a
 * file of the same name is there, rename_File moves it aside. Only after that does it call
 * try_To_Send in a retry loop. file_Exists records whether the listing worked in
 * m_RetryFileExists, and Publish reads that value to decide whether to go on. After a failed send,
 * get_File_Length reports the remote file's size, which becomes the offset for an append, so a
 * later attempt continues instead of starting over. Progress goes out through the FTPProgress
 * event, and Application.DoEvents lets the window process messages during the blocking calls.
 */
using System;
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace CD2WebAudio3Lib
{
	public class file_to_publish
	{
		public event FTPProgressHandler FTPProgress;

		String m_Description = String.Empty;
		String m_FullPath = String.Empty;
		String m_URL = String.Empty;
		String m_Username = String.Empty;
		String m_Password = String.Empty;
        String m_Port = String.Empty;
        /// <summary>
        /// Publish makes at most this many send attempts.
        /// </summary>
        int m_TotalAttempts = 11;
		int m_CurrentAttempt = 0;
		/// <summary>
		/// Starts at 1 so the existence check runs at least once; file_Exists sets it to 0 after a
		/// successful listing and adds 1 after each failed one.
		/// </summary>
		int m_RetryFileExists = 1;
		bool m_Finished = false;

		public file_to_publish(String pDescription, String pFullPath, String pURL, String pUsername, String pPassword, String pPort)
		{
			m_Description =		pDescription;		
			m_FullPath =		pFullPath;		
			m_URL =				pURL;				
			m_Username =		pUsername;		
			m_Password =		pPassword;
            m_Port =            pPort;
		}

		public bool Publish()
		{
            FTPProgress(this, 0 , "Resolving FTP server . . .");
			m_URL = resolve_ftp.Resolve_FTP_Address(m_URL, m_Username, m_Password, m_Port);

			// file_Exists runs before the && test, so the test sees the value it has just set, and
			// a file is renamed only when the listing worked. The loop ends on the first good
			// listing (0), or when nine failed listings raise the count from 1 to 10.
			while (m_RetryFileExists > 0 && m_RetryFileExists < 10)
			{
				if (file_Exists() && m_RetryFileExists == 0)
				{
					rename_File();
				}
			}
			// Without a listing, an older file of the same name could be overwritten.
			if (m_RetryFileExists > 0)
				return false;

			// Byte offset to resume from; 0 means upload from the start.
			long previousAmt = 0;
			while (!m_Finished && m_CurrentAttempt < m_TotalAttempts)
			{
				bool sent = false;
				try
				{
					sent = try_To_Send(previousAmt);
				}
				catch
				{
					// A send that fails part way counts as a failed attempt.
				}
				if (sent)
					m_Finished = true;
				else
				{
					// After a failure, pause 5 s and then ask the server how much arrived, so the
					// next attempt appends from there; if the remote file is gone, the next
					// attempt starts over.
					Wait(5);
					m_CurrentAttempt++;
					if (file_Exists())
					{
						previousAmt = get_File_Length();
					}
					else
						previousAmt = 0;
				}
			}

			return m_Finished;
		}
		
		public String Description
		{
			get	{return m_Description;}
		}

		/// <summary>
		/// Sends the file from pStartAt in 2048-byte blocks and returns true when the last byte has
		/// been written. For example, a 5000-byte file sent from 0 goes out as 2048, 2048 and 904
		/// bytes, reporting 40, 81 and 100 percent. A start equal to the file length writes nothing
		/// and returns true.
		/// </summary>
		bool try_To_Send(long pStartAt)
		{
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(build_URL()));
			// A fresh upload replaces the remote file; a resume appends to what is already there.
			if (pStartAt == 0)
				request.Method = WebRequestMethods.Ftp.UploadFile;
			else
				request.Method = WebRequestMethods.Ftp.AppendFile;

			FileInfo theData = new FileInfo(m_FullPath);
			byte[] fileContents;
			// The whole local file is read into memory, and its length becomes the request's
			// ContentLength.
			using (FileStream fileStream = new FileStream(m_FullPath, FileMode.Open))
			{
				BinaryReader reader = new BinaryReader(fileStream);
				fileContents = reader.ReadBytes((int)theData.Length);
				fileStream.Close();
			}
			Application.DoEvents();
			request.ContentLength = fileContents.Length;
			request.Credentials = new NetworkCredential(m_Username, m_Password);
			request.KeepAlive = false;
			request.UseBinary = true;
			int startAt = (int)pStartAt;
			int sendAmt = 2048;

			if (startAt + sendAmt > fileContents.Length)
				sendAmt = fileContents.Length - startAt;

			// Stays empty on the first attempt, so the progress text is blank then.
			String retryString = String.Empty;
			if (m_CurrentAttempt > 0)
			{
				retryString = "Retry #" + m_CurrentAttempt.ToString() + " for file " + theData.Name + " . . .";
			}
			
			try
			{	
				using (Stream requestStream = request.GetRequestStream())
				{
					while (startAt < fileContents.Length)
					{					
						requestStream.Write(fileContents, startAt, sendAmt);
						Application.DoEvents();
						FTPProgress(this, ((startAt + sendAmt) * 100L) / fileContents.Length, retryString);
						Application.DoEvents();
						startAt += sendAmt;

						if (startAt + sendAmt > fileContents.Length)
							sendAmt = fileContents.Length - startAt;
					}
					requestStream.Close();
				}
			}
			finally
			{ 
				Application.DoEvents();
				// Getting the response completes the FTP command; an error reply from the server
				// is raised here, even after a write has failed.
				using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
				{
					Application.DoEvents();
				}
			}

			return (startAt == fileContents.Length);
		}

		String build_URL()
		{
			String returnVal = ftp_Path();
			returnVal += ftp_File_Name();
			return returnVal;
		}

		/// <summary>
		/// Asks the server for the remote file's size in bytes, which FtpWebResponse reports as
		/// ContentLength for this method. Errors propagate to Publish.
		/// </summary>
		long get_File_Length()
		{
			long returnVal = 0;

			FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(build_URL()));
			request.Credentials = new NetworkCredential(m_Username, m_Password);
			request.UseBinary = true;
			request.KeepAlive = false;
			request.Method = WebRequestMethods.Ftp.GetFileSize;

			using (WebResponse response = request.GetResponse())
			{				
				using (Stream responseStream = response.GetResponseStream())
				{
					returnVal = response.ContentLength;
					responseStream.Close();
				}
				response.Close();
			}

			return returnVal;
		}

		/// <summary>
		/// Lists the remote folder and compares each entry with the local file name, ignoring case.
		/// It also sets m_RetryFileExists: 0 after a listing, or one more after any exception, in
		/// which case it returns false.
		/// </summary>
		bool file_Exists()
		{
			String OneFile = ftp_File_Name().ToLower();
			bool returnVal = false;

			try
			{
				FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(ftp_Path()));
				request.Credentials = new NetworkCredential(m_Username, m_Password);
				request.UseBinary = true;
				request.KeepAlive = false;
				request.Method = WebRequestMethods.Ftp.ListDirectory;

				using (WebResponse response = request.GetResponse())
				{
					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						String entry = reader.ReadLine();
						while (entry != null)
						{
							if (entry.ToLower() == OneFile)
								returnVal = true;

							entry = reader.ReadLine();
						}

						reader.Close();
					}

					response.Close();
				}

				m_RetryFileExists = 0;
			}
			catch
			{
				m_RetryFileExists++;
			}

			return returnVal;
		}

		String ftp_Path()
		{
			String returnString = m_URL;

			if (!returnString.ToLower().StartsWith("ftp:"))
				returnString = @"ftp://" + returnString;

			if (!returnString.EndsWith(@"/"))
				returnString = returnString + @"/";

			return returnString;
		}

		String ftp_File_Name()
		{
			FileInfo fileInfo = new FileInfo(m_FullPath);
			return fileInfo.Name;
		}

		/// <summary>
		/// Moves the remote file aside by adding a dot and a 14-digit local timestamp, from year to
		/// second, to its name, so the upload does not overwrite it.
		/// </summary>
		void rename_File()
		{
			FtpWebRequest request = (FtpWebRequest)WebRequest.Create(new Uri(build_URL()));
			request.Credentials = new NetworkCredential(m_Username, m_Password);
			request.Method = WebRequestMethods.Ftp.Rename;
			request.RenameTo = ftp_File_Name() + String.Format(".{0}", DateTime.Now.ToString("yyyyMMddHHmmss"));
			request.UseBinary = true;
			request.KeepAlive = false;
			FtpWebResponse response = (FtpWebResponse)request.GetResponse();
			System.IO.Stream respStr = response.GetResponseStream();
			respStr.Close();
			response.Close();
		}

		/// <summary>
		/// Busy-waits while pumping window messages, so the form keeps responding during the pause.
		/// </summary>
		void Wait(int pSeconds)
		{
			DateTime startTime = DateTime.Now;
			while (startTime.AddMilliseconds(pSeconds * 1000) > DateTime.Now)
			{
				Application.DoEvents();
			}
		}	
	}
}
