/*
 * Pairs a latitude and a longitude as two public double fields, set together by the constructor.
 */
namespace DopplerDFLibrary.GeographicConversions
{
	internal struct GeoPoint
	{
		public double latitude;
		public double longitude;

		public GeoPoint(double lat, double lon)
		{
			latitude = lat;
			longitude = lon;
		}

    }
}
