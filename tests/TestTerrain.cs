using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The terrain of the test run: the whole pyramid "0" (level 1, 50 m everywhere) and its four children
/// "00".."03" (level 2), whose heightmap gives row * 10 + col metres at (row, col) of its 65 x 65 grid.
/// The pyramid's top left corner is Lambert 93 (680000, 6863000), so the kiosk (1000000, 6543000) is at world (0, 0).
/// </summary>
public static class TestTerrain
{
    public static readonly string[] Tiles = { "0", "00", "01", "02", "03" };

    public static void Write(string pDir)
    {
        Directory.CreateDirectory(pDir);
        byte[] lRgb = File.ReadAllBytes(Path.Combine(pDir, "..", "terrain", "nodata.dds"));
        using (BinaryWriter lSummary = new BinaryWriter(File.Create(Path.Combine(pDir, "minmax.bin"))))
        {
            foreach (string lTile in Tiles)
            {
                ushort[] lHeights = new ushort[65 * 65];
                for (int i = 0; i < lHeights.Length; i++)
                {
                    lHeights[i] = (ushort)(1000 + (lTile.Length == 1 ? 50 : (i / 65) * 10 + i % 65));
                }
                byte[] lRaw = new byte[lHeights.Length * 2];
                Buffer.BlockCopy(lHeights, 0, lRaw, 0, lRaw.Length);

                // The code builds the tile paths with '\' as on Windows: here they are file names
                string lCommon = "\\" + string.Join("\\", lTile.ToCharArray());
                File.WriteAllBytes(Path.Combine(pDir, "mnt" + lCommon + ".raw"), lRaw);
                File.WriteAllBytes(Path.Combine(pDir, "rgb" + lCommon + ".dds"), lRgb);

                // Summary record: flags (heightmap, rgb), 14-bit min and max altitudes + 1000, then the level and the ident's digits
                uint lMin = 1000u + (lTile.Length == 1 ? 50u : 0u);
                uint lMax = 1000u + (lTile.Length == 1 ? 50u : 704u);
                uint lIdent = (uint)lTile.Length << 24;
                for (int k = 0; k < lTile.Length; k++)
                {
                    lIdent |= (uint)(lTile[lTile.Length - 1 - k] - '0') << (2 * k);
                }
                lSummary.Write(((ulong)lIdent << 32) | (3u << 28) | (lMin << 14) | lMax);
            }
        }
        File.WriteAllText(Path.Combine(pDir, "boundaries.txt"), string.Join("\n",
            "realworld_visible_xmin=980000", "realworld_visible_xmax=1020000",
            "realworld_visible_ymin=6523000", "realworld_visible_ymax=6563000",
            "fullpyramid_topleft_realworld_xcoord=680000", "fullpyramid_topleft_realworld_ycoord=6863000"));
    }
}
