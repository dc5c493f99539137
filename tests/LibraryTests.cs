/*
 * Exercises CD2WebAudio3Lib against the folder drives that Disc sets up. It covers the track list
 * a drive reports, ripping into one wave, encoding and tagging through LAME, and the LAME version
 * text. It also covers registry settings that outlive their object and the naming of target and
 * temporary files. All tests share main_functions.Get_Instance(), and
 * File_names_follow_their_rules disposes it, which deletes the temporary files made so far.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CD2WebAudio3Lib;
using Xunit;

public class LibraryTests
{
    main_functions m_Functions = main_functions.Get_Instance();

    [Fact]
    public void Load_Tracks_follows_the_disc_in_the_drive()
    {
        string l_Drive = Disc.Empty_Drive("E");
        // An empty drive folder counts as no disc and reports ClearList.
        Assert.True(m_Functions.Load_Tracks("E").ClearList);

        // At 176400 bytes a second, this is a 3-second audio track followed by a 1-second data
        // track.
        File.WriteAllBytes(Path.Combine(l_Drive, "1.pcm"), Disc.Pcm(3, 1));
        File.WriteAllBytes(Path.Combine(l_Drive, "2.dat"), new byte[176400]);
        track_list l_List = m_Functions.Load_Tracks("E");

        Assert.True(l_List.ClearList);
        Assert.Equal(new[] { "1", "0:03", "audio", "3" }, l_List.Items[0].SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Select(l_Sub => l_Sub.Text));
        Assert.Equal(new[] { "2", "0:01", "data", "1" }, l_List.Items[1].SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Select(l_Sub => l_Sub.Text));
        // Audio tracks arrive checked and data tracks unchecked, so a plain run rips only audio.
        Assert.Equal(new[] { true, false }, l_List.Items.Select(l_Item => l_Item.Checked));

        // Asking again about the same disc reports no change, which lets poll_Tick leave the list
        // and its check marks alone.
        l_List = m_Functions.Load_Tracks("E");
        Assert.False(l_List.ClearList);
        Assert.Null(l_List.Items);

        // Switching to drive G counts as a new disc, so the list is replaced.
        File.WriteAllBytes(Path.Combine(Disc.Empty_Drive("G"), "1.pcm"), Disc.Pcm(1, 1));
        l_List = m_Functions.Load_Tracks("G");
        Assert.True(l_List.ClearList);
        Assert.Single(l_List.Items);

        Disc.Empty_Drive("E");
        Assert.True(m_Functions.Load_Tracks("E").ClearList);
        // 3725 seconds is 1 hour, 2 minutes and 5 seconds.
        Assert.Equal("1:02:05", m_Functions.Seconds_To_Time(3725));
    }

    [Fact]
    public void Rip_To_TempFile_writes_the_tracks_into_one_wave_and_stops_on_cancel()
    {
        string l_Drive = Disc.Empty_Drive("F");
        m_Functions.Load_Tracks("F");
        File.WriteAllBytes(Path.Combine(l_Drive, "1.pcm"), Disc.Pcm(1, 1));
        File.WriteAllBytes(Path.Combine(l_Drive, "2.pcm"), Disc.Pcm(1, 2));
        m_Functions.Load_Tracks("F");
        string l_Wave = m_Functions.Get_Temp_FileName(".wav", false);

        // The tracks are written in list order, not number order, so track 2 (all 2s) comes first.
        Assert.True(new wave_class().Rip_To_TempFile(l_Wave, new ArrayList { 2, 1 }, "F"));

        byte[] l_Data = File.ReadAllBytes(l_Wave);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(l_Data, 0, 4));
        // The RIFF size is the file length less 8, and the data size at offset 40 is 2 × 176400 =
        // 352800.
        Assert.Equal(l_Data.Length - 8, BitConverter.ToInt32(l_Data, 4));
        Assert.Equal(2 * 176400, BitConverter.ToInt32(l_Data, 40));
        Assert.Equal(Disc.Pcm(1, 2).Concat(Disc.Pcm(1, 1)), l_Data.Skip(44));

        wave_class l_Cancelled = new wave_class();
        // Cancelling at the first progress report makes the rip return false.
        l_Cancelled.WaveProgress += (pSender, pPercentDone) => l_Cancelled.Cancel = true;
        Assert.False(l_Cancelled.Rip_To_TempFile(l_Wave, new ArrayList { 1, 2 }, "F"));

        string l_Nothing = Path.Combine(Disc.New_Folder(), "nothing.wav");
        // An empty track list succeeds without creating the file.
        Assert.True(new wave_class().Rip_To_TempFile(l_Nothing, new ArrayList(), "F"));
        Assert.False(File.Exists(l_Nothing));
    }

    [Fact]
    public void Create_MP3_encodes_through_lame_and_tags_the_file()
    {
        string l_Folder = Disc.New_Folder();
        string l_Wave = m_Functions.Get_Temp_FileName(".wav", false);
        // One second of silence, written through the WaveWriter stub.
        using (Yeti.MMedia.WaveWriter l_Writer = new Yeti.MMedia.WaveWriter(File.Create(l_Wave), new WaveLib.WaveFormat(44100, 16, 2)))
        {
            l_Writer.Write(new byte[176400]);
        }
        string l_Mp3 = l_Folder + "\\out.mp3";
        // The existing out.mp3 must be moved aside, to a name beginning "out.mp3.2", rather than
        // overwritten.
        File.WriteAllText(l_Mp3, "older");

        Assert.True(new mp3_creator().Create_MP3(l_Wave, l_Mp3, 128, "The Speaker", "The Title", "(c) Church", 1000));

        Assert.Equal("older", File.ReadAllText(Directory.GetFiles(l_Folder, "out.mp3.2*").Single()));
        TagLib.File l_File = TagLib.File.Create(l_Mp3);
        // The byte at the audio start is 0xFF, the first byte of an MPEG frame sync, so the ID3v2
        // tag is followed directly by audio.
        Assert.Equal(0xFF, File.ReadAllBytes(l_Mp3)[l_File.InvariantStartPosition]);
        TagLib.Id3v2.Tag l_Tag = (TagLib.Id3v2.Tag)l_File.GetTag(TagLib.TagTypes.Id3v2);
        Assert.Equal(
            new[] { "The Speaker", "The Title", "(c) Church", "1000" },
            new[] { "TPE1", "TIT2", "TCOP", "TLEN" }.Select(l_Id => TagLib.Id3v2.TextInformationFrame.Get(l_Tag, l_Id, false).ToString()));
    }

    [Fact]
    public void Get_Lame_Version_reports_the_version_of_lame()
    {
        Process l_Lame = Process.Start(new ProcessStartInfo("lame", "--version") { RedirectStandardOutput = true, UseShellExecute = false });
        string l_Version = Regex.Match(l_Lame.StandardOutput.ReadToEnd(), @"version (\d+\.\d+)").Groups[1].Value;

        // The expected text holds two spaces after the colon and ends with CRLF.
        Assert.Contains("LAME version:  " + l_Version + "\r\n", mp3_creator.Get_Lame_Version());
    }

    [Fact]
    public void main_settings_last_across_instances()
    {
        main_settings l_Settings = new main_settings();
        l_Settings.OutputFolder = "/srv/sermons";
        l_Settings.MP3BitRate = 192;
        // A negative coordinate must survive the round trip.
        l_Settings.MainLocation = new Point(120, -8);
        l_Settings.PublishSermon = false;

        main_settings l_Later = new main_settings();
        Assert.Equal("/srv/sermons", l_Later.OutputFolder);
        Assert.Equal(192, l_Later.MP3BitRate);
        Assert.Equal(new Point(120, -8), l_Later.MainLocation);
        Assert.False(l_Later.PublishSermon);

        // "Yes", "TRUE" and "1" all read back as true.
        foreach (string l_True in new[] { "Yes", "TRUE", "1" })
        {
            l_Settings.Set_String_Setting("frmMain", "publishSermon", l_True);
            Assert.True(new main_settings().PublishSermon);
        }
        // A location with a single number reads back as (0, 0).
        l_Settings.Set_String_Setting("frmMain", "mainLocation", "120");
        Assert.Equal(new Point(0, 0), new main_settings().MainLocation);
    }

    [Fact]
    public void File_names_follow_their_rules()
    {
        string l_Folder = Disc.New_Folder();
        // The suffix is trimmed, and an extension given without its dot still gets one.
        string l_Target = m_Functions.Get_Target_File_Name(l_Folder, new DateTime(1970, 1, 1), " _Sermon ", "mp3", true);
        Assert.Equal(l_Folder + "\\19700101_Sermon.mp3", l_Target);

        File.WriteAllText(l_Target, "older");
        // Asking for a name that exists returns the same name and moves the older file to a name
        // beginning "19700101_Sermon.mp3.".
        Assert.Equal(l_Target, m_Functions.Get_Target_File_Name(l_Folder, new DateTime(1970, 1, 1), "_Sermon", ".mp3", true));
        Assert.Equal("older", File.ReadAllText(Directory.GetFiles(l_Folder).Single(l_Path => l_Path.Contains("19700101_Sermon.mp3."))));

        string l_First = m_Functions.Get_Temp_FileName("tmp", false);
        string l_Second = m_Functions.Get_Temp_FileName(".tmp", false);
        File.WriteAllText(l_Second, "temp");
        // An extension with or without its dot gives .tmp, and each new temporary name takes the
        // next four-digit number.
        Assert.Matches(@"~cd2web\d{4}\.tmp$", l_First);
        Assert.Equal(int.Parse(l_First.Substring(l_First.Length - 8, 4)) + 1, int.Parse(l_Second.Substring(l_Second.Length - 8, 4)));

        // Disposing main_functions deletes every temporary name it gave out.
        m_Functions.Dispose();
        Assert.False(File.Exists(l_First) || File.Exists(l_Second));
    }
}
