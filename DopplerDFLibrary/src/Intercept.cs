using System.IO;
using Newtonsoft.Json;

namespace DopplerDFLibrary
{
    public class Intercept : IIntercept
    {
        /// <summary>
        /// Temp names and the writer stay out of serialized JSON.
        /// </summary>
        [JsonIgnore]
        private string tempBearingFileName;
        [JsonIgnore]
        public string TempBearingFileName
        {
            get { return tempBearingFileName; }
            // Each assignment closes the earlier writer and opens a new one, creating or overwriting that file.
            set { tempBearingFileName = value; bearingFileStream?.Dispose(); bearingFileStream = new StreamWriter(tempBearingFileName); }
        }
        [JsonIgnore]
        public string TempAudioFileName { get; set; }
        [JsonIgnore]
        private StreamWriter bearingFileStream;
        [JsonIgnore]
        public StreamWriter BearingFileStream { get { return bearingFileStream; } }
    }
}
