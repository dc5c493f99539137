/*
 * Builds the one window by placing every control by hand, fills it from main_settings on
 * construction, and writes it back when the window closes and at the start of each Go. A
 * one-second timer asks main_functions.Load_Tracks about the selected drive and replaces the track
 * list only when the disc changes. Go stops that timer and calls run_Steps on the UI thread.
 * run_Steps either rips the checked tracks into a temporary wave with wave_class or takes the
 * chosen audio file. It then encodes with mp3_creator, sends by FTP with file_to_publish, and
 * posts the sermon through newsermon. Only a run_Steps that returns true lets the close and
 * shut-down options act.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using CD2WebAudio3.info.fenterio.www;
using CD2WebAudio3Lib;

namespace CD2WebAudio3UI
{
	/// <summary>
	/// The main window. Go runs the checked steps in turn: rip the checked tracks (or take the
	/// audio file), create the MP3, send it by FTP and publish the sermon. Every option is kept in
	/// main_settings.
	/// </summary>
	public class frmMain : Form
	{
		/// <summary>
		/// Separates the names kept in PresetAuthors and PresetSuffixes.
		/// </summary>
		const char m_PresetSeparator = ';';

		main_settings m_Settings = new main_settings();
		main_functions m_Functions = main_functions.Get_Instance();
		/// <summary>
		/// Kept as a field so cancel_Click can set Cancel on the latest rip; it stays null until
		/// the first rip starts.
		/// </summary>
		wave_class m_Wave;

		ComboBox m_Drive = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		ListView m_Tracks = new ListView { View = View.Details, CheckBoxes = true, FullRowSelect = true };
		CheckBox m_UseAudioFile = new CheckBox { Text = "Use audio file" };
		TextBox m_AudioFile = new TextBox();
		CheckBox m_CreateMP3 = new CheckBox { Text = "Create MP3" };
		ComboBox m_BitRate = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		TextBox m_Copyright = new TextBox();
		TextBox m_OutputFolder = new TextBox();
		DateTimePicker m_Date = new DateTimePicker();
		ComboBox m_Author = new ComboBox();
		ComboBox m_Suffix = new ComboBox();
		TextBox m_Title = new TextBox();
		TextBox m_Passage = new TextBox();
		CheckBox m_PublishFiles = new CheckBox { Text = "Publish files" };
		CheckBox m_PublishMP3 = new CheckBox { Text = "Publish MP3" };
		TextBox m_Url = new TextBox();
		TextBox m_Port = new TextBox();
		TextBox m_Username = new TextBox();
		TextBox m_Password = new TextBox { UseSystemPasswordChar = true };
		CheckBox m_PublishSermon = new CheckBox { Text = "Publish sermon" };
		TextBox m_SermonUrl = new TextBox();
		CheckBox m_CloseWhenFinished = new CheckBox { Text = "Close when finished" };
		CheckBox m_ShutDownWhenFinished = new CheckBox { Text = "Shut down when finished" };
		Button m_Go = new Button { Text = "Go" };
		ProgressBar m_Progress = new ProgressBar();
		Label m_Status = new Label { BorderStyle = BorderStyle.Fixed3D, TextAlign = ContentAlignment.MiddleLeft };
		/// <summary>
		/// Ticks every 1000 ms while started; go_Click stops it for the length of a run.
		/// </summary>
		Timer m_Poll = new Timer { Interval = 1000 };

		public frmMain()
		{
			Text = "CD2WebAudio3";
			ClientSize = new Size(760, 480);
			FormBorderStyle = FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			StartPosition = FormStartPosition.Manual;

			add_Control("Drive:", m_Drive, 110, 10, 80);
			// The height is set after add_Control because add_Control keeps whatever height the
			// control has when it is placed.
			add_Control(null, m_Tracks, 10, 40, 350).Height = 310;
			m_Tracks.Columns.Add("Track", 70);
			m_Tracks.Columns.Add("Time", 90);
			m_Tracks.Columns.Add("Type", 80);
			m_Tracks.Columns.Add("Seconds", 80);
			add_Control(null, m_UseAudioFile, 10, 360, 150);
			add_Control(null, m_AudioFile, 10, 387, 315);
			add_Control(null, new Button { Text = "..." }, 330, 386, 30).Click += browse_Audio_File;

			add_Control(null, m_CreateMP3, 380, 10, 120);
			add_Control("Bit rate:", m_BitRate, 660, 10, 90);
			add_Control("Copyright:", m_Copyright, 480, 37, 270);
			add_Control("Output folder:", m_OutputFolder, 480, 64, 240);
			add_Control(null, new Button { Text = "..." }, 725, 63, 25).Click += browse_Output_Folder;
			add_Control("Date:", m_Date, 480, 91, 270);
			add_Control("Author:", m_Author, 480, 118, 270);
			add_Control("Suffix:", m_Suffix, 480, 145, 270);
			add_Control("Title:", m_Title, 480, 172, 270);
			add_Control("Passage:", m_Passage, 480, 199, 270);
			add_Control(null, m_PublishFiles, 380, 226, 130);
			add_Control(null, m_PublishMP3, 520, 226, 130);
			add_Control("FTP address:", m_Url, 480, 253, 150);
			add_Control("Port:", m_Port, 700, 253, 50);
			add_Control("User:", m_Username, 480, 280, 270);
			add_Control("Password:", m_Password, 480, 307, 270);
			add_Control(null, m_PublishSermon, 380, 334, 150);
			add_Control("Sermon service:", m_SermonUrl, 480, 361, 270);
			add_Control(null, m_CloseWhenFinished, 380, 388, 170);
			add_Control(null, m_ShutDownWhenFinished, 560, 388, 190);

			add_Control(null, m_Progress, 10, 420, 560);
			add_Control(null, m_Go, 580, 418, 55).Click += go_Click;
			add_Control(null, new Button { Text = "Cancel" }, 640, 418, 55).Click += cancel_Click;
			add_Control(null, new Button { Text = "About" }, 700, 418, 50).Click += about_Click;
			add_Control(null, m_Status, 10, 450, 740).Height = 22;

			// The first drive is selected only when at least one drive exists; with none,
			// poll_Tick skips every tick.
			m_Drive.Items.AddRange(m_Functions.Load_Drives());
			if (m_Drive.Items.Count > 0)
			{
				m_Drive.SelectedIndex = 0;
			}
			// The rates are boxed ints, so load_Settings can select one by value and save_Settings
			// can cast the selection back to int.
			m_BitRate.Items.AddRange(new object[] { 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 });
			load_Settings();
			// Closing the form saves the settings, so values typed after the last Go also last
			// until the next run.
			FormClosing += (pSender, pArgs) => save_Settings();
			m_Poll.Tick += poll_Tick;
			m_Poll.Start();
			Disposed += (pSender, pArgs) => m_Poll.Dispose();
		}

		/// <summary>
		/// Places pControl at pX, pY, pWidth wide, with pLabel (when given) in the 100 pixels to its
		/// left.
		/// </summary>
		T add_Control<T>(String pLabel, T pControl, int pX, int pY, int pWidth) where T : Control
		{
			// The label sits 100 pixels to the left of the control and is 97 wide. For example, a
			// control at x 480 gets a label from 380 to 477, leaving a 3-pixel gap.
			if (pLabel != null)
			{
				Controls.Add(new Label { Text = pLabel, TextAlign = ContentAlignment.MiddleRight, Bounds = new Rectangle(pX - 100, pY, 97, 22) });
			}
			pControl.Bounds = new Rectangle(pX, pY, pWidth, pControl.Height);
			Controls.Add(pControl);
			return pControl;
		}

		void load_Settings()
		{
			Location = m_Settings.MainLocation;
			m_UseAudioFile.Checked = m_Settings.UseAudioFile;
			m_CreateMP3.Checked = m_Settings.CreateMP3;
			// Boxed ints compare by value, so a stored 192 selects the listed 192. A stored rate
			// that is not in the list leaves SelectedIndex at -1, and 128 is chosen instead.
			m_BitRate.SelectedItem = m_Settings.MP3BitRate;
			if (m_BitRate.SelectedIndex < 0)
			{
				m_BitRate.SelectedItem = 128;
			}
			m_Copyright.Text = m_Settings.CopyrightText;
			m_OutputFolder.Text = m_Settings.OutputFolder;
			// Empty entries are dropped, so a stored "A;;B;" gives the two presets A and B. The
			// text set next may name an author that is not a preset.
			m_Author.Items.AddRange(m_Settings.PresetAuthors.Split(new[] { m_PresetSeparator }, StringSplitOptions.RemoveEmptyEntries));
			m_Author.Text = m_Settings.LastAuthor;
			m_Suffix.Items.AddRange(m_Settings.PresetSuffixes.Split(new[] { m_PresetSeparator }, StringSplitOptions.RemoveEmptyEntries));
			m_Suffix.Text = m_Settings.LastSuffix;
			m_PublishFiles.Checked = m_Settings.PublishFiles;
			m_PublishMP3.Checked = m_Settings.PublishMP3;
			m_Url.Text = m_Settings.MP3Url;
			m_Port.Text = m_Settings.MP3Port;
			m_Username.Text = m_Settings.MP3Username;
			m_Password.Text = m_Settings.MP3Password;
			m_PublishSermon.Checked = m_Settings.PublishSermon;
			m_SermonUrl.Text = m_Settings.SermonUrl;
			m_CloseWhenFinished.Checked = m_Settings.CloseWhenFinished;
			m_ShutDownWhenFinished.Checked = m_Settings.ShutDownWhenFinished;
		}

		void save_Settings()
		{
			m_Settings.MainLocation = Location;
			m_Settings.UseAudioFile = m_UseAudioFile.Checked;
			m_Settings.CreateMP3 = m_CreateMP3.Checked;
			// The cast is sound because load_Settings always leaves a rate selected and every item
			// is an int.
			m_Settings.MP3BitRate = (int)m_BitRate.SelectedItem;
			m_Settings.CopyrightText = m_Copyright.Text;
			m_Settings.OutputFolder = m_OutputFolder.Text;
			// A preset name that contains ';' comes back as two names on the next load.
			m_Settings.PresetAuthors = String.Join(m_PresetSeparator.ToString(), m_Author.Items.Cast<String>());
			m_Settings.LastAuthor = m_Author.Text;
			m_Settings.PresetSuffixes = String.Join(m_PresetSeparator.ToString(), m_Suffix.Items.Cast<String>());
			m_Settings.LastSuffix = m_Suffix.Text;
			m_Settings.PublishFiles = m_PublishFiles.Checked;
			m_Settings.PublishMP3 = m_PublishMP3.Checked;
			m_Settings.MP3Url = m_Url.Text;
			m_Settings.MP3Port = m_Port.Text;
			m_Settings.MP3Username = m_Username.Text;
			m_Settings.MP3Password = m_Password.Text;
			m_Settings.PublishSermon = m_PublishSermon.Checked;
			m_Settings.SermonUrl = m_SermonUrl.Text;
			m_Settings.CloseWhenFinished = m_CloseWhenFinished.Checked;
			m_Settings.ShutDownWhenFinished = m_ShutDownWhenFinished.Checked;
		}

		/// <summary>
		/// Follows a disc put in or taken out, as Load_Tracks reports it.
		/// </summary>
		void poll_Tick(object pSender, EventArgs pArgs)
		{
			// Load_Tracks reports ClearList with the full list when a disc arrives or changes. It
			// reports ClearList with no items when the drive empties, and no ClearList with null
			// items when nothing changed. An unchanged disc therefore keeps the user's check
			// marks.
			if (m_Drive.SelectedItem != null)
			{
				track_list l_List = m_Functions.Load_Tracks((String)m_Drive.SelectedItem);
				if (l_List.ClearList)
				{
					m_Tracks.Items.Clear();
				}
				if (l_List.Items != null)
				{
					m_Tracks.Items.AddRange(l_List.Items);
				}
			}
		}

		void go_Click(object pSender, EventArgs pArgs)
		{
			// The current author and suffix join their presets before the save, so they are
			// offered again on the next start.
			add_To_Presets(m_Author);
			add_To_Presets(m_Suffix);
			save_Settings();
			m_Go.Enabled = false;
			m_Poll.Stop();
			bool l_Finished = false;
			try
			{
				l_Finished = run_Steps();
			}
			catch (Exception ex)
			{
				// Any exception from a step ends the run here with its message. l_Finished stays
				// false, so the window neither closes nor shuts the computer down.
				m_Status.Text = "Error: " + ex.Message;
			}
			finally
			{
				m_Go.Enabled = true;
				m_Poll.Start();
			}

			if (l_Finished)
			{
				if (m_ShutDownWhenFinished.Checked)
				{
					// "-s -t 0" asks Windows to shut down at once. It is started before Close, so
					// both options can act together.
					Process.Start("shutdown.exe", "-s -t 0");
				}
				if (m_CloseWhenFinished.Checked)
				{
					Close();
				}
			}
		}

		/// <summary>
		/// Runs the checked steps. A step that fails says so in the status line and ends the run.
		/// </summary>
		bool run_Steps()
		{
			String l_Wave = m_AudioFile.Text;
			int l_Milliseconds = 0;
			// For example, a 52,920,000-byte file gives 52,920,000 × 1000 / 176400 = 300,000 ms.
			// The whole file length is counted, including any header.
			if (m_UseAudioFile.Checked)
			{
				// 176400 bytes a second, as CD audio.
				l_Milliseconds = (int)(new FileInfo(l_Wave).Length * 1000 / 176400);
			}
			else
			{
				ArrayList l_Tracks = new ArrayList();
				foreach (ListViewItem l_Item in m_Tracks.CheckedItems)
				{
					// The item text is the track number, and sub-item 3 is the Seconds column; for
					// example, checked tracks of 3 and 1 seconds give 4000 ms. A non-numeric text
					// throws, and go_Click reports it.
					l_Tracks.Add(int.Parse(l_Item.Text));
					l_Milliseconds += int.Parse(l_Item.SubItems[3].Text) * 1000;
				}
				if (l_Tracks.Count == 0)
				{
					m_Status.Text = "No track is checked.";
					return false;
				}

				// A temporary name, so disposing main_functions when the program ends deletes the
				// ripped wave.
				l_Wave = m_Functions.Get_Temp_FileName(".wav", false);
				m_Status.Text = "Ripping . . .";
				m_Wave = new wave_class();
				m_Wave.WaveProgress += (pSender, pPercentDone) => m_Progress.Value = (int)pPercentDone;
				// False means the rip was cancelled through m_Wave.Cancel.
				if (!m_Wave.Rip_To_TempFile(l_Wave, l_Tracks, (String)m_Drive.SelectedItem))
				{
					m_Status.Text = "Cancelled.";
					return false;
				}
			}

			// The name is built even when no MP3 is made, because publishing and the sermon use
			// it. It is the date as yyyyMMdd followed by the trimmed suffix and the extension; for
			// example, 1 Jan 1970 with " _Sermon " gives 19700101_Sermon.mp3. When the last
			// argument is true, an existing file of that name is moved aside first.
			String l_Mp3 = m_Functions.Get_Target_File_Name(m_OutputFolder.Text, m_Date.Value, m_Suffix.Text, ".mp3", m_CreateMP3.Checked);
			if (m_CreateMP3.Checked)
			{
				m_Status.Text = "Creating " + l_Mp3 + " . . .";
				// Refresh repaints the status now, because the encode that follows keeps the UI
				// thread busy.
				m_Status.Refresh();
				if (!new mp3_creator().Create_MP3(l_Wave, l_Mp3, Convert.ToUInt32(m_BitRate.SelectedItem), m_Author.Text, m_Title.Text, m_Copyright.Text, l_Milliseconds))
				{
					m_Status.Text = "LAME could not create " + l_Mp3;
					return false;
				}
			}

			// Sending needs both boxes checked; otherwise the run goes straight on to the sermon
			// step.
			if (m_PublishFiles.Checked && m_PublishMP3.Checked)
			{
				file_to_publish l_File = new file_to_publish("MP3", l_Mp3, m_Url.Text, m_Username.Text, m_Password.Text, m_Port.Text);
				l_File.FTPProgress += ftp_Progress;
				if (!l_File.Publish())
				{
					m_Status.Text = "The MP3 could not be sent.";
					return false;
				}
			}

			// This is set before the sermon step, which replaces it with the service's answer when
			// that step runs.
			m_Status.Text = "Finished.";
			if (m_PublishSermon.Checked)
			{
				newsermon l_Service = new newsermon();
				// An empty address leaves the service object's own Url in place.
				if (m_SermonUrl.Text.Length > 0)
				{
					l_Service.Url = m_SermonUrl.Text;
				}
				AudioFileData l_Sermon = new AudioFileData
				{
					SermonDate = m_Date.Value.Date,
					DisplayDate = m_Date.Value.ToLongDateString(),
					Title = m_Title.Text,
					Speaker = m_Author.Text,
					Passage = m_Passage.Text,
					FileName = Path.GetFileName(l_Mp3),
					HasMP3 = m_PublishMP3.Checked
				};
				int l_Answer = l_Service.UploadAudio(m_Username.Text, m_Password.Text, l_Sermon);
				m_Status.Text = "The web site answered " + l_Answer + " to the sermon.";
				// The service answers 0 when it rejects the account. Any other answer counts as
				// finished and allows close or shut-down.
				if (l_Answer == 0)
				{
					return false;
				}
			}

			return true;
		}

		void ftp_Progress(object pSender, decimal pPercentDone, String pMessage)
		{
			m_Progress.Value = (int)pPercentDone;
			// An empty message falls back to the sender's Description, the first argument given to
			// file_to_publish, for example "Sending MP3 . . .".
			m_Status.Text = pMessage.Length > 0 ? pMessage : "Sending " + ((file_to_publish)pSender).Description + " . . .";
		}

		void add_To_Presets(ComboBox pBox)
		{
			// Empty text and exact duplicates are skipped; the comparison is case-sensitive, so
			// "Smith" and "smith" are both kept.
			if (pBox.Text.Length > 0 && !pBox.Items.Contains(pBox.Text))
			{
				pBox.Items.Add(pBox.Text);
			}
		}

		void cancel_Click(object pSender, EventArgs pArgs)
		{
			// Before the first rip there is nothing to cancel, so the click does nothing.
			if (m_Wave != null)
			{
				m_Wave.Cancel = true;
			}
		}

		void about_Click(object pSender, EventArgs pArgs)
		{
			MessageBox.Show("CD2WebAudio3\r\n\r\n" + mp3_creator.Get_Lame_Version(), "About");
		}

		void browse_Audio_File(object pSender, EventArgs pArgs)
		{
			using (OpenFileDialog l_Dialog = new OpenFileDialog { Filter = "WAV files|*.wav|All files|*.*" })
			{
				if (l_Dialog.ShowDialog(this) == DialogResult.OK)
				{
					m_AudioFile.Text = l_Dialog.FileName;
					// Picking a file also ticks the box, so the next Go uses that file instead of
					// ripping.
					m_UseAudioFile.Checked = true;
				}
			}
		}

		void browse_Output_Folder(object pSender, EventArgs pArgs)
		{
			// The dialog opens at the current output folder.
			using (FolderBrowserDialog l_Dialog = new FolderBrowserDialog { SelectedPath = m_OutputFolder.Text })
			{
				if (l_Dialog.ShowDialog(this) == DialogResult.OK)
				{
					m_OutputFolder.Text = l_Dialog.SelectedPath;
				}
			}
		}
	}
}
