/*
 * Tracks one outgoing command and its retry timing. A sender polls TimeToSend, which gives true on
 * the first poll and true again once waitTime passes with tries left. It gives null once MaxTries
 * are used up, and false otherwise. Setting ResponseReceived to true releases ReceivedEvent and
 * cancels the token, so a waiting sender can stop on either.
 */
namespace DopplerDFLibrary
{
    internal class SendMessage
    {
        public byte[] CmdBytes { get; set; }
        public int CmdId { get; set; }
        System.TimeSpan waitTime = TimeSpan.FromSeconds(defaultWaitSeconds);
        public TimeSpan WaitTime { get => waitTime; set => waitTime = value; }
        /// <summary>
        /// Allows each try waitTime plus half a second, using the current waitTime, which grows on
        /// each resend; the default 3 s with MaxTries 1 gives 3.5 s.
        /// </summary>
        public TimeSpan MaxWaitTime { get => TimeSpan.FromSeconds(MaxTries * (waitTime.TotalSeconds + 0.5)); }
        
        DateTime timeSent;
        int tries = 0;
        const int defaultWaitSeconds = 3;
        private SemaphoreSlim receivedEvent;


        public SemaphoreSlim ReceivedEvent { get => receivedEvent;  }
        public bool ResponseReceived
        {
            set
            {
                if (value == true)
                {
                    // The semaphore's maximum is one, so releasing it a second time throws
                    // SemaphoreFullException.
                    receivedEvent.Release();
                    cts.Cancel();
                }
            }
        }
        public CancellationToken CancellationToken { get => cts.Token;  }
        public int MaxTries { get; set; } = 1;

        readonly CancellationTokenSource cts = new();

        public SendMessage()
        {
            receivedEvent = new SemaphoreSlim(0, 1);
        }

        public SendMessage(int waitTime)
        {
            this.waitTime = TimeSpan.FromSeconds(waitTime);
            receivedEvent = new SemaphoreSlim(0, 1);
        }
       

        public bool? TimeToSend 
        {  
            get
            {
                
                if (tries == 0)
                {
                    tries++;
                    timeSent = DateTime.Now;
                    return true;
                }
                else if (DateTime.Now - timeSent > waitTime)
                {
                    if (tries >= MaxTries)
                    {
                        log.Info($"Command {DFParameters.CommandStringDictionary[CmdId]} not sent after {tries} tries");
                        return null;
                    }
                    else
                    {
                        tries++;
                        // Each resend widens the wait by 500 ms: from the default 3 s, the second
                        // try waits 3.5 s and the third 4 s.
                        waitTime += TimeSpan.FromMilliseconds(500);
                        timeSent = DateTime.Now;
                        log.Info($"Resend command = {DFParameters.CommandStringDictionary[CmdId]} at {timeSent.ToString("HH:mm:ss.f")} after {tries - 1} tries");
                        return true;
                    }
                }
                else
                    return false;
            }
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    }
}
