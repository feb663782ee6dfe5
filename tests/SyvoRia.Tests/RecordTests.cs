using System;
using System.IO;
using System.Linq;
using System.Threading;
using SyvoRia;
using Xunit;

namespace SyvoRia.Tests
{
    /// <summary>Sound capture on the DirectSound stand-in.</summary>
    public class RecordTests
    {
        [Fact]
        public void DevicesAndFormats()
        {
            Record record = new Record();
            Assert.Single(record.getDeviceList());
            Assert.Equal(20, record.getWaveFormatList().Count);
            // 48000 Hz times 2 bytes times 2 channels is 192000 bytes a second, and 192000 / 1024
            // = 187.5 shows as 187 KB.
            Assert.Equal("PCM 48000 Hz, 16 位 立体声 187 KB/秒", record.getWaveFormatList()[0]);
            // 8000 bytes a second gives 7.8, shown as 7 KB.
            Assert.Equal("PCM 8000 Hz, 8 位 单声道 7 KB/秒", record.getWaveFormatList()[19]);
        }

        [Fact]
        public void RecordsWaveFileWithLevel()
        {
            // Two seconds of 48000 Hz 16-bit stereo whose left channel swings between +1000 and -1000.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Two seconds at 192000 bytes a second.
            byte[] source = new byte[192000 * 2];
            for (int i = 0; i < source.Length; i += 4)
            {
                // Each 4-byte frame holds the left sample and then the right one: the left sample
                // alternates +1000 and -1000 from frame to frame, and the right holds the frame
                // index, so shifted data fails the byte comparison.
                BitConverter.GetBytes((short)(i % 8 == 0 ? 1000 : -1000)).CopyTo(source, i);
                BitConverter.GetBytes((short)(i / 4)).CopyTo(source, i + 2);
            }
            using (BinaryWriter wav = new BinaryWriter(File.Create(Path.Combine(dir, "source.wav"))))
            {
                // A 44-byte header: RIFF size 36 plus the data, a 16-byte fmt chunk (PCM, 2
                // channels, 48000 Hz, 192000 bytes a second, block 4, 16 bits), then the data
                // chunk.
                wav.Write("RIFF".ToCharArray()); wav.Write(36 + source.Length); wav.Write("WAVEfmt ".ToCharArray());
                wav.Write(16); wav.Write((short)1); wav.Write((short)2); wav.Write(48000); wav.Write(192000);
                wav.Write((short)4); wav.Write((short)16); wav.Write("data".ToCharArray()); wav.Write(source.Length); wav.Write(source);
            }
            Environment.SetEnvironmentVariable("DIRECTSOUND_CAPTURE_FILE", Path.Combine(dir, "source.wav"));
            try
            {
                Record record = new Record(0, 0);
                string file = record.start(Path.Combine(dir, "a.wav"));
                record.startWrite();
                Assert.True(record.isRunning());
                // About 0.7 s of capture, roughly 134000 bytes at 192000 bytes a second.
                Thread.Sleep(700);
                Assert.True(record.stop());
                Assert.False(record.isRunning());

                byte[] written = File.ReadAllBytes(file);
                Assert.Equal("RIFF", new string(written.Take(4).Select(b => (char)b).ToArray()));
                // The RIFF size must equal the file length less 8, and the data size below the
                // file length less the 44-byte header.
                Assert.Equal(written.Length - 8, BitConverter.ToInt32(written, 4));
                Assert.Equal("WAVEfmt ", new string(written.Skip(8).Take(8).Select(b => (char)b).ToArray()));
                Assert.Equal(new short[] { 1, 2 }, new[] { BitConverter.ToInt16(written, 20), BitConverter.ToInt16(written, 22) });
                Assert.Equal(new[] { 48000, 192000 }, new[] { BitConverter.ToInt32(written, 24), BitConverter.ToInt32(written, 28) });
                Assert.Equal(new short[] { 4, 16 }, new[] { BitConverter.ToInt16(written, 32), BitConverter.ToInt16(written, 34) });
                Assert.Equal(written.Length - 44, BitConverter.ToInt32(written, 40));
                // At least 72000 bytes (0.375 s) and no more than the source, so all the data
                // compared comes from the file and none from the silence after it.
                Assert.InRange(written.Length - 44, 24000 * 3, source.Length);
                Assert.Equal(source.Take(written.Length - 44), written.Skip(44));
                // Expected to equal 1000, the magnitude of the left-channel samples.
                Assert.Equal(1000u, record.getVoice());

                // A second recording on the same instance.
                record.start(Path.Combine(dir, "b.wav"));
                Assert.True(record.isRunning());
                Thread.Sleep(300);
                Assert.True(record.stop());
            }
            finally
            {
                // Cleared so that later captures are silence.
                Environment.SetEnvironmentVariable("DIRECTSOUND_CAPTURE_FILE", null);
            }
        }
    }
}
