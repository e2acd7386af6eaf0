/*
 * Plays one WAV or MP3 file through WASAPI in shared mode, on the endpoint picked by SetMMDevice
 * or otherwise the default render device, and can loop WAV files. Load builds a chain and
 * initializes a fresh WasapiOut with it: file reader, then SampleExtensibleChannel (float
 * conversion, mono-to-stereo, meter, volume), then NotifyingSampleProvider, then
 * SampleExtensibleToWaveProvider. SetMMDevice and IsLooped must be set before Load. Stop, Seek,
 * Position and Size later pick the stream by IsLooped. When playback stops, the device and file
 * are released and AudioStopped fires, so Load is needed again before the next Play.
 */
using System;
using System.Runtime;
using System.Windows.Threading;
using NAudio.FileFormats.Wav;
using NAudio.Wave.SampleProviders;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using AudioApplicationDataCOMDllLib;

namespace AudioDeviceManager
{
    /// <summary>
    /// Owns the playback device and the stream Load opened; CloseFile runs before every open, so at
    /// most one of fileStream and loopedFileStream is set at a time.
    /// </summary>
    public class NahimicAudioPlayer : IDisposable
    {
        /// <summary>
        /// Replaced on each Load and set to null when OnPlaybackStopped or Dispose releases it.
        /// </summary>
        IWavePlayer playbackDevice;
        WaveStream fileStream;
        /// <summary>
        /// Read when the file is opened and again by Stop, Seek, Position and Size, so changing it
        /// after Load makes those calls address the stream that was not opened.
        /// </summary>
        public bool IsLooped { get; set; }
        LoopStream loopedFileStream;
        public event EventHandler AudioStopped;
        /// <summary>
        /// Endpoint for the next device creation; null makes CreateDevice fall back to the default
        /// endpoint.
        /// </summary>
        MMDevice _MMDevice;

        public NahimicAudioPlayer()
            : base()
        {
        }

        ~NahimicAudioPlayer()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
        }
        // The bulk of the clean-up code is implemented in Dispose(bool)
        protected virtual void Dispose(bool bDisposing)
        {
            // Stopping rewinds the active stream before anything is released; the device and file
            // themselves are released only on the Dispose() path.
            Stop();
            if (bDisposing)
            {
                playbackDevice?.Dispose();
                playbackDevice = null;
                CloseFile();
            }
        }

        /*--<< Load >>-----------------------------*/
        public void Load(string fileName)
        {
            Load(fileName, null);
        }

        public void Load(string fileName, string forceApplicationName)
        {
            // Every Load starts from scratch: the previous stream is rewound and closed and the
            // old device disposed before a new device is created and the file opened.
            Stop();
            CloseFile();
            // A new device for the new file: the old one's stopped event, handled later, must not close it
            playbackDevice?.Dispose();
            playbackDevice = null;
            // The device takes _MMDevice as it is now, so SetMMDevice has to come before Load to
            // route this file.
            EnsureDeviceCreated();
            OpenFile(fileName, forceApplicationName);
        }

        public void SetMMDevice(string mmDeviceId)
        {
            MMDeviceEnumerator deviceEnum = new MMDeviceEnumerator();
            // A null id selects the current default render endpoint for the Multimedia role;
            // otherwise the id must name an endpoint the enumerator can find.
            if (mmDeviceId != null)
            {
                _MMDevice = deviceEnum.GetDevice(mmDeviceId);
            }
            else
            {
                _MMDevice = deviceEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }
        }

        private void CloseFile()
        {
            if (fileStream != null)
            {
                fileStream.Dispose();
                fileStream = null;
            }
            // Disposing the loop stream also disposes the WaveFileReader it wraps, through
            // LoopStream.Dispose.
            if (loopedFileStream != null)
            {
                loopedFileStream.Dispose();
                loopedFileStream = null;
            }
        }

