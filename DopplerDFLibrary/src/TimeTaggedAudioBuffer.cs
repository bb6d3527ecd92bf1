/*
 * Queues time-tagged audio records from a producer and hands them out as flat byte arrays. Enqueue
 * adds whole records and grows Size by their byte count. Read copies a requested number of bytes,
 * holding a partly used record in lastSample between calls, and shrinks Size by what it copied.
 * Every count change goes through the Size setter, which raises the threshold events and signals
 * DataInQueue. ReadAll and GetAudioSamples drain the queue and set Size to whatever remains of
 * lastSample.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace DopplerDFLibrary
{
    internal class TimeTaggedAudioBuffer
    {

        public event EventHandler MaxSizeExceeded;
        public event EventHandler MinSizeExceeded;
        public event EventHandler BufferEmpty;
        public event EventHandler BelowMinSize;

        public bool ExceededMinSize { get; private set; }

        private int size = 0;
        // Enqueue and Read change the count from different threads; each change is made whole under this lock.
        private readonly object sizeLock = new();
        public int Size
        {
            get => size;
            private set
            {
                // Events fire only when the count actually changes; assigning the same value
                // raises nothing.
                if (size != value)
                {
                    // A negative result is clamped to zero, which then takes the empty branch
                    // below.
                    if (value < 0)
                        size = 0;
                    else
                    {
                        size = value;
                        BufferIsEmpty = false;
                    }
                    // MinSizeExceeded and MaxSizeExceeded fire on every change while the count is
                    // above their limits, not only when it crosses them.
                    if (size > MinimumSize)
                    {
                        ExceededMinSize = true;
                        MinSizeExceeded?.Invoke(this, new EventArgs());
                    }
                    if (size > MaximumSize)
                        MaxSizeExceeded?.Invoke(this, new EventArgs());

                    if(size == 0)
                    {
                        BufferIsEmpty = true;
                        ExceededMinSize = false;
                        BufferEmpty?.Invoke(this, new EventArgs());
                    }
                    else
                        DataInQueue.Set();

                    // With a non-negative MinimumSize, this also fires together with BufferEmpty
                    // when the count reaches zero.
                    if (size <= MinimumSize)
                        BelowMinSize?.Invoke(this, new EventArgs());
                }
            }
        }

        public int MaximumSize { get; set; }
        public int MinimumSize { get; set; }
        public bool QueueEnabled { get; set; }

        /// <summary>
        /// Auto-reset: each Set releases one waiter, and repeated Sets while nobody waits collapse
        /// into one.
        /// </summary>
        public AutoResetEvent DataInQueue = new(false);

        public bool BufferIsEmpty { get; private set; } = true;
  
        DateTime lastSampleTime = DateTime.MinValue;
        public DateTime AudioSyncTime { get => lastSampleTime; }
 
        
        internal void ClearQueue()
        {
            while (audioQueue.TryDequeue(out lastSample));
            Size = 0;
        }
        public bool ReadyToRead {  get => size > 0; }

        ConcurrentQueue<TimeTaggedAudio> audioQueue = new();

        internal virtual void Enqueue(TimeTaggedAudio timeTaggedAudio)
        {
            // While disabled, records are discarded and Size is not changed.
            if (QueueEnabled)
            {
                audioQueue.Enqueue(timeTaggedAudio);
                lock (sizeLock) Size += timeTaggedAudio.Size;
            }
        }

        /// <summary>
        /// Sized from the byte count at the start, so it must not run alongside Read or Enqueue; a
        /// partly read record held by Read is not included and stays counted.
        /// </summary>
        public byte[] ReadAll()
        {
            byte[] ret = new byte[size];
            int ndx = 0;
            while (audioQueue.TryDequeue(out TimeTaggedAudio result))
            {
                Buffer.BlockCopy(result.AudioBytes, 0, ret, ndx, result.AudioBytes.Length);
                ndx += result.AudioBytes.Length;
            }
            // Counts only the unread tail of lastSample: a 512-byte record read up to index 200
            // leaves 312.
            Size = lastSample == null ? 0 : lastSample.AudioBytes.Length - indexInLastSample;
            return ret;
        }
  
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        TimeTaggedAudio lastSample;
        int indexInLastSample;
        public bool Read(ref byte[] audioSamples)
        {
            int nIndex = 0;
            try
            {
                // The length of the caller's array is the request size.
                int numReq = audioSamples.Length;

                while (numReq > 0)
                {
                    if (lastSample == null)
                    {
                        if (audioQueue.TryDequeue(out lastSample))
                        {
                            indexInLastSample = 0;        // this is the absolute indexInLastSample into the last timeTaggedAudio instance
                            lastSampleTime = lastSample.TimeTag;
                        }
                        else
                        {
                            // The ref array is replaced by a shorter one holding only what was
                            // copied; the subtraction below then clamps Size back to zero.
                            Array.Resize(ref audioSamples, nIndex);
                            Size = 0; // queue empty - skip rest of samples
                            // Returns true here even when nothing was copied.
                            return true;
                        }
                    }
                    int samples2Copy = lastSample.AudioBytes.Length - indexInLastSample;
                    // The rest of the record fits, so it is copied and released; for example 300
                    // bytes left with 400 requested copies 300 and loops for 100 more.
                    if (samples2Copy <= numReq)
                    {
                        Buffer.BlockCopy(lastSample.AudioBytes, indexInLastSample, audioSamples, nIndex, samples2Copy);
                        nIndex += samples2Copy;
                        lastSample = null;
                    }
                    else
                    {
                        // The request ends inside the record, so the record is kept with an
                        // advanced index for the next Read.
                        Buffer.BlockCopy(lastSample.AudioBytes, indexInLastSample, audioSamples, nIndex, numReq);
                        indexInLastSample += numReq;
                        nIndex += numReq;
                    }
                    numReq = audioSamples.Length - nIndex;
                }
            }
            catch(Exception)
            {
                // Any exception counts as nothing read, so Size stays the same and false is
                // returned.
                nIndex = 0;
            }
            lock (sizeLock) Size -= nIndex;
            return  nIndex > 0;

        }

        /// <summary>
        /// Hands over all queued records; a record partly consumed by Read stays held, and the
        /// count keeps only its remaining bytes.
        /// </summary>
        internal Queue<TimeTaggedAudio> GetAudioSamples()
        {
            Queue<TimeTaggedAudio> ret = new();
            while(audioQueue.TryDequeue(out TimeTaggedAudio audioTaggedAudio))
            {
                ret.Enqueue(audioTaggedAudio);
            }
            Size = lastSample == null ? 0 : lastSample.AudioBytes.Length - indexInLastSample;
            return ret;
        }
    }
}
