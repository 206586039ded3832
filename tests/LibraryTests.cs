/*
 * Checks the shared geometry and file helpers against hand-worked values: Lambert 93 to longitude
 * and latitude, ray and segment intersections, the crossing test behind point-in-polygon checks,
 * Douglas-Peucker simplification, a centre and radius, quadtree node addressing and DDS header
 * parsing. Each test builds its own input, and the DDS test deletes the temporary file it writes.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The library code: Lambert 93 conversion, geometry, quadtree, DDS headers.
/// </summary>
public class LibraryTests
{
    [Fact]
    public void Lambert93ToWGS84_GivesTheProjectionOriginAndAKnownPoint()
    {
        // (700000, 6600000) are the Lambert 93 false easting and northing, so they must map back
        // to the projection's origin, 3° E and 46.5° N.
        var (lon, lat) = Conversion.Lambert93ToWGS84(700000, 6600000);
        Assert.Equal(3.0, lon, 5);
        Assert.Equal(46.5, lat, 5);

        // 2 deg E, 48 deg N projected with the IGN formulas
        (lon, lat) = Conversion.Lambert93ToWGS84(new GPSCoords(625422.40f, 6767095.93f));
        // Only 3 decimals, because the input arrives as float GPSCoords and floats near 6.7
        // million are spaced 0.5 apart.
        Assert.Equal(2.0, lon, 3);
        Assert.Equal(48.0, lat, 3);
    }

    [Fact]
    public void Geometry_RayPlaneAndSegmentIntersections()
    {
        // The ray starts at (0, 10, 0) and falls one unit for each unit it moves along x, so it
        // meets the plane y = 0 at x = 10.
        Vector3? lHit = Geometry.GetRayPlaneIntersectionPoint(Vector3.zero, Vector3.up, new Vector3(0, 10, 0), new Vector3(1, -1, 0));
        Assert.True(lHit.HasValue);
        Assert.Equal(10f, lHit.Value.x, 3);
        Assert.Equal(0f, lHit.Value.y, 3);
        // A ray parallel to the plane never meets it, and the result is null.
        Assert.Null(Geometry.GetRayPlaneIntersectionPoint(Vector3.zero, Vector3.up, new Vector3(0, 10, 0), Vector3.right));
        // The plane behind the ray's origin
        Assert.Null(Geometry.GetRayPlaneIntersectionPoint(Vector3.zero, Vector3.up, new Vector3(0, 10, 0), new Vector3(1, 1, 0)));

        Assert.True(Geometry.Intersects(new Vector3(0, 0, 0), new Vector3(2, 0, 2), new Vector3(0, 0, 2), new Vector3(2, 0, 0)));
        Assert.False(Geometry.Intersects(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 2), new Vector3(1, 0, 2)));
    }

    [Fact]
    public void Geometry_HorizRightIntersects_CountsPolygonCrossings()
    {
        // A point is inside the square when a ray going right crosses an odd number of its edges
        var lSquare = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10), new Vector3(0, 0, 0) };
        int Crossings(Vector3 p)
        {
            int lCount = 0;
            for (int i = 0; i < lSquare.Count - 1; i++)
            {
                if (Geometry.HorizRightIntersects(p, lSquare[i], lSquare[i + 1]))
                {
                    lCount++;
                }
            }
            return lCount;
        }
        // At z = 5, a ray going right from x = 5 crosses only the east edge; from x = -5 it
        // crosses the west and east edges; from x = 15, or from z = 20 above the square, it
        // crosses none.
        Assert.Equal(1, Crossings(new Vector3(5, 0, 5)));
        Assert.Equal(2, Crossings(new Vector3(-5, 0, 5)));
        Assert.Equal(0, Crossings(new Vector3(15, 0, 5)));
        Assert.Equal(0, Crossings(new Vector3(5, 0, 20)));

        // A slanted edge: the side of the point decides
        Assert.True(Geometry.HorizRightIntersects(new Vector3(1, 0, 5), new Vector3(0, 0, 0), new Vector3(4, 0, 10)));
        // At z = 5 the slanted edge lies at x = 2, so only a point left of it (x = 1) sends a
        // rightward ray across it.
        Assert.False(Geometry.HorizRightIntersects(new Vector3(3, 0, 5), new Vector3(0, 0, 0), new Vector3(4, 0, 10)));
    }

    [Fact]
    public void Geometry_DouglasPeuckerKeepsTheSpike_CentroidAndRadius()
    {
        var lPoints = new List<Vector3> { new Vector3(0, 0, 0), new Vector3(1, 0, 0.01f), new Vector3(2, 0, 0), new Vector3(3, 0, 5), new Vector3(4, 0, 0) };
        // With (3, 0, 5) kept 5 units off the end-to-end chord, the span 0..3 keeps (2, 0, 0),
        // which lies about 1.7 off its chord, while (1, 0, 0.01) lies only 0.01 off the chord from
        // 0 to 2 and is dropped.
        List<Vector3> lKept = Geometry.DouglasPeucker(lPoints, 0, lPoints.Count - 1, 0.1f);
        Assert.Equal(new[] { lPoints[0], lPoints[2], lPoints[3], lPoints[4] }, lKept.ToArray());

        // The expected centre (1, 0, 2) is not the mean of the points, (4/3, 0, 4/3); every point
        // lies √5 from it, and the radius comes back in the x of the second vector.
        Vector3[] lResult = Geometry.GetCentroidAndMaxRadius(new List<Vector3> { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 0, 4) });
        Assert.Equal(new Vector3(1, 0, 2), lResult[0]);
        Assert.Equal(Mathf.Sqrt(5f), lResult[1].x, 4);
    }

    [Fact]
    public void QuadTree_ChildAABBLeafAndLevel()
    {
        // Each digit after the leading "0" picks a quadrant of the 5000-unit root: "1" the low-x
        // low-z child, centred 1250 from the middle with half the size, and "2" the high-x high-z
        // one. The level is the code's length, and a code is a leaf at the depth of 12.
        QuadTree lTree = new QuadTree(new Bounds(Vector3.zero, new Vector3(5000, 1, 5000)), 12);
        Bounds lChild = lTree.GetAABB("01");
        Assert.Equal(new Vector3(-1250, 0, -1250), lChild.center);
        Assert.Equal(new Vector3(2500, 1, 2500), lChild.size);
        Assert.Equal(new Vector3(1250, 0, 1250), lTree.GetAABB("02").center);
        Assert.Equal(3, lTree.GetLevel("012"));
        Assert.False(lTree.IsLeaf("012"));
        Assert.True(lTree.IsLeaf("012301230123"));
        Assert.Equal(new[] { "010", "011", "012", "013" }, lTree.GetChildren("01"));

        // A root away from the origin: the nodes move with it
        lTree = new QuadTree(new Bounds(new Vector3(1000, 4, -2000), new Vector3(5000, 1, 5000)), 12);
        Assert.Equal(new Vector3(1000, 4, -2000), lTree.GetAABB("0").center);
        // Child "01" is the root's centre moved by (-1250, 0, -1250), and it keeps the root's y of
        // 4.
        Assert.Equal(new Vector3(-250, 4, -3250), lTree.GetAABB("01").center);
    }

    [Fact]
    public void DDSHandler_ReadsSizeAndFormatFromTheHeader()
    {
        // A 128-byte DDS header followed by 16 data bytes: the height goes at byte 12, the width
        // at byte 16 (0x80 = 128) and the four-character code at byte 84, so byte 128 is the first
        // data byte.
        byte[] lFile = new byte[128 + 16];
        lFile[12] = 64;                 // height
        lFile[16] = 0x80;               // width 128
        System.Text.Encoding.ASCII.GetBytes("DXT5").CopyTo(lFile, 84);
        lFile[128] = 7;
        string lPath = Path.GetTempFileName();
        File.WriteAllBytes(lPath, lFile);

        DDSInfoAndData lInfo = DDSHandler.ReadDDSInfoAndDataFromFile(lPath);
        Assert.Equal(128, lInfo.width);
        Assert.Equal(64, lInfo.height);
        Assert.Equal(TextureFormat.DXT5, lInfo.format);
        Assert.Equal(16, lInfo.imageDataBytes.Length);
        Assert.Equal(7, lInfo.imageDataBytes[0]);

        System.Text.Encoding.ASCII.GetBytes("DXT1").CopyTo(lFile, 84);
        Assert.Equal(TextureFormat.DXT1, DDSHandler.GetDDSInfoFromBytes(lFile).format);
        File.Delete(lPath);
    }
}