        private void OpenFile(string fileName, string forceApplicationName)
        {
            // The sample chain is built first; the device is initialized with it only once the
            // forced application type is in place.
            var inputStream = CreateInputStream(fileName);
            var audioApplicationDataCOM = default(AudioApplicationDataCOM);
            // "Default" and "Communication" map to their enum values by exact, case-sensitive
            // match; any other string, for example "media", yields Media.
            if (forceApplicationName != null)
            {
                audioApplicationDataCOM = new AudioApplicationDataCOM();
                var type = EAudioApplicationType.Media;
                if (forceApplicationName.Equals(nameof(EAudioApplicationType.Default)))
                {
                    type = EAudioApplicationType.Default;
                }
                else if (forceApplicationName.Equals(nameof(EAudioApplicationType.Communication)))
                {
                    type = EAudioApplicationType.Communication;
                }

                audioApplicationDataCOM.SetForcedApplicationType(type);
            }

            // The forced type is held only while Init runs; finally clears it even when Init
            // throws.
            try
            {
                // The chain delivers 32-bit float or extensible samples, which
                // SampleExtensibleToWaveProvider checks and hands to WasapiOut as bytes.
                playbackDevice.Init(new SampleExtensibleToWaveProvider(inputStream));
            }
            finally
            {
                if (forceApplicationName != null)
                {
                    audioApplicationDataCOM.SetNoForcedApplicationType();
                }
            }
        }

        private ISampleProvider CreateInputStream(string fileName)
        {
            SampleExtensibleChannel sampleChannel = null;

            // IsLooped decides the stream kind here and also where Stop, Seek, Position and Size
            // look afterwards.
            if (IsLooped)
            {
                // stream for looping playback
                if (fileName.EndsWith(".wav"))
                {
                    // Only .wav can loop, and the extension test is case-sensitive, so "a.WAV"
                    // throws. The reader is wrapped without OpenWavStream's conversion, so its
                    // encoding must already be one SampleExtensibleChannel accepts.
                    var reader = new WaveFileReader(fileName);
                    loopedFileStream = new LoopStream(reader);
                }
                else
                {
                    throw new InvalidOperationException("Unsupported extension");
                }
                sampleChannel = new SampleExtensibleChannel(loopedFileStream);
            }
            else
            {
                // stream for one-time playback
                if (fileName.EndsWith(".wav"))
                {
                    // One-time playback takes .wav through OpenWavStream and .mp3 through
                    // Mp3FileReader; any other extension throws before a stream is opened.
                    this.fileStream = OpenWavStream(fileName);
                }
                else if (fileName.EndsWith(".mp3"))
                {
                    this.fileStream = new Mp3FileReader(fileName);
                }
                else
                {
                    throw new InvalidOperationException("Unsupported extension");
                }
                sampleChannel = new SampleExtensibleChannel(this.fileStream);
            }

            return new NotifyingSampleProvider(sampleChannel);
        }

        private static WaveStream OpenWavStream(string fileName)
        {
            WaveStream baseInputStream = new WaveFileReader(fileName);

            // PCM, Extensible and IEEE float pass through untouched. Any other encoding, such as a
            // compressed codec, is decoded to PCM by WaveFormatConversionStream.
            // BlockAlignReductionStream then buffers it so reads and seeks need not fall on block
            // boundaries.
            if (((baseInputStream.WaveFormat.Encoding != WaveFormatEncoding.Pcm) && (baseInputStream.WaveFormat.Encoding != WaveFormatEncoding.Extensible))
                && (baseInputStream.WaveFormat.Encoding != WaveFormatEncoding.IeeeFloat))
            {
                baseInputStream = WaveFormatConversionStream.CreatePcmStream(baseInputStream);
                baseInputStream = new BlockAlignReductionStream(baseInputStream);
            }
            return baseInputStream;
        }

        private void EnsureDeviceCreated()
        {
            if (playbackDevice == null)
            {
                CreateDevice();
            }
        }

        private void CreateDevice()
        {
            if (_MMDevice != null)
            {
                // Shared mode, event sync off, 300 ms latency; the constructor without an endpoint
                // uses the system default render device.
                this.playbackDevice = new WasapiOut(_MMDevice, AudioClientShareMode.Shared, false, 300);
            }
            else
            {
                this.playbackDevice = new WasapiOut(AudioClientShareMode.Shared, false, 300);
            }
        }

        #region Playback Control Methods
        /*-- Play --------------------------------------*/
        public bool Play()
        {
            // Returns false and does nothing when there is no device, no open stream, or playback
            // is already running. After a stop has released the device, it stays false until the
            // next Load.
            if ((playbackDevice != null) && ((fileStream != null) || (loopedFileStream != null)) &&
                (playbackDevice.PlaybackState != PlaybackState.Playing))
            {
                // Resuming from Paused keeps the handler added by the earlier Play. Subscribing
                // only from a stopped state keeps one handler per device, and OnPlaybackStopped
                // removes it.
                if (playbackDevice.PlaybackState != PlaybackState.Paused)
                {
                    playbackDevice.PlaybackStopped += OnPlaybackStopped;
                }

                playbackDevice.Play();
                return true;
            }
            return false;
        }

