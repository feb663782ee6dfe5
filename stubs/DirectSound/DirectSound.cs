// Stand-in for Managed DirectX sound capture (Microsoft.DirectX.DirectSound), which no package
// registry serves and which needs a sound card. It holds only what SyvoRia's Record calls, and acts
// as one capture device: a started CaptureBuffer fills in real time with the data of the WAV file
// named by DIRECTSOUND_CAPTURE_FILE (played once, then silence; all silence when it is unset) and
// signals the notifications it passes.
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.DirectX.DirectSound
{
    public enum WaveFormatTag { Pcm = 1 }

    public enum LockFlag { None = 0 }

    public struct WaveFormat
    {
        public WaveFormatTag FormatTag;
        public int SamplesPerSecond;
        public short BitsPerSample;
        public short Channels;
        public short BlockAlign;
        public int AverageBytesPerSecond;
    }

    public struct BufferPositionNotify
    {
        public int Offset;
        public IntPtr EventNotifyHandle;
    }

    public class DeviceInformation
    {
        public Guid DriverGuid = Guid.Empty;
        public string Description = "Primary Sound Capture Driver";
    }

    /// <summary>The one capture device, the primary driver.</summary>
    public class CaptureDevicesCollection : IEnumerable
    {
        private DeviceInformation[] devices = { new DeviceInformation() };

        public int Count { get { return devices.Length; } }

        public DeviceInformation this[int index] { get { return devices[index]; } }

        public IEnumerator GetEnumerator()
        {
            return devices.GetEnumerator();
        }
    }

    public class Capture
    {
        /// <summary>
        /// The guid is ignored and no device is opened, unlike Managed DirectX, which opens the
        /// capture device the guid names.
        /// </summary>
        public Capture(Guid driverGuid)
        {
        }
    }

    public class CaptureBufferDescription
    {
        public int BufferBytes;
        public WaveFormat Format;
    }

    public class CaptureBuffer : IDisposable
    {
        private byte[] buffer;
        private WaveFormat format;
        private byte[] source = new byte[0];
        private long position;                         // bytes captured since Start
        internal BufferPositionNotify[] notifications = new BufferPositionNotify[0];
        internal EventWaitHandle[] signals = new EventWaitHandle[0];
        private Thread clock;
        private volatile bool running;

        public CaptureBuffer(CaptureBufferDescription description, Capture device)
        {
            buffer = new byte[description.BufferBytes];
            format = description.Format;
        }

        /// <summary>
        /// The looping argument is ignored: this stub always wraps round the buffer, whereas
        /// DirectSound stops a buffer started without looping when capture reaches its end.
        /// </summary>
        public void Start(bool looping)
        {
            string file = Environment.GetEnvironmentVariable("DIRECTSOUND_CAPTURE_FILE");
            source = string.IsNullOrEmpty(file) ? new byte[0] : WaveData(File.ReadAllBytes(file));
            position = 0;
            running = true;
            clock = new Thread(Run) { IsBackground = true };
            clock.Start();
        }

        public void Stop()
        {
            running = false;
            if (clock != null && clock != Thread.CurrentThread) clock.Join();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Capture position first, then read position; both are where capture has reached.</summary>
        public void GetCurrentPosition(out int capturePosition, out int readPosition)
        {
            lock (buffer)
            {
                capturePosition = readPosition = (int)(position % buffer.Length);
            }
        }

        /// <summary>
        /// The returned data type and lock flag are ignored and a byte array always comes back,
        /// whereas Managed DirectX builds an array of the type asked for.
        /// </summary>
        public Array Read(int offset, Type returnedDataType, LockFlag flag, int size)
        {
            byte[] data = new byte[size];
            lock (buffer)
            {
                for (int i = 0; i < size; i++) data[i] = buffer[(offset + i) % buffer.Length];
            }
            return data;
        }

        /// <summary>Moves the position on at the format's bytes per second and signals what it passes.</summary>
        private void Run()
        {
            DateTime start = DateTime.UtcNow;
            while (running)
            {
                Thread.Sleep(10);
                long now = (long)((DateTime.UtcNow - start).TotalSeconds * format.AverageBytesPerSecond);
                now -= now % Math.Max((int)format.BlockAlign, 1);
                long from;
                lock (buffer)
                {
                    from = position;
                    for (long p = from; p < now; p++) buffer[p % buffer.Length] = p < source.Length ? source[p] : (byte)0;
                    position = Math.Max(now, from);
                }
                BufferPositionNotify[] positions = notifications;
                EventWaitHandle[] handles = signals;
                for (int i = 0; i < positions.Length; i++)
                {
                    long passed = from + ((positions[i].Offset - from % buffer.Length) + buffer.Length) % buffer.Length;
                    if (passed < now) handles[i].Set();
                }
            }
        }

        /// <summary>The bytes of a WAV file's data chunk.</summary>
        private static byte[] WaveData(byte[] wav)
        {
            for (int at = 12; at + 8 <= wav.Length; at += 8 + BitConverter.ToInt32(wav, at + 4))
            {
                if (wav[at] == 'd' && wav[at + 1] == 'a' && wav[at + 2] == 't' && wav[at + 3] == 'a')
                {
                    byte[] data = new byte[Math.Min(BitConverter.ToInt32(wav, at + 4), wav.Length - at - 8)];
                    Array.Copy(wav, at + 8, data, 0, data.Length);
                    return data;
                }
            }
            return new byte[0];
        }
    }

    public class Notify : IDisposable
    {
        private CaptureBuffer buffer;

        public Notify(CaptureBuffer buffer)
        {
            this.buffer = buffer;
        }

        public void SetNotificationPositions(BufferPositionNotify[] positions, int count)
        {
            BufferPositionNotify[] copy = new BufferPositionNotify[count];
            EventWaitHandle[] signals = new EventWaitHandle[count];
            Array.Copy(positions, copy, count);
            for (int i = 0; i < count; i++)
            {
                // Signals the caller's event through its handle.
                signals[i] = new EventWaitHandle(false, EventResetMode.AutoReset);
                signals[i].SafeWaitHandle = new SafeWaitHandle(copy[i].EventNotifyHandle, false);
            }
            buffer.signals = signals;
            buffer.notifications = copy;
        }

        public void Dispose()
        {
        }
    }
}
