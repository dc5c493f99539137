using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CD2WebAudio3.info.fenterio.www;
using CD2WebAudio3Lib;
using Xunit;

/// <summary>
/// The stand-in web site (stubs/site.py) on free ports, cutting the first upload of each file
/// short after 300000 bytes; started for the publishing tests and stopped after them.
/// </summary>
public class Site : IDisposable
{
    public const string User = "church";
    public const string Password = "secret";
    /// <summary>
    /// A fresh folder for each site, so files from earlier runs cannot meet the tests.
    /// </summary>
    public readonly string Folder = Disc.New_Folder();
    public readonly int FtpPort = Free_Port();
    public readonly int HttpPort = Free_Port();
    Process m_Process;

    public Site()
    {
        Directory.CreateDirectory(Path.Combine(Folder, "audio"));
        // site.py takes the folder, account, both ports and the cut-off byte count as arguments,
        // in that order.
        m_Process = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Join(" ", "site.py", Folder, User, Password, FtpPort, HttpPort, 300000)) { UseShellExecute = false });
        // Waits in 100 ms steps, up to about 10 seconds, until both ports accept connections.
        for (int i = 0; !Is_Listening(FtpPort) || !Is_Listening(HttpPort); i++)
        {
            Assert.True(i < 100, "the stand-in web site did not start");
            Thread.Sleep(100);
        }
    }

    static int Free_Port()
    {
        // Port 0 lets the system pick a free port, which is read back and then released for
        // site.py to use.
        TcpListener l_Listener = new TcpListener(IPAddress.Loopback, 0);
        l_Listener.Start();
        int l_Port = ((IPEndPoint)l_Listener.LocalEndpoint).Port;
        l_Listener.Stop();
        return l_Port;
    }

    static bool Is_Listening(int pPort)
    {
        try
        {
            // A connection that opens means something is listening on the port.
            new TcpClient("127.0.0.1", pPort).Close();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        m_Process.Kill();
    }
}

public class PublishTests : IClassFixture<Site>
{
    Site m_Site;
    /// <summary>
    /// xUnit makes a new PublishTests for each test, so each test collects only its own
    /// percentages.
    /// </summary>
    List<decimal> m_Percents = new List<decimal>();

    public PublishTests(Site pSite)
    {
        m_Site = pSite;
    }

    bool publish(string pFile)
    {
        file_to_publish l_File = new file_to_publish("MP3", pFile, "ftp://localhost/audio", Site.User, Site.Password, m_Site.FtpPort.ToString());
        l_File.FTPProgress += (pSender, pPercentDone, pMessage) => m_Percents.Add(pPercentDone);
        return l_File.Publish();
    }

    [Fact]
    public void Publish_sends_the_file_and_renames_an_older_one_aside()
    {
        string l_File = Path.Combine(m_Site.Folder, "20261213_Sermon.mp3");
        File.WriteAllText(l_File, "first");
        Assert.True(publish(l_File));

        File.WriteAllText(l_File, "second");
        Assert.True(publish(l_File));

        // Sorted by path, the plain name comes before the renamed one. The current upload,
        // "second", is therefore first, and the older "first" was kept aside.
        string[] l_Remote = Directory.GetFiles(Path.Combine(m_Site.Folder, "audio"), "20261213_Sermon.mp3*").OrderBy(l_Path => l_Path).ToArray();
        Assert.Equal(new[] { "second", "first" }, l_Remote.Select(File.ReadAllText));
    }

    [Fact]
    public void Publish_resumes_a_send_that_was_cut_short()
    {
        // 22 MiB of random bytes, seeded with 1 so every run sends the same data. The site cuts
        // the first upload after 300000 bytes, so Publish must resume to finish with identical
        // bytes.
        byte[] l_Data = new byte[22 * 1024 * 1024];
        new Random(1).NextBytes(l_Data);
        string l_File = Path.Combine(m_Site.Folder, "long.mp3");
        File.WriteAllBytes(l_File, l_Data);

        Assert.True(publish(l_File));

        Assert.Equal(l_Data, File.ReadAllBytes(Path.Combine(m_Site.Folder, "audio", "long.mp3")));
        Assert.All(m_Percents, l_Percent => Assert.InRange(l_Percent, 0, 100));
    }

    [Fact]
    public void Resolve_FTP_Address_resolves_the_host_and_checks_the_account()
    {
        // The host is resolved to its address and port 21 is used when none is given. The path is
        // kept, and an IPv6 address is bracketed even without a scheme.
        Assert.Equal("127.0.0.1:21/dir", resolve_ftp.Resolve_FTP_Address("ftp://localhost/dir", "", "", ""));
        Assert.Equal("[::1]:21/dir", resolve_ftp.Resolve_FTP_Address("::1/dir", "", "", ""));
        // With an account given, resolving also logs in, so a wrong password throws.
        Assert.ThrowsAny<WebException>(() => resolve_ftp.Resolve_FTP_Address("localhost", Site.User, "wrong", m_Site.FtpPort.ToString()));
    }

    [Fact]
    public void UploadAudio_keeps_the_sermon_for_its_account_only()
    {
        newsermon l_Service = new newsermon { Url = "http://127.0.0.1:" + m_Site.HttpPort + "/admin/sermons/newsermon.asmx" };
        AudioFileData l_Sermon = new AudioFileData
        {
            SermonDate = new DateTime(2026, 12, 13),
            DisplayDate = "Sunday, 13 December 2026",
            Title = "On Testing",
            Speaker = "The Speaker",
            Passage = "John 1:1",
            FileName = "20261213_Sermon.mp3",
            HasMP3 = true
        };

        // A wrong password gives 0; the file ends with one line, so the rejected call stored
        // nothing.
        Assert.Equal(0, l_Service.UploadAudio(Site.User, "wrong", l_Sermon));
        Assert.Equal(1, l_Service.UploadAudio(Site.User, Site.Password, l_Sermon));

        Assert.Equal(
            new[] { "2026-12-13T00:00:00\tSunday, 13 December 2026\tOn Testing\tThe Speaker\tJohn 1:1\t20261213_Sermon.mp3\ttrue\tfalse" },
            File.ReadAllLines(Path.Combine(m_Site.Folder, "sermons.txt")));
    }
}