        /*-- Pause --------------------------------------*/
        public void Pause()
        {
            // Without a device this is a no-op.
            if (playbackDevice != null)
            {
                playbackDevice.Pause();
            }
        }

        /*-- Stop --------------------------------------*/
        public void Stop()
        {
            try
            {
                // Rewinds to byte 0 so the next Play starts at the beginning; any exception from
                // stopping or rewinding is swallowed.
                if (playbackDevice != null)
                {
                    playbackDevice.Stop();
                    if (IsLooped)
                    {
                        this.loopedFileStream.Position = 0;
                    }
                    else
                    {
                        this.fileStream.Position = 0;
                    }
                }
            }
            catch
            {
            }
        }

        /*-- Seek --------------------------------------*/
        public void Seek(int position)
        {
            // position is a byte offset into whichever stream IsLooped selects, not a sample or
            // time index.
            if (IsLooped)
            {
                loopedFileStream.Position = position;
            }
            else
            { 
                fileStream.Position = position;
            }
        }

        /*-- Position --------------------------------------*/
        public long Position
        {
            get
            {
                // Byte offset of the active stream, or 0 when nothing is loaded.
                if (IsLooped)
                {
                    if (loopedFileStream == null)
                    {
                        return 0;
                    }
                    return loopedFileStream.Position;
                }
                else
                {
                    if (fileStream == null)
                    {
                        return 0;
                    }
                    return fileStream.Position;
                }
            }
        }

        /*-- Size --------------------------------------*/
        public long Size
        {
            get
            {
                // Byte length of the active stream. With nothing loaded it reports 1 rather than
                // 0, so Position / Size gives 0 / 1 = 0 instead of dividing by zero.
                if (IsLooped)
                {
                    if (loopedFileStream == null)
                    {
                        return 1;
                    }
                    return loopedFileStream.Length;
                }
                else
                {
                    if (fileStream == null)
                    {
                        return 1;
                    }
                    return fileStream.Length;
                }
            }
        }


