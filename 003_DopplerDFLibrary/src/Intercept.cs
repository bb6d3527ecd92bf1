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
            // Each assignment opens a new writer, creating or overwriting that file.
            set { tempBearingFileName = value; bearingFileStream = new StreamWriter(tempBearingFileName); }
        }
        [JsonIgnore]
        public string TempAudioFileName { get; set; }
        [JsonIgnore]
        private StreamWriter bearingFileStream;
        [JsonIgnore]
        public StreamWriter BearingFileStream { get { return bearingFileStream; } }
    }
}
