/*
 * Great-circle distance in kilometres between two latitude/longitude pairs given in degrees, using
 * the haversine formula on a sphere of radius 6371 km.
 */
using System;

namespace DormeLia.BLL_Track
{
    /// <summary>
    /// Calculates the distance between two points based on ther GPS coordinates
    /// </summary>
    public static class Haversine
    {
        private const double EarthRadiusKm = 6371;

        public static double Calculate(double lat1, double lon1, double lat2, double lon2)
        {
            double dLon = ToRadians(lon2 - lon1);

            double midPart = (Math.Pow(Math.Sin(ToRadians(lat2 - lat1) / 2), 2)
                + (Math.Cos(ToRadians(lat1)) * Math.Cos(ToRadians(lat2)) * Math.Pow(Math.Sin(dLon / 2), 2)));

            // Example: from (0,0) to (0,1), midPart is about 7.6e-5, c about 0.01745 rad, giving
            // about 111.2 km.
            double c = 2 * Math.Atan2(Math.Sqrt(midPart), Math.Sqrt(1 - midPart));
            return EarthRadiusKm * c;
        }

        public static double ToRadians(double angle)
        {
            return angle * (Math.PI / 180);
        }
    }
}
