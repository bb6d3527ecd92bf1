/*
 * Abstract base whose OnError raises ErrorOccurred with empty arguments; errNum is not passed on.
 */
namespace DopplerDFLibrary.GeographicConversions
{
    internal abstract class GeoConversion
    {
        public event EventHandler ErrorOccurred;

        protected virtual void OnError(int errNum)
        {
            ErrorOccurred?.Invoke(this, new EventArgs());
        }
    }
}
