/*
 * Captures audio from a DirectSound device, tracks its average amplitude and can save it as a PCM
 * WAV file. Construction first probes which of 20 PCM formats the initial device accepts, and the
 * second constructor then picks a format and a device. start writes a WAV header and builds a
 * circular capture buffer of 16 segments. It also starts a thread that wakes at each segment end
 * to read the finished segments. Bytes reach the file only once writeToFile is set, and stop
 * drains the buffer and patches the header sizes.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;
using System.Collections.Generic;

namespace SyvoRia
{
    public class Record
    {
        /// <summary>
        /// Static, so turning it on through any instance enables file writing for every recorder;
        /// nothing in this class sets it back to false.
        /// </summary>
        public static bool writeToFile = false;

        private CaptureDevicesCollection Devices = new CaptureDevicesCollection();	// Store available devices
        private Microsoft.DirectX.DirectSound.Capture AppDevice = new Microsoft.DirectX.DirectSound.Capture(System.Guid.Empty);	// Current device
        private CaptureBuffer AppBuffer = null;						// Capture buffer
        private int NextCaptureOffset = 0;							// Offset

        public const int NumberRecordNotifications = 16;			// Position notify count
        /// <summary>
        /// Bytes per segment, kept a multiple of the format's BlockAlign so that a segment never
        /// splits a frame.
        /// </summary>
        private int NotifySize = 0;									// Size of one notify buffer
        private int SampleCount = 0;								// Number of captured sample
        private int CaptureBufferSize = 0;							// Size of whole buffer
        private bool IsCaptureWav = false;							// Flag, true when recoreding
        public Notify AppNotify = null;								// Be used to dispose of old.
        public BufferPositionNotify[] PositionNotify = new BufferPositionNotify[NumberRecordNotifications];	// Each notify element
        public AutoResetEvent NotificationEvent = null;						// Will be signaled by notify event
        private Thread NotifyThread = null;							// Capture thread
        private ArrayList WaveFormats = new ArrayList();
        private WaveFormat CurWaveFormat = new WaveFormat();
        private FileStream WaveFile = null;							// Stream to write wave file into
        private BinaryWriter Writer = null;							// Writer used to write data into wave file
        /// <summary>
        /// Static, so getVoice on any instance returns the amplitude last measured by whichever
        /// recorder ran calcVoice.
        /// </summary>
        private static uint curVoice = 0;
        private ArrayList errorList = new ArrayList();
        private int testTime = 10;

        private Queue<byte[]> tmp = new Queue<byte[]>();            //写文件的缓存队列

        /// <summary>
        /// new Record() calls this overload, because C# prefers it over the one whose parameters
        /// all have defaults; it leaves the format blank and the device at its initial value.
        /// </summary>
        public Record()
        {
            initWaveFormatList();

        }

        /// <summary>
        /// 开始写文件
        /// </summary>
        public void startWrite()
        {
            writeToFile = true;
        }

        /// <summary>
        /// The format list must exist before setWaveFormat indexes it. That index counts only
        /// formats the probe accepted, so 0 is the first supported one, not necessarily 48000 Hz
        /// stereo.
        /// </summary>
        public Record(int device = 0, int format = 0, int testTime = 10)
        {
            initWaveFormatList();
            setWaveFormat(format);
            setDevice(device);
            this.testTime = testTime;
        }

        /// <summary>
        /// 开始录音
        /// </summary>
        /// <returns>被录音的文件名</returns>
        public string start(string filename)
        {
            // The file and Writer are created before the capture thread starts, so a later
            // startWrite has a writer to use.
            CreateRIFFWave(filename);
            CreateCaptureBuffer();
            AppBuffer.Start(true);
            return filename;
        }

        /// <summary>
        /// 停止录音
        /// </summary>
        /// <returns>保存结果</returns>
        public bool stop()
        {
            // Returns false when no capture is running, so a second stop, or the finalizer after
            // stop, does nothing.
            if (!IsCaptureWav)
                return false;

            if (NotifyThread.IsAlive) NotifyThread.Abort();
            NotifyThread = null;
            AppBuffer.Stop();			// Stop buffer

            // Reads any whole segments left after the buffer stops, so the tail reaches the file
            // when writeToFile is set.
            RecordCapturedData();

            // Offsets 4 and 40 hold the RIFF and data sizes of the 44-byte header; a file of 88244
            // bytes gets 88236 and 88200.
            Writer.Seek(4, SeekOrigin.Begin);
            Writer.Write((int)(WaveFile.Length - 8));	// RIFF length
            Writer.Seek(40, SeekOrigin.Begin);
            Writer.Write((int)(WaveFile.Length - 44));	// Data length
            Writer.Close();
            Writer = null;
            WaveFile = null;
            IsCaptureWav = false;
            return true;
        }

        public bool isRunning()
        {
            return IsCaptureWav;
        }

        /// <summary>
        /// 获取当前的振幅
        /// </summary>
        /// <returns></returns>
        public uint getVoice()
        {
            return curVoice;
        }
        /// <summary>
        /// 获取错误列表
        /// </summary>
        /// <returns></returns>
        public ArrayList getErrorList()
        {
            return errorList;
        }

        /// <summary>
        /// 设置当前使用设备
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool setDevice(int index)
        {
            AppDevice = new Microsoft.DirectX.DirectSound.Capture(Devices[index].DriverGuid);
            return true;
        }

        /// <summary>
        /// 获取所有设备列表
        /// </summary>
        /// <returns></returns>
        public ArrayList getDeviceList()
        {
            ArrayList backList = new ArrayList();
            if (Devices.Count > 0)
            {
                try
                {
                    foreach (DeviceInformation Device in Devices)
                    {
                        backList.Add(Device.Description);
                    }
                }
                catch
                { }
            }

            return backList;
        }

        /// <summary>
        /// 设置采集格式
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool setWaveFormat(int index)
        {
            CurWaveFormat = (WaveFormat)WaveFormats[index];
            return true;
        }

        /// <summary>
        /// 获取采集格式列表
        /// </summary>
        /// <returns></returns>
        public ArrayList getWaveFormatList()
        {
            ArrayList backList = new ArrayList();
            foreach (WaveFormat fm in WaveFormats)
            {
                // Example: 44100 Hz 16-bit stereo has 176400 bytes per second, shown as 172 after
                // integer division by 1024; the label reads mono for one channel and stereo
                // otherwise.
                backList.Add(string.Format("PCM {0} Hz, {1} 位 {2} {3} KB/秒",
                   fm.SamplesPerSecond, fm.BitsPerSample, fm.Channels == 1 ? "单声道" : "立体声", fm.AverageBytesPerSecond / 1024));
            }
            return backList;
        }

        /// <summary>
        /// 初始化设备的采集格式
        /// </summary>
        /// <returns></returns>
        private ArrayList initWaveFormatList()
        {
            WaveFormat Recordformat = new WaveFormat();
            Microsoft.DirectX.DirectSound.CaptureBufferDescription DSCaptureBufferDescription = new Microsoft.DirectX.DirectSound.CaptureBufferDescription();
            Microsoft.DirectX.DirectSound.CaptureBuffer Buffer = null;		//null if WaveFormat not supported by current device
            Recordformat.FormatTag = WaveFormatTag.Pcm;
            // Twenty probes: i / 4 picks one of five sample rates and 3 - i % 4 picks the mode.
            // Each rate therefore tries 16-bit stereo, 8-bit stereo, 16-bit mono and then 8-bit
            // mono; i = 6 gives 44100 Hz 16-bit mono.
            for (int i = 0; i < 20; i++)
            {
                int SampleRateId = i / 4;
                int ModeId = 3 - (i % 4);
                switch (SampleRateId)
                {
                    case 0: Recordformat.SamplesPerSecond = 48000; break;
                    case 1: Recordformat.SamplesPerSecond = 44100; break;
                    case 2: Recordformat.SamplesPerSecond = 22050; break;
                    case 3: Recordformat.SamplesPerSecond = 11025; break;
                    case 4: Recordformat.SamplesPerSecond = 8000; break;
                }
                switch (ModeId)
                {
                    case 0: Recordformat.BitsPerSample = 8; Recordformat.Channels = 1; break;
                    case 1: Recordformat.BitsPerSample = 16; Recordformat.Channels = 1; break;
                    case 2: Recordformat.BitsPerSample = 8; Recordformat.Channels = 2; break;
                    case 3: Recordformat.BitsPerSample = 16; Recordformat.Channels = 2; break;
                }
                Recordformat.BlockAlign = (short)(Recordformat.Channels * (Recordformat.BitsPerSample / 8));
                Recordformat.AverageBytesPerSecond = Recordformat.BlockAlign * Recordformat.SamplesPerSecond;

                DSCaptureBufferDescription.BufferBytes = Recordformat.AverageBytesPerSecond;
                DSCaptureBufferDescription.Format = Recordformat;
                try
                {
                    // A format is kept only if a one-second capture buffer can be created on the
                    // current device. Rejects are skipped, so the list keeps probe order minus the
                    // failures.
                    Buffer = new Microsoft.DirectX.DirectSound.CaptureBuffer(DSCaptureBufferDescription, AppDevice);
                    WaveFormats.Add(Recordformat);
                }
                catch
                {
                }
                if (Buffer != null) Buffer.Dispose();
            }
            return WaveFormats;
        }

        /// <summary>
        /// 创建采集BUFF
        /// </summary>
        private void CreateCaptureBuffer()
        {
            Microsoft.DirectX.DirectSound.CaptureBufferDescription DSCaptureBufferDescription = new Microsoft.DirectX.DirectSound.CaptureBufferDescription();

            if (AppBuffer != null)
            {
                AppBuffer.Dispose();
                AppBuffer = null;
            }
            // A segment is an eighth of a second but at least 1024 bytes, rounded down to whole
            // frames. For 44100 Hz 16-bit stereo, 176400 / 8 = 22050 is trimmed to 22048, giving a
            // 352768-byte buffer. For 8000 Hz 8-bit mono, 1000 is raised to 1024. A blank format
            // with BlockAlign 0 throws on the modulo.
            NotifySize = (1024 > (CurWaveFormat.AverageBytesPerSecond / 8)) ? 1024 : (CurWaveFormat.AverageBytesPerSecond / 8);
            NotifySize -= NotifySize % CurWaveFormat.BlockAlign;
            CaptureBufferSize = NotifySize * NumberRecordNotifications;
            DSCaptureBufferDescription.BufferBytes = CaptureBufferSize;
            DSCaptureBufferDescription.Format = CurWaveFormat;
            AppBuffer = new Microsoft.DirectX.DirectSound.CaptureBuffer(DSCaptureBufferDescription, AppDevice);
            NextCaptureOffset = 0;
            SampleCount = 0;
            InitNotifications();
        }

        /// <summary>
        /// 初始化采集缓冲
        /// </summary>
        private void InitNotifications()
        {
            // The thread is created only while none exists; IsCaptureWav is set before Start, so
            // the loop in WaitThread passes its first check.
            if (null == NotifyThread)
            {
                NotificationEvent = new AutoResetEvent(false);
                NotifyThread = new Thread(new ThreadStart(WaitThread));   // Create capture thread
                IsCaptureWav = true;
                NotifyThread.Start();
            }
            for (int i = 0; i < NumberRecordNotifications; i++)
            {
                // Each notification sits on the last byte of its segment: with NotifySize 1024 the
                // offsets are 1023, 2047 and so on up to 16383. All of them share the one
                // AutoResetEvent.
                PositionNotify[i].Offset = NotifySize * i + NotifySize - 1;
                PositionNotify[i].EventNotifyHandle = NotificationEvent.SafeWaitHandle.DangerousGetHandle();
            }
            if (null != AppNotify)
            {
                AppNotify.Dispose();
                AppNotify = null;
            }
            // The Notify is bound to the new buffer, and its positions are set before start calls
            // AppBuffer.Start.
            AppNotify = new Notify(AppBuffer);

            AppNotify.SetNotificationPositions(PositionNotify, NumberRecordNotifications);
        }

        /// <summary>
        /// 等待采集状态改变事件
        /// </summary>
        private void WaitThread()
        {
            while (IsCaptureWav)
            {
                NotificationEvent.WaitOne(-1, true);
                RecordCapturedData();
            }
        }

        /// <summary>
        /// 读取采集数据，并判断振幅
        /// </summary>
        private void RecordCapturedData()
        {
            int cursor, readpos;

            AppBuffer.GetCurrentPosition(out readpos, out cursor);
            // The distance from the last read to the cursor wraps around the buffer and is cut to
            // whole segments. With a 16384-byte buffer, 1024-byte segments, offset 15360 and
            // cursor 2100: 2100 - 15360 + 16384 = 3124, trimmed to 3072. The offset then moves to
            // 2048.
            int lockSize = cursor - NextCaptureOffset;
            if (lockSize < 0) lockSize += CaptureBufferSize;
            lockSize -= (lockSize % NotifySize);
            // Returning here means calcVoice never receives an empty array from this path.
            if (0 == lockSize) return;

            byte[] CaptureData = (byte[])AppBuffer.Read(NextCaptureOffset, typeof(byte), LockFlag.None, lockSize);
            calcVoice(CaptureData);
            if (writeToFile) Writer.Write(CaptureData, 0, CaptureData.Length);

            SampleCount += CaptureData.Length;
            NextCaptureOffset += CaptureData.Length;
            NextCaptureOffset %= CaptureBufferSize; // Circular buffer
        }

        /// <summary>
        /// 创建音频文件
        /// </summary>
        /// <param name="FileName"></param>
        private void CreateRIFFWave(string FileName)
        {
            if (Writer != null)
            {
                Writer.Close();
                Writer = null;
            }
            WaveFile = new FileStream(FileName, FileMode.Create);	// Open the file
            Writer = new BinaryWriter(WaveFile);

            char[] ChunkRiff = { 'R', 'I', 'F', 'F' };
            char[] ChunkType = { 'W', 'A', 'V', 'E' };
            char[] ChunkFmt = { 'f', 'm', 't', ' ' };
            char[] ChunkData = { 'd', 'a', 't', 'a' };
            // The fields written below follow the WAV fmt chunk: format tag 1 for PCM, channels,
            // sample rate, byte rate, bytes per frame and bits per sample.
            short shPad = 1;	// File padding
            int nFormatChunkLength = 0x10;	// Format chunk length.
            int nLength = 0;	// File length, minus first 8 bytes of RIFF description.
            // Bytes per frame across all channels: 1 for 8-bit mono, 2 for 8-bit stereo or 16-bit
            // mono, 4 for 16-bit stereo, and 0 for any other mix.
            short shBytesPerSample = 0;	// Bytes per sample.

            // How many bytes per sample?
            if (8 == CurWaveFormat.BitsPerSample && 1 == CurWaveFormat.Channels)
                shBytesPerSample = 1;
            else if ((8 == CurWaveFormat.BitsPerSample && 2 == CurWaveFormat.Channels) ||
                (16 == CurWaveFormat.BitsPerSample && 1 == CurWaveFormat.Channels))
                shBytesPerSample = 2;
            else if (16 == CurWaveFormat.BitsPerSample && 2 == CurWaveFormat.Channels)
                shBytesPerSample = 4;

            // Whack out the RIFF header, little endian.

            Writer.Write(ChunkRiff);
            // Placeholder RIFF size, patched in stop once the file length is known.
            Writer.Write(nLength);

            // writing the word "WAVE"
            Writer.Write(ChunkType);

            // writing the format tag "FMT"
            Writer.Write(ChunkFmt);
            // The header totals 44 bytes: 12 for the RIFF and WAVE tags, 24 for the fmt chunk and
            // 8 for the data tag and size. That is why stop writes the data size at offset 40.
            Writer.Write(nFormatChunkLength);

            // Write out the fmt chunk info. This chunk is 0x10 bytes wide. All fields
            // are shorts except m_nSamplesPerSec and m_nAvgBytesPerSec, which are two-word
            // (int) quantities.
            Writer.Write(shPad);
            Writer.Write((short)CurWaveFormat.Channels);
            Writer.Write(CurWaveFormat.SamplesPerSecond);
            Writer.Write(CurWaveFormat.AverageBytesPerSecond);
            Writer.Write(shBytesPerSample);
            Writer.Write((short)CurWaveFormat.BitsPerSample);

            // "DATA"
            Writer.Write(ChunkData);
            Writer.Write((int)0);	// Sample count.
        }

        /// <summary>
        /// 判断振幅
        /// </summary>
        /// <param name="CaptureData"></param>
        /// <returns></returns>
        public uint calcVoice(Byte[] CaptureData)
        {
            // Reads the first two bytes of each four-byte group as a signed 16-bit value, which
            // for 16-bit stereo is one channel of each frame; trailing bytes that don't fill a
            // group are skipped.
            double[] ch = new double[CaptureData.Length / 4];
            int i = 0;
            for (int j = 0; j + 3 < CaptureData.Length; j += 4)
            {
                ch[i] = BitConverter.ToInt16(CaptureData, j);
                i++;
            }
            double sum = 0;
            foreach (double d in ch)
            {
                if (d > 0) sum += d; else sum += -d;
            }
            // The result is the mean absolute value: samples 100, -300 and 200 give 600 / 3 = 200.
            uint voice = (uint)(sum / ch.Length);
            curVoice = voice;
            return voice;

        }

        ~Record()
        {
            stop();
        }


    }
}
