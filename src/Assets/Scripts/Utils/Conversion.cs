/*
 * Converts projected Lambert coordinates in meters to longitude and latitude in degrees, using the
 * inverse Lambert conformal conic formulas and the constants below. The x, y overload does the
 * projection math and calls the iterative latitude solver, and the GPSCoords overload forwards to
 * it.
 */
using System;

public class Conversion
{
    static double M_PI_2 = Math.PI / 2.0;
    static double DEFAULT_EPS = 1e-10;


    static double E_WGS84 = 0.08181919106;               //-- WGS84: npm exec mathjs "atan(sqrt(0.00669437999014133))" = 0.08181919106 (codata software) or  0.081819190842621 (49/617) or (36/440)
    static double E2 = E_WGS84 / 2.0;

    static double LON_MERID_IERS = 0.0523598775598299;   //-- λ merid = 0.0872664625996667 or 0.0523598775598299 (18/60 RAD Merid IERS) :  http://geodesie.ign.fr/contenu/fichiers/documentation/algorithmes/notice/NTG_71.pdf
    static double N = 0.725607765;                       //-- NTF   Nord: 0.725607765
    static double C = 11754255.426;                      //-- NTF   Nord: 11754255.426
    static double XS = 700000.0;                         //-- NTF   Nord: 700000.0
    static double YS = 12655612.050;                     //-- NTF   Nord: 12655612.050


    /// <summary>
    /// Recovers geodetic latitude in radians from isometric latitude by fixed-point iteration. It
    /// starts from the spherical value and applies the ellipsoid correction to each previous
    /// estimate until two successive estimates differ by at most 1e-10 rad.
    /// </summary>
    private static double latitudeFromLatitudeISO(double latIso)
    {
        double L0 = 2 * Math.Atan(Math.Exp(latIso)) - M_PI_2;
        double L1 = 2 * Math.Atan(Math.Pow((1 + E_WGS84 * Math.Sin(L0)) / (1 - E_WGS84 * Math.Sin(L0)), E2) * Math.Exp(latIso)) - M_PI_2;

        double delta = Math.Abs(L1 - L0);

        while (delta > DEFAULT_EPS)
        {
            L0 = L1;
            L1 = 2 * Math.Atan(Math.Pow((1 + E_WGS84 * Math.Sin(L0)) / (1 - E_WGS84 * Math.Sin(L0)), E2) * Math.Exp(latIso)) - M_PI_2;

            delta = Math.Abs(L1 - L0);
        }
        return L1;

    }


    private static double RadianToDegree(double angle)
    {
        return angle * (180.0 / Math.PI);
    }

    // Conversion from
    // Lambert 93 to WSG84
    public static (double longitude, double latitude) Lambert93ToWGS84(GPSCoords coords)
    {
            // The longitude field is read as easting x and the latitude field as northing y.
            return Lambert93ToWGS84(coords.longitude, coords.latitude);
    }

    public static (double longitude, double latitude) Lambert93ToWGS84(double x, double y)
    {
        //---- WGS84  
        double dx = x - XS;
        double dy = y - YS;

        // R is the distance from the projection pole and gamma is the angle from the central
        // meridian. Isometric latitude follows from ln(R/C) divided by the cone constant N.
        double R = Math.Sqrt(dx * dx + dy * dy);
        double gamma = Math.Atan(dx / -dy);
        double latIso = -1.0 / N * Math.Log(Math.Abs(R / C));

        // longitude
        double Lon = RadianToDegree(LON_MERID_IERS + gamma / N);
        double Lat = RadianToDegree(latitudeFromLatitudeISO(latIso));
        return (Lon, Lat);
    }

}
