using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The terrain of the test run: the whole pyramid "0" (level 1, 50 m everywhere) and its four children
/// "00".."03" (level 2), whose heightmap gives row * 10 + col metres at (row, col) of its 65 x 65 grid;
/// and, under the map tests' hike, a plateau of finest tiles (level 12) at PlateauAltitude metres.
/// Heightmaps are in the 67 x 67 format (the grid inside a border, altitudes + 1000 times 6), with a forest mask.
/// The pyramid's top left corner is Lambert 93 (680000, 6863000), so the kiosk (1000000, 6543000) is at world (0, 0).
/// </summary>
public static class TestTerrain
{
    public static readonly string[] Tiles = { "0", "00", "01", "02", "03" };
    public const int PlateauAltitude = 64;

    public static void Write(string pDir)
    {
        Directory.CreateDirectory(pDir);
        byte[] lRgb = File.ReadAllBytes(Path.Combine(pDir, "..", "terrain", "nodata.dds"));
        File.WriteAllBytes(Path.Combine(pDir, "nodata.raw"), new byte[67 * 67 * 2]);
        File.Copy(Path.Combine(pDir, "..", "noData.png"), Path.Combine(pDir, "forest.png"));
        using (BinaryWriter lSummary = new BinaryWriter(File.Create(Path.Combine(pDir, "minmax.bin"))))
        {
            foreach (string lTile in Tiles)
            {
                WriteTile(pDir, lSummary, lRgb, lTile, i => lTile.Length == 1 ? 50 : (i / 65) * 10 + i % 65);
            }

            // Lambert 93 x 1002900..1006100, y 6539300..6541600: world x 22.7..47.7, z -28.9..-11
            HashSet<string> lPlateau = new HashSet<string>();
            // A 1-unit step is finer than a level 12 tile, which is 5000 / 2^11 ≈ 2.44 wide. The
            // set keeps each tile once, so it is written and summarised once.
            for (float x = 22.7f; x <= 47.7f; x += 1f)
            {
                for (float z = -28.9f; z <= -11f; z += 1f)
                {
                    lPlateau.Add(FinestTileAt(x, z));
                }
            }
            foreach (string lTile in lPlateau)
            {
                WriteTile(pDir, lSummary, lRgb, lTile, i => PlateauAltitude);
            }
        }
        File.WriteAllText(Path.Combine(pDir, "boundaries.txt"), string.Join("\n",
            "realworld_visible_xmin=980000", "realworld_visible_xmax=1020000",
            "realworld_visible_ymin=6523000", "realworld_visible_ymax=6563000",
            "fullpyramid_topleft_realworld_xcoord=680000", "fullpyramid_topleft_realworld_ycoord=6863000"));
    }

    private static void WriteTile(string pDir, BinaryWriter pSummary, byte[] pRgb, string pTile, Func<int, int> pMetres)
    {
        ushort[] lHeights = new ushort[67 * 67];
        uint lMin = uint.MaxValue, lMax = 0;
        for (int i = 0; i < lHeights.Length; i++)
        {
            // The border row and column repeat the grid's edge because the index is clamped to
            // 0..64. So i = 0 reads (0, 0), and i = 67 * 67 - 1 reads (64, 64), at 64 * 65 + 64 =
            // 4224.
            uint lAltitude = (uint)(1000 + pMetres(Math.Min(Math.Max(i / 67 - 1, 0), 64) * 65 + Math.Min(Math.Max(i % 67 - 1, 0), 64)));
            // The largest value is a child at (64, 64): 704 m, stored as (704 + 1000) * 6 = 10224,
            // which fits in a ushort.
            lHeights[i] = (ushort)(lAltitude * 6);
            lMin = Math.Min(lMin, lAltitude);
            lMax = Math.Max(lMax, lAltitude);
        }
        byte[] lRaw = new byte[lHeights.Length * 2];
        Buffer.BlockCopy(lHeights, 0, lRaw, 0, lRaw.Length);

        // The code builds the tile paths with '\' as on Windows: here they are file names
        string lCommon = "\\" + string.Join("\\", pTile.ToCharArray());
        File.WriteAllBytes(Path.Combine(pDir, "mnt" + lCommon + ".raw"), lRaw);
        File.WriteAllBytes(Path.Combine(pDir, "rgb" + lCommon + ".dds"), pRgb);

        // Summary record: flags (heightmap, rgb), 14-bit min and max altitudes + 1000, then the level and the ident's digits
        uint lIdent = (uint)pTile.Length << 24;
        for (int k = 0; k < pTile.Length; k++)
        {
            lIdent |= (uint)(pTile[pTile.Length - 1 - k] - '0') << (2 * k);
        }
        // Bits 0..13 hold the max, 14..27 the min, 28..29 the two flags and 32 upward the ident.
        // "01" gives 2 << 24 | 1: the last digit takes the lowest 2 bits, and 12 digits fill bits
        // 0..23 under the level.
        pSummary.Write(((ulong)lIdent << 32) | (3u << 28) | (lMin << 14) | lMax);
    }

    /// <summary>
    /// The level 12 tile holding a world point: a quadrant digit a level ('0' west north, '1' west south, '2' east north, '3' east south).
    /// </summary>
    private static string FinestTileAt(float pX, float pZ)
    {
        char[] lName = new char[12];
        lName[0] = '0';
        // Level 1 spans ±2500 around world (0, 0), and lHalf is the offset to the next level's
        // centre. World z grows northward.
        float lCenterX = 0, lCenterZ = 0, lHalf = 1250;
        for (int i = 1; i < 12; i++, lHalf /= 2)
        {
            lName[i] = (char)('0' + (pX < lCenterX ? 0 : 2) + (pZ > lCenterZ ? 0 : 1));
            lCenterX += pX < lCenterX ? -lHalf : lHalf;
            lCenterZ += pZ > lCenterZ ? lHalf : -lHalf;
        }
        return new string(lName);
    }
}