        /// <summary>
        /// Removing itself at once means each Play's subscription fires at most one cleanup.
        /// </summary>
        public void OnPlaybackStopped(object sender, EventArgs e)
        {
            ((IWavePlayer)sender).PlaybackStopped -= OnPlaybackStopped;
            // Invoke blocks until the cleanup below has run on the current thread's dispatcher.
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(() =>
            {
                // use CurrentDispatcher for NAudio's "Dispatcher exception"
                if (sender != playbackDevice)
                {
                    // A stop from a device that Load or Dispose has already replaced is ignored,
                    // so the current device and file stay open.
                    return;
                }

                try
                {
                    playbackDevice.Dispose();	// avoid TDR
                }
                catch { }

                // From here Play returns false until the next Load.
                playbackDevice = null;
                CloseFile();
                // Raised last, with the stopped device as sender, so handlers find the player
                // already released.
                AudioStopped?.Invoke(sender, e);
            }));
        }
        #endregion
    }

    /// <summary>
    /// Turns a byte-based wave provider into stereo float samples, with a volume control and a
    /// meter that reads the level before volume.
    /// </summary>
    public class SampleExtensibleChannel : ISampleProvider
    {
        private VolumeSampleProvider volumeProvider;
        private MeteringSampleProvider preVolumeMeter;
        public event EventHandler<StreamVolumeEventArgs> PreVolumeMeter
        {
            add { this.preVolumeMeter.StreamVolume += value; }
            remove { this.preVolumeMeter.StreamVolume -= value; }
        }
        private WaveFormat waveFormat;

        public SampleExtensibleChannel(IWaveProvider waveProvider)
        {
            ISampleProvider observedSampleProvider;
            // Integer PCM here means plain PCM, or Extensible below or above 32 bits. 8 and 16
            // bits use NAudio's converters and 24 bits the local
            // Pcm24BitExtensibleToSampleProvider. Any other depth, for example 20-bit Extensible
            // or 32-bit plain PCM, throws.
            if ((waveProvider.WaveFormat.Encoding == WaveFormatEncoding.Pcm) ||
                ((waveProvider.WaveFormat.Encoding == WaveFormatEncoding.Extensible) && (waveProvider.WaveFormat.BitsPerSample != 32))
                )
            {
                // input is in some PCM format
                if (waveProvider.WaveFormat.BitsPerSample == 8)
                {
                    observedSampleProvider = new Pcm8BitToSampleProvider(waveProvider);
                }
                else if (waveProvider.WaveFormat.BitsPerSample == 16)
                {
                    observedSampleProvider = new Pcm16BitToSampleProvider(waveProvider);
                }
                else if (waveProvider.WaveFormat.BitsPerSample == 24)
                {
                    observedSampleProvider = new Pcm24BitExtensibleToSampleProvider(waveProvider);
                }
                else
                {
                    throw new InvalidOperationException("Unsupported operation");
                }
            }
            else if ((waveProvider.WaveFormat.Encoding == WaveFormatEncoding.IeeeFloat) ||
                ((waveProvider.WaveFormat.Encoding == WaveFormatEncoding.Extensible) && (waveProvider.WaveFormat.BitsPerSample == 32))
                )
            {
                // IEEE float, or Extensible at 32 bits, is read as float samples directly.
                observedSampleProvider = new WaveToSampleProvider(waveProvider);
            }
            else
            {
                throw new ArgumentException("Unsupported source encoding");
            }

            // Mono to stereo if necessary
            if (observedSampleProvider.WaveFormat.Channels == 1)
            {
                // Only mono is widened; inputs with two or more channels pass as they are.
                observedSampleProvider = new MonoToStereoSampleProvider(observedSampleProvider);
            }
            // Captured after the mono-to-stereo step, so a mono file reports two channels.
            this.waveFormat = observedSampleProvider.WaveFormat;

            // Meter first, then volume: PreVolumeMeter reports the level before Volume scales it,
            // and Read returns the scaled samples.
            this.preVolumeMeter = new MeteringSampleProvider(observedSampleProvider);
            this.volumeProvider = new VolumeSampleProvider(this.preVolumeMeter);
        }

        public int Read(float[] buffer, int offset, int sampleCount)
        {
            return this.volumeProvider.Read(buffer, offset, sampleCount);
        }

        public WaveFormat WaveFormat { get { return this.waveFormat; } }

        public float Volume
        {
            get { return this.volumeProvider.Volume; }
            set { this.volumeProvider.Volume = value; }
        }
    }

    /// <summary>
    /// Repeats a wave stream by rewinding its source to 0 whenever a read returns nothing. Length
    /// and position are the source's, so Position wraps back to 0 after each pass.
    /// </summary>
    public class LoopStream : WaveStream
    {
        WaveStream sourceStream;

        /// <summary>
        /// Creates a new Loop stream
        /// </summary>
        /// <param name="sourceStream">The stream to read from. Note: the Read method of this stream should return 0 when it reaches the end
        /// or else we will not loop to the start again.</param>
        public LoopStream(WaveStream sourceStream)
        {
            this.sourceStream = sourceStream;
            this.EnableLooping = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The loop owns its source and disposes it along with itself.
                sourceStream.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Use this to turn looping on or off
        /// </summary>
        public bool EnableLooping { get; set; }

        /// <summary>
        /// Return source stream's wave format
        /// </summary>
        public override WaveFormat WaveFormat
        {
            get { return sourceStream.WaveFormat; }
        }

        /// <summary>
        /// LoopStream simply returns
        /// </summary>
        public override long Length
        {
            get { return sourceStream.Length; }
        }

        /// <summary>
        /// LoopStream simply passes on positioning to source stream
        /// </summary>
        public override long Position
        {
            get { return sourceStream.Position; }
            set { sourceStream.Position = value; }
        }

        /// <summary>
        /// Read the bytes to the buffer
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count)
        {          
            // Keeps reading until count bytes are filled. Example: count 1000 with 600 bytes left
            // reads 600 and then gets 0. It rewinds, reads 400 from the start and returns 1000.
            int totalBytesRead = 0;

            while (totalBytesRead < count)
            {
                int bytesRead = sourceStream.Read(buffer, offset + totalBytesRead,
                    count - totalBytesRead);
                if (bytesRead == 0)
                {
                    // Nothing read at position 0 means the source is empty, so breaking here
                    // avoids rewinding forever; with looping off, a short read ends the stream
                    // normally.
                    if (sourceStream.Position == 0 || !EnableLooping)
                    {
                        break;
                    }
                    // Position to the beginning of the stream if the stream has reached the end.
                    sourceStream.Position = 0;
                }
                totalBytesRead += bytesRead;
            }
            return totalBytesRead;
        }
    }

    /// <summary>
    /// Base for converters that read raw bytes from source into a reused buffer and return float
    /// samples; the reported format is extensible 32-bit at the source's rate and channel count.
    /// </summary>
    public abstract class SampleExtensibleProviderConverterBase : ISampleProvider
    {
        protected IWaveProvider source;
        private WaveFormat waveFormat;
        protected byte[] sourceBuffer;

        public SampleExtensibleProviderConverterBase(IWaveProvider source)
        {
            this.source = source;
            this.waveFormat = new WaveFormatExtensible(source.WaveFormat.SampleRate, 32, source.WaveFormat.Channels);
        }

        public WaveFormat WaveFormat
        {
            get { return this.waveFormat; }
        }

        protected void EnsureSourceBuffer(int sourceBytesRequired)
        {
            // The buffer is reused across reads and replaced by BufferHelpers.Ensure only when it
            // is smaller than needed.
            this.sourceBuffer = NAudio.Utils.BufferHelpers.Ensure(this.sourceBuffer, sourceBytesRequired);
        }

        public abstract int Read(float[] buffer, int offset, int count);
    }

    public class Pcm24BitExtensibleToSampleProvider : SampleExtensibleProviderConverterBase
    {
        /// <summary>
        /// Converts from 24 bit pcm to 32 bit floating point samples
        /// </summary>
        /// <param name="source">Source stream</param>
        public Pcm24BitExtensibleToSampleProvider(IWaveProvider source)
            : base(source)
        {
        }

        /// <summary>
        /// Reads bytes from this Sample Provider
        /// </summary>
        /// <param name="buffer">Sample Provider buffer</param>
        /// <param name="offset">Offset within buffer</param>
        /// <param name="count">Number of bytes required</param>
        /// <returns>Number of bytes read</returns>
        public override int Read(float[] buffer, int offset, int count)
        {
            // count counts output samples, and each needs three source bytes, so 1024 samples read
            // 3072 bytes.
            var sourceBytesRequired = count * 3; // 24 bit source
            this.EnsureSourceBuffer(sourceBytesRequired);
            var bytesRead = this.source.Read(this.sourceBuffer, 0, sourceBytesRequired);
            var outputIndex = offset;
            for (int n = 0; n < bytesRead; n += 3)
            {
                // Samples are little-endian 24-bit. Casting the top byte to sbyte carries the
                // sign, and dividing by 0x800000 (8388608) scales to [-1, 1). Example: bytes 00 00
                // 80 give -8388608, that is -1.0; bytes FF FF 7F give 8388607, about 0.99999988.
                buffer[outputIndex] = (((sbyte)this.sourceBuffer[n + 2] << 16)
                                    | (this.sourceBuffer[n + 1] << 8)
                                    | this.sourceBuffer[n])
                                    / (float)0x800000;

                outputIndex++;
            }
            // Returns samples written, not bytes: 3072 bytes read become 1024.
            return bytesRead / 3;
        }
    }

    /// <summary>
    /// Presents a float sample provider as bytes for WasapiOut.Init. It reinterprets and never
    /// converts, so the source must already be float or extensible.
    /// </summary>
    public class SampleExtensibleToWaveProvider : IWaveProvider
    {
        private ISampleProvider source;

        public SampleExtensibleToWaveProvider(ISampleProvider source)
        {
            var sourceWaveFormat = source.WaveFormat;
            if (sourceWaveFormat.Encoding != WaveFormatEncoding.IeeeFloat && sourceWaveFormat.Encoding != WaveFormatEncoding.Extensible)
            {
                throw new ArgumentException("Must be already floating point");
            }
            this.source = source;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            // WaveBuffer overlays a float view on the same byte array, so samples land directly in
            // buffer. Byte offsets and counts are divided by 4: 4096 bytes at offset 8 become 1024
            // samples at float index 2, and 1024 samples read return 4096.
            var waveBuffer = new WaveBuffer(buffer);
            var samplesRequired = count / 4;
            var samplesRead = source.Read(waveBuffer.FloatBuffer, offset / 4, samplesRequired);
            return samplesRead * 4;
        }

        public WaveFormat WaveFormat { get { return source.WaveFormat; } }
    }

}
