// Replacement for the ConvertGPS library: UTM <-> WGS84 conversion, the math handed to ProjNET.
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace ConvertGPS
{
    public enum UTMLat { Default = 0, Latitude, V }

    public class UTM
    {
        public UTM(double northing, double easting, int zone) : this(northing, easting, zone, UTMLat.Default) { }

        public UTM(double northing, double easting, int zone, UTMLat latitudeBand)
        {
            Northing = northing;
            Easting = easting;
            Zone = zone;
        }

        public double Northing { get; private set; }
        public double Easting { get; private set; }
        public int Zone { get; private set; }
    }

    public class LatLng
    {
        public LatLng(double latitude, double longitude, int zone)
        {
            Latitude = latitude;
            Longitude = longitude;
            Zone = zone;
        }

        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public int Zone { get; private set; }
    }

    public class GPS
    {
        private static ICoordinateTransformation Transformation(int zone, bool toUtm)
        {
            CoordinateSystem utm = ProjectedCoordinateSystem.WGS84_UTM(zone, true);
            CoordinateSystem wgs84 = GeographicCoordinateSystem.WGS84;
            CoordinateTransformationFactory factory = new CoordinateTransformationFactory();
            return toUtm ? factory.CreateFromCoordinateSystems(wgs84, utm) : factory.CreateFromCoordinateSystems(utm, wgs84);
        }

        public LatLng ToLatLng(UTM utm)
        {
            double[] lngLat = Transformation(utm.Zone, false).MathTransform.Transform(new double[] { utm.Easting, utm.Northing });
            return new LatLng(lngLat[1], lngLat[0], utm.Zone);
        }

        public UTM ToUTM(LatLng latLng)
        {
            double[] eastNorth = Transformation(latLng.Zone, true).MathTransform.Transform(new double[] { latLng.Longitude, latLng.Latitude });
            return new UTM(eastNorth[1], eastNorth[0], latLng.Zone);
        }
    }
}
