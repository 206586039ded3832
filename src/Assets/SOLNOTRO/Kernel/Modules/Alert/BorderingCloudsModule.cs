/*
 * Builds four particle-system cloud walls around the terrain rectangle. Setup takes the rectangle
 * from the style's Vector4 limit when it is set, and otherwise from the boundaries file. It
 * converts the two corners to world space and places one CloudBar prefab instance on each side,
 * sized to that side's length. The four instances are parented to this object and kept in fields.
 * The other IModule members take no action, and SetMode returns true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Terrain_AutoDDS;

public class BorderingCloudsModuleStyle : InfosEnum
{
    public override EnumerationType GetEnumType() { return EnumerationType.Style; }
    public override string GetRefClassName() { return "BorderingCloudsModule"; }
    public override MenuType GetMenuType() { return MenuType.Module; }

    /// <summary>
    /// Single style key. Setup reads its components as x = xMin, y = xMax, z = yMin and w = yMax,
    /// then casts each to int.
    /// </summary>
    public static BorderingCloudsModuleStyle TerrainsLimits = new BorderingCloudsModuleStyle("BorderingCloudsModule_Limits", InfosType.Vector4, "Limite des nuages (xMin, xMax, yMin, yMax) ");
    public BorderingCloudsModuleStyle(string name, InfosType type, string desc) : base(name, type, desc) { }
}

public class BorderingCloudsModule : MonoBehaviour, IModule
{
    public const float defaultSize = 30f;

    /// <summary>
    /// Cloud bar instances created by Setup, one per side of the rectangle. They stay null if Setup
    /// stops at the boundary lookup.
    /// </summary>
    GameObject West, North, East, South;

    public void Activate()
    {
        
    }

    public void Deactivate()
    {
        
    }

    public IEnumerator Setup(Style pStyle, List<DataNode> pNode = null)
    {
        int xmin, xmax, ymin, ymax;
        // Style limits take priority over the boundaries file. The int cast truncates toward zero,
        // so 12.9 becomes 12 and -3.7 becomes -3.
        if (pStyle.InfoExistAndNotNullOrEmpty(BorderingCloudsModuleStyle.TerrainsLimits))
        {
            Vector4 terrainLimits = pStyle.GetVec4(BorderingCloudsModuleStyle.TerrainsLimits);
            xmin = (int)terrainLimits.x;
            xmax = (int)terrainLimits.y;
            ymin = (int)terrainLimits.z;
            ymax = (int)terrainLimits.w;
        }
        else
        {
            TerrainBoundaries? boundaries = WorldModule.ReadTerrainBoundariesData(ConfigurationManager.boundariesFilePath);
            // Without boundaries the coroutine ends here: no clouds are created and the no-data
            // tile is left as it was.
            if (!boundaries.HasValue)
                yield break;
            xmin = boundaries.Value.xmin;
            xmax = boundaries.Value.xmax;
            ymin = boundaries.Value.ymin;
            ymax = boundaries.Value.ymax;
        }
        BaseApplication.GetInstance().WorldMng.SetNoDataTile(Texture2D.whiteTexture);

        // The limits go in as the first and third GPSCoords components with 0 between them. The
        // world x and z of the results give the rectangle's extent on the ground.
        Vector3 Min = BaseApplication.GetInstance().CoordSystem.GPSToWorld(new GPSCoords(xmin, 0, ymin));
        Vector3 Max = BaseApplication.GetInstance().CoordSystem.GPSToWorld(new GPSCoords(xmax, 0, ymax));
        float sizeX = Max.x - Min.x;
        float sizeY = Max.z - Min.z;

        // Loaded once and shared by all four instantiations. The following yield moves the
        // instantiation work to the next frame.
        UnityEngine.Object cloudBarPrefab = Resources.Load("CloudBar");
        yield return null;
        //West
        West = Instantiate(cloudBarPrefab, transform) as GameObject;
        West.name = "WestClouds";
        West.transform.position = new Vector3(Min.x, 15, Min.z + sizeY / 2);
        ParticleSystem.MainModule mainWest = West.GetComponent<ParticleSystem>().main;
        // The cast applies before the multiplication, so a side of 123.7 world units gives 123 * 5
        // = 615 particles.
        mainWest.maxParticles = (int)Mathf.Abs(sizeY) * 5;
        ParticleSystem.ShapeModule shapeWest = West.GetComponent<ParticleSystem>().shape;
        shapeWest.scale = new Vector3(defaultSize, defaultSize, sizeY);
        //North
        North = Instantiate(cloudBarPrefab, transform) as GameObject;
        North.name = "NorthClouds";
        // North and South lie at Max.z and Min.z, centred on Min.x + sizeX / 2. Their shapes
        // therefore stretch along x, not z.
        North.transform.position = new Vector3(Min.x + sizeX / 2, 15, Max.z);
        ParticleSystem.MainModule mainNorth = North.GetComponent<ParticleSystem>().main;
        mainNorth.maxParticles = (int)Mathf.Abs(sizeX) * 5;
        ParticleSystem.ShapeModule shapeNorth = North.GetComponent<ParticleSystem>().shape;
        shapeNorth.scale = new Vector3(sizeX, defaultSize, defaultSize);
        //East
        East = Instantiate(cloudBarPrefab, transform) as GameObject;
        East.name = "EastClouds";
        East.transform.position = new Vector3(Max.x, 15, Min.z + sizeY / 2);
        ParticleSystem.MainModule mainEast = East.GetComponent<ParticleSystem>().main;
        mainEast.maxParticles = (int)Mathf.Abs(sizeY) * 5;
        ParticleSystem.ShapeModule shapeEast = East.GetComponent<ParticleSystem>().shape;
        shapeEast.scale = new Vector3(defaultSize, defaultSize, sizeY);
        //South
        South = Instantiate(cloudBarPrefab, transform) as GameObject;
        South.name = "SouthClouds";
        South.transform.position = new Vector3(Min.x + sizeX / 2, 15, Min.z);
        ParticleSystem.MainModule mainSouth = South.GetComponent<ParticleSystem>().main;
        mainSouth.maxParticles = (int)Mathf.Abs(sizeX) * 5;
        ParticleSystem.ShapeModule shapeSouth = South.GetComponent<ParticleSystem>().shape;
        shapeSouth.scale = new Vector3(sizeX, defaultSize, defaultSize);
        yield return null;
    }

    public bool SetMode(int pMode)
    {
        return true;
    }

    public void UpdateModule()
    {
        
    }

    public void UpdateLanguage()
    {
    }
}
