/// <summary>
/// Holds tile-map index ranges with a top-left coordinate, and declares editor metadata for the
/// world module: a style enumeration entry type that reports Style, the WorldModule class name and
/// the Module menu, plus three image styles for out-of-area tiles and for summer and winter tree
/// textures.
/// </summary>
public struct TerrainBoundaries
    {
        //tile map boundaries [xmin, xmax]
        public int xmin;
        public int xmax;
        public int ymin;
        public int ymax;
        //Top Left Coordinates in WinMerc
        public int xTopLeft;
        public int yTopLeft;
        /// <summary>
        /// The tlxcoord and tlycoord arguments fill xTopLeft and yTopLeft.
        /// </summary>
        public TerrainBoundaries(int xmin, int xmax, int ymin, int ymax, int tlxcoord, int tlycoord)
        {
            this.xmin = xmin;
            this.xmax = xmax;
            this.ymin = ymin;
            this.ymax = ymax;
            this.xTopLeft = tlxcoord;
            this.yTopLeft = tlycoord;
        }

        public override string ToString()
        {
            // Prints the six fields in declaration order, separated by commas; ranges 0..10 and
            // 0..5 with corner (100, 200) give "0, 10, 0, 5, 100, 200".
            return xmin.ToString() + ", " + xmax.ToString() + ", " + ymin.ToString() + ", " + ymax.ToString() + ", " + xTopLeft.ToString() + ", " + yTopLeft.ToString();
        }
    }

    //WorldModule Editor Infos -------------------------------------------------------------------------------------
    public class WorldModuleStyle : InfosEnum
    {
        public WorldModuleStyle(string name, InfosType type, string description)
            : base(name, type, description, null)
        {
        }

        public override EnumerationType GetEnumType()
        {
            return EnumerationType.Style;
        }

        public override string GetRefClassName()
        {
            return "WorldModule";
        }

        public override MenuType GetMenuType()
        {
            return MenuType.Module;
        }
        //------------------ Styles ---------------------
        public static WorldModuleStyle NoDataTile = new WorldModuleStyle("WorldModule_noDataTile", InfosType.Image, "Tuile utiliser pour le remplacement hors emprise");
        public static WorldModuleStyle tree_summer = new WorldModuleStyle("WorldModule_tree_summer", InfosType.Image, "Texture des arbres été");
        public static WorldModuleStyle tree_winter = new WorldModuleStyle("WorldModule_tree_winter", InfosType.Image, "Texture des arbres hiver");
    }
