/*
 * xUnit tests for ConfigHelper's INI reading and writing and for the ffmpeg command lines that
 * FfmpegEXE builds and numbers. Parallel runs are turned off for the whole assembly. These tests
 * set the static ConfigHelper.exeFileName, and other tests share D:\Language.xml, the
 * DIRECTSOUND_CAPTURE_FILE variable and the default web proxy.
 */
using System;
using System.IO;
using SyvoRia;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyvoRia.Tests
{
    /// <summary>Settings and encoder commands, through ConfigHelper and the kernel32 stand-in.</summary>
    public class CommandTests
    {
        /// <summary>
        /// Uses a random folder name so that no two tests see each other's files, and returns the
        /// path ending in a separator so a file name can be appended directly.
        /// </summary>
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir + Path.DirectorySeparatorChar;
        }

        private static string UseShippedConfig()
        {
            // Points ConfigHelper at the Config.ini one folder above the test binaries; the option
            // values expected below depend on that file's contents.
            ConfigHelper.exeFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Config.ini");
            return NewFolder();
        }

        [Fact]
        public void SettingsWrittenReadBack()
        {
            string ini = NewFolder() + "Config.ini";
            // Keys and values are padded with spaces on purpose: the first read, with " -F" and
            // "ffmpeg", expects keys and sections to match after trimming and regardless of case.
            File.WriteAllText(ini, "[FFmpeg]\r\n -f = gdigrab \r\n[other]\r\nk=v\r\n");
            ConfigHelper.exeFileName = ini;

            Assert.Equal("gdigrab", ConfigHelper.GetAppSettings(" -F", "ffmpeg"));
            // Overwrites a key, adds a key to an existing section and creates a new section; the
            // reads that follow check all three and that [other] is kept.
            ConfigHelper.SetValue("ffmpeg", "-f", "x11grab");
            ConfigHelper.SetValue("ffmpeg", "-qscale", "4");
            ConfigHelper.SetValue("new", "-ar", "44100");
            Assert.Equal("x11grab", ConfigHelper.GetAppSettings("-f", "ffmpeg"));
            Assert.Equal("4", ConfigHelper.GetAppSettings("-qscale", "ffmpeg"));
            Assert.Equal("v", ConfigHelper.GetAppSettings("k", "other"));
            Assert.Equal("44100", ConfigHelper.GetAppSettings("-ar", "new"));
            // A missing key and a missing section both read as an empty string, not null.
            Assert.Equal("", ConfigHelper.GetAppSettings("-missing", "ffmpeg"));
            Assert.Equal("", ConfigHelper.GetAppSettings("-f", "missing"));

            string created = NewFolder() + "created.ini";
            // Reading a file that does not exist yet gives an empty string; writing then creates
            // it.
            Assert.Equal("", ConfigHelper.ProfileReadValue("a", "b", created));
            ConfigHelper.ProfileWriteValue("a", "b", "c", created);
            Assert.Equal("c", ConfigHelper.ProfileReadValue("a", "b", created));
        }

        [Fact]
        public void RecordingCommandsNumberFilesAndAddAudio()
        {
            string dir = UseShippedConfig() + "new" + Path.DirectorySeparatorChar;
            // In a folder that does not exist yet, the first file is 1.flv, and DSTOP creates the
            // folder.
            Assert.EndsWith("\"" + dir + "1.flv\"", FfmpegEXE.DSTOP(10, 20, dir, false));
            Assert.True(Directory.Exists(dir));

            // Four of these five names end in .flv (9.txt does not), and the next file expected is
            // 5.flv, one more than that count.
            foreach (string name in new[] { "1.flv", "4.flv", "7.cz.flv", "9.txt", "demo.flv" }) File.WriteAllText(dir + name, "");
            string silent = FfmpegEXE.DSTOP(10, 20, dir, false);
            // DSTOP's first two arguments become -offset_y and -offset_x (10 and 20 here), and the
            // size 800x600 and qscale 4 come from the config.
            Assert.Equal(" -y -f gdigrab -offset_x 20 -offset_y 10 -video_size 800x600 -i desktop -f dshow  -qscale 4 -f flv \"" + dir + "5.flv\"", silent);
            Assert.Contains(" -i desktop -f dshow -i audio=Microphone -qscale 4 ", FfmpegEXE.DSTOP(10, 20, dir, true));
            Assert.EndsWith(" -f flv \"" + dir + "5.flv\"", FfmpegEXE.Full(dir, false));

            // Video takes a path without an extension and appends .cz.flv; unlike DSTOP, its two
            // numbers map to -offset_x 1 and -offset_y 2, in that order.
            string camera = FfmpegEXE.Video(dir + "5", 1, 2);
            Assert.Contains("-offset_x 1 -offset_y 2 -video_size 320x240 ", camera);
            Assert.EndsWith("\"" + dir + "5.cz.flv\"", camera);

            // Each DSTOP command is also logged to Log/FFmpegExE.log, prefixed with Ffmpeg+DSTOP.
            string log = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "FFmpegExE.log"));
            Assert.Contains("Ffmpeg+DSTOP" + silent, log);
        }

        [Fact]
        public void LiveCommandsStreamAndKeepLocalFile()
        {
            string dir = UseShippedConfig();
            // With three .flv files present, demo.flv included, the local file expected is 4.flv,
            // not 3.flv.
            foreach (string name in new[] { "1.flv", "2.flv", "demo.flv" }) File.WriteAllText(dir + name, "");

            // With the last argument true, the command both streams to the room's rtmp address and
            // writes a local file; the next assertion shows that with it false no local file is
            // named.
            string both = FfmpegEXE.Live(10, 20, dir, "room", false, true);
            Assert.Contains(" rtmp://127.0.0.1:1935/live/room_test?adbe-live-event=liveevent ", both);
            Assert.EndsWith("-f flv \"" + dir + "4.flv\"", both);
            Assert.DoesNotContain(".flv\"", FfmpegEXE.Live(10, 20, dir, "room", true, false));

            // With the room given as -1, the expected command has no rtmp output, and the size is
            // written as width*height.
            string local = FfmpegEXE.Fulllive(0, 0, "-1", true, 1920, 1080, dir, true);
            Assert.DoesNotContain("rtmp", local);
            Assert.Contains("-video_size 1920*1080 -i desktop -f dshow -i audio=Microphone", local);
            Assert.EndsWith("\"" + dir + "4.flv\"", local);
            // Both Live and Fulllive are expected to start at 1.flv in a folder that does not
            // exist yet.
            Assert.EndsWith("\"" + dir + "new1" + Path.DirectorySeparatorChar + "1.flv\"", FfmpegEXE.Live(10, 20, dir + "new1" + Path.DirectorySeparatorChar, "room", false, true));
            Assert.EndsWith("\"" + dir + "new2" + Path.DirectorySeparatorChar + "1.flv\"", FfmpegEXE.Fulllive(0, 0, "-1", true, 1920, 1080, dir + "new2" + Path.DirectorySeparatorChar, true));
        }
    }
}
