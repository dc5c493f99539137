/*
 * Drives the main window end to end: writes a PCM track into a drive folder, shows the window,
 * waits for its track list to fill and clicks Go. It then checks that the output folder holds one
 * MP3, named from today's date and the suffix and tagged with the author.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CD2WebAudio3Lib;
using CD2WebAudio3UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void The_window_lists_a_disc_and_makes_a_tagged_MP3_of_it()
    {
        File.WriteAllBytes(Path.Combine(Disc.Empty_Drive("C"), "1.pcm"), Disc.Pcm(2, 0));
        string l_Output = Disc.New_Folder();
        new main_settings
        {
            UseAudioFile = false,
            CreateMP3 = true,
            MP3BitRate = 64,
            OutputFolder = l_Output,
            LastAuthor = "The Speaker",
            LastSuffix = "_Sermon",
            PublishFiles = false,
            PublishSermon = false,
            CloseWhenFinished = false,
            ShutDownWhenFinished = false
        };

        using (frmMain l_Window = new frmMain())
        {
            l_Window.Show();
            ListView l_Tracks = l_Window.Controls.OfType<ListView>().Single();
            // Pumps window messages for at most ten seconds and stops as soon as the list has an
            // item; if the list stays empty, the index below throws.
            for (DateTime l_Until = DateTime.Now.AddSeconds(10); l_Tracks.Items.Count == 0 && DateTime.Now < l_Until; )
            {
                Application.DoEvents();
            }
            Assert.Equal("0:02", l_Tracks.Items[0].SubItems[1].Text);

            l_Window.Controls.OfType<Button>().Single(l_Button => l_Button.Text == "Go").PerformClick();
        }

        // Single fails if the run left no file or more than one.
        string l_Mp3 = Directory.GetFiles(l_Output).Single();
        Assert.Equal(DateTime.Today.ToString("yyyyMMdd") + "_Sermon.mp3", Path.GetFileName(l_Mp3));
        // The performer tag must carry the LastAuthor value set above.
        Assert.Equal("The Speaker", TagLib.File.Create(l_Mp3).Tag.FirstPerformer);
    }
}
