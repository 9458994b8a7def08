/*
 * Chooses the mesh and material shown by a beacon's renderer, based on whether the beacon has been
 * visited and whether it is an ancient location, and keeps every material in static caches shared
 * by all instances. Awake and SetBeaconPicture both call ReloadRequiredResources, which fills each
 * empty cache from the serialized fields of whichever instance gets there first. SetBeacon selects
 * the mesh and material and passes a UV-based scale to BeaconController. SwitchToNormalMaterial
 * and SwitchToFadableMaterial swap between two parallel material sets, and
 * SetAlphaForFadableMaterial fades every fadable material at once. The helper component reapplies
 * the ancient-location material on a later frame.
 */
using UnityEngine;
using System.Collections.Generic;
using BellaRo.Entity.AdventureBook;

public class VisitableBeacon : MonoBehaviour
{
    /// <summary>
    /// Once true, later ReloadRequiredResources calls reuse the colour-indexed dictionaries instead
    /// of rebuilding them.
    /// </summary>
    static bool s_isAlreadySetupColorIndexedMaterial = false;

    /////////////////////////////////////////////       Beacon Planet Color sets    ///////////////////////////////////////////
    // Red 0: 242/255, 66/255, 84/255
    // Orange 1: 242/255, 113/255, 66/255
    // Yellow 2: 242/255, 186/255 66/255
    // Lime 3: 242/255, 242/255, 35/255
    // Green 4: 89/255 221/255 13/255    
    // Teal 5: 1.3/255 221/255, 187/255
    // Sky 6: 99/255 210/255 255/255
    // Blue 7: 95/255 66/255 237/255
    // Purple 8: 133/255, 103/255, 255/255
    // Magenta 9: 249/255, 118/255, 251/255
    static Color[] s_beaconPlanetColorSets = new Color[] { new Color(242f/255, 66f/255, 84f/255, 1f), 
                                                           new Color(242f/255, 113f/255, 66f/255, 1f),
                                                           new Color(242f/255, 186f/255, 66f/255, 1f),
                                                           new Color(242f/255, 242f/255, 35f/255, 1f),
                                                           new Color( 89f/255, 221f/255, 13f/255, 1f),
                                                           new Color(1.3f/255, 221f/255, 187f/255, 1f),
                                                           new Color( 99f/255, 210f/255, 255f/255, 1f),
                                                           new Color( 95f/255, 66f/255, 237f/255, 1f),
                                                           new Color(133f/255, 103f/255, 255f/255, 1f),
                                                           new Color(249/255f, 118f/255, 251f/255, 1f),
    };
    public const int SECTOR_MATERIAL_COUNT = 10;
    public Material BeaconPlanetBaseMaterial;
    /// <summary>
    /// Each array is indexed by mMeshIndex, so it must hold an entry for every normalized key its
    /// group can produce.
    /// </summary>
    public Mesh[] beaconPlanetNormalType_Meshes;
    public Mesh[] beaconPlanetAbandonedStationType_Meshes;
    public Mesh[] beaconPlanetNewEarthType_Meshes;
    public Mesh[] beaconPlanetAsteroidType_Meshes;
    public Mesh[] beaconPlanetUnvisitedType_Meshes;



    [Header("Ancient location")]
    public Material ancientLocationBeaconMaterial;
    /// <summary>
    /// Each texture's name becomes a dictionary key, so names must be unique (Dictionary.Add throws
    /// on a duplicate) and must match the ThumbnailSpriteName looked up in SetBeaconPicture.
    /// </summary>
    public Texture2D[] ancientLocationBeaconTextures;

    // Normalized value
    int mZeroIndexedSector;
    BellaRo.Beacon.BeaconBlankPlanetGroupEnum mBeaconBlankPlanetGroup;
    int mMeshIndex;
    int mBeaconKey;

    // Shared
    static Material s_beaconPlanetBaseMaterial;
    /// <summary>
    /// Unvisited beacons use this copy in fade mode, so changing its alpha leaves the serialized
    /// base material untouched.
    /// </summary>
    static Material s_copiedBeaconPlanetFadableBasedMaterial;
    /// <summary>
    /// Keys run 0 to NUMBER_OF_COLORS - 1, and each fadable dictionary holds a separate material
    /// for every key of its normal counterpart.
    /// </summary>
    static Dictionary<int, Material> s_colorIndexedMaterial;
    static Dictionary<int, Material> s_colorIndexedFadableMaterial;
    static Dictionary<string, Material> s_ancientLocationMaterial;
    static Dictionary<string, Material> s_ancientLocationFadableMaterial;

    

    /// <summary>
    /// Also serves as the sentinel for the ancient-location dictionaries, which are built in the
    /// same null-check block.
    /// </summary>
    static Mesh s_AncientLocationSquareMesh;

    // for this beacon;
    int mColorIndex;
    /// <summary>
    /// Must not exceed the palette length, or the setup loops index past s_beaconPlanetColorSets.
    /// </summary>
    const int NUMBER_OF_COLORS = 10;
    // Ancient location
    bool isAncientLocationBeacon;
    string ancientLocationBeaconKey;

    public bool IsAncientLocationBeacon()
    {
        return isAncientLocationBeacon;
    }


	void Awake ()
    {
        ReloadRequiredResources(this);
    }

    /// <summary>
    /// Each cache is checked on its own, so repeated calls are cheap and build nothing twice.
    /// </summary>
    static void ReloadRequiredResources(VisitableBeacon visitableBeacon)
    {
        if (s_beaconPlanetBaseMaterial == null)
        {
            s_beaconPlanetBaseMaterial = visitableBeacon.BeaconPlanetBaseMaterial;
        }

        if (s_copiedBeaconPlanetFadableBasedMaterial == null)
        {
            // Copies s_beaconPlanetBaseMaterial, so it relies on the assignment above having
            // already run.
            s_copiedBeaconPlanetFadableBasedMaterial = new Material(s_beaconPlanetBaseMaterial);
        }

        if (s_isAlreadySetupColorIndexedMaterial == false)
        {
            s_colorIndexedMaterial = new Dictionary<int, Material>();
            // The normal and fadable sets are built as separate copies so that
            // SetAlphaForFadableMaterial can change one without touching the other. Entry i takes
            // colour i of the palette.
            for (int i = 0; i < VisitableBeacon.NUMBER_OF_COLORS; i++)
            {
                Material newMaterialWithIndexedColor = new Material(s_beaconPlanetBaseMaterial);
				newMaterialWithIndexedColor.color = s_beaconPlanetColorSets[i];
                s_colorIndexedMaterial.Add(i, newMaterialWithIndexedColor);
            }

            s_colorIndexedFadableMaterial = new Dictionary<int, Material>();
            for (int i = 0; i < VisitableBeacon.NUMBER_OF_COLORS; i++)
            {
                Material newMaterialWithIndexedColor = new Material(s_beaconPlanetBaseMaterial);
				newMaterialWithIndexedColor.color = s_beaconPlanetColorSets[i];
                s_colorIndexedFadableMaterial.Add(i, newMaterialWithIndexedColor);
            }

            s_isAlreadySetupColorIndexedMaterial = true;
        }

        // Ancient location
        if (s_AncientLocationSquareMesh == null)
        {
            s_AncientLocationSquareMesh = CreateSquareMesh();
            s_ancientLocationMaterial = new Dictionary<string, Material>();
            s_ancientLocationFadableMaterial = new Dictionary<string, Material>();
            foreach(Texture2D aTexture in visitableBeacon.ancientLocationBeaconTextures)
            {
                Material aMat = new Material(visitableBeacon.ancientLocationBeaconMaterial);
                aMat.mainTexture = aTexture;
                s_ancientLocationMaterial.Add(aTexture.name, aMat);
                
                // A second, separate material per texture lets SetAlphaForFadableMaterial fade
                // this one without changing the normal one.
                aMat = new Material(visitableBeacon.ancientLocationBeaconMaterial);
                aMat.mainTexture = aTexture;
                s_ancientLocationFadableMaterial.Add(aTexture.name, aMat);
            }
        }
    }

    /// <summary>
    /// Takes the tens digit of the key. For example, 1234 % 100 = 34 and 34 / 10 = 3, which is
    /// Lime. A negative key gives a negative result, and no colour dictionary has an entry for it.
    /// </summary>
    int GetColorIndexFromBeaconKey(int key)
    {
        int result = (key % 100) / 10; //Tens
        return result;
    }

    
    void SetBeaconPicture(int sector, BellaRo.Beacon beacon, bool isVisited)
    {
        // Stores the sector as zero-based, so sector 1 becomes 0.
        mZeroIndexedSector = sector - 1;
        mBeaconBlankPlanetGroup = beacon.BeaconBlankPlanetGroup;
        mMeshIndex = beacon.GetNormailzedBeaconBlankPlanetKeyByGroup();
        mBeaconKey = beacon.key;
        // Repeats the lazy setup so the cache lookups below find filled dictionaries.
        ReloadRequiredResources(this);

        if (isVisited)
        {
            // Quick fix with Material comparison.
            // Check if this beacon is ancient location
            AncientLocation aAncientLocation = AdventureBookManager.Instance.AncientLocation_TryGetAncientLocationByBeacon(GalaxyController.Current.Galaxy.sectorId, GalaxyController.Current.Galaxy.galaxyId, beacon);
            isAncientLocationBeacon = aAncientLocation != null;
            if (isAncientLocationBeacon)
            {
                // Set name using thumbnail sprite name
                this.gameObject.name = "Beacon-" + aAncientLocation.ThumbnailSpriteName;
                // Set material
                ancientLocationBeaconKey = aAncientLocation.ThumbnailSpriteName;
                // Set so the index is not -1. That makes the Switch methods take the
                // ancient-location branch instead of the unvisited one.
                mColorIndex = GetColorIndexFromBeaconKey(beacon.key);
                MeshRenderer aMeshRenderer = this.GetComponent<MeshRenderer>();
                MeshFilter aMeshFilter = this.GetComponent<MeshFilter>();
                // Throws KeyNotFoundException if no ancient-location texture has this sprite name.
                aMeshRenderer.material = s_ancientLocationMaterial[ancientLocationBeaconKey];
                aMeshFilter.mesh = s_AncientLocationSquareMesh;

                // Any helper left from an earlier call is destroyed before a new one is added, so
                // the helper reapplies this call's material.
                __VisitableBeacon_Material_QuickFix__ aQuickFix = this.gameObject.GetComponent<__VisitableBeacon_Material_QuickFix__>();
                if (aQuickFix != null)
                {
                    Destroy(aQuickFix);
                }
                aQuickFix = this.gameObject.AddComponent<__VisitableBeacon_Material_QuickFix__>();
                aQuickFix.SetDesiredMaterial(s_ancientLocationMaterial[ancientLocationBeaconKey]);
                aQuickFix.SetTargetMeshRenderer(aMeshRenderer);
            }
            else
            {
                // Set material
                mColorIndex = GetColorIndexFromBeaconKey(beacon.key);
                // All visited beacons with the same colour index share this one material.
                GetComponent<MeshRenderer>().sharedMaterial = s_colorIndexedMaterial[mColorIndex];

                // Set mesh
                if (mBeaconBlankPlanetGroup == BellaRo.Beacon.BeaconBlankPlanetGroupEnum.Normal)
                {
                    GetComponent<MeshFilter>().mesh = beaconPlanetNormalType_Meshes[mMeshIndex];
                }
                if (mBeaconBlankPlanetGroup == BellaRo.Beacon.BeaconBlankPlanetGroupEnum.NewEarth)
                {
                    GetComponent<MeshFilter>().mesh = beaconPlanetNewEarthType_Meshes[mMeshIndex];
                }
                if (mBeaconBlankPlanetGroup == BellaRo.Beacon.BeaconBlankPlanetGroupEnum.AbandonedSpaceStation)
                {
                    GetComponent<MeshFilter>().mesh = beaconPlanetAbandonedStationType_Meshes[mMeshIndex];
                }
                if (mBeaconBlankPlanetGroup == BellaRo.Beacon.BeaconBlankPlanetGroupEnum.Asteroids)
                {
                    GetComponent<MeshFilter>().mesh = beaconPlanetAsteroidType_Meshes[mMeshIndex];
                }
            }
        }
        else
        {
            // Set material
            mColorIndex = -1; // Invalid value to specify it is not visited.
            // Set mesh
            GetComponent<MeshFilter>().mesh = beaconPlanetUnvisitedType_Meshes[1];
            // Uses this instance's serialized material, which can differ from the static copy
            // taken from the first instance.
            GetComponent<MeshRenderer>().sharedMaterial = BeaconPlanetBaseMaterial;
        }

        // Adjust scale of UV
        BeaconController aBeaconController = this.GetComponent<BeaconController>();
        // Reads only the first four UVs, so the mesh needs at least four. The span of the UV box
        // sets the scale. The square mesh spans 0 to 1, giving (0.5, 0.5) for an ancient beacon,
        // while a planet mesh spanning 0 to 0.5 gets (1.5, 1.5).
        Mesh mesh = this.GetComponent<MeshFilter>().mesh;
        float minV = Mathf.Min(mesh.uv[0].y, Mathf.Min(mesh.uv[1].y, Mathf.Min(mesh.uv[2].y, mesh.uv[3].y)));
        float maxV = Mathf.Max(mesh.uv[0].y, Mathf.Max(mesh.uv[1].y, Mathf.Max(mesh.uv[2].y, mesh.uv[3].y)));
        float minU = Mathf.Min(mesh.uv[0].x, Mathf.Min(mesh.uv[1].x, Mathf.Min(mesh.uv[2].x, mesh.uv[3].x)));
        float maxU = Mathf.Max(mesh.uv[0].x, Mathf.Max(mesh.uv[1].x, Mathf.Max(mesh.uv[2].x, mesh.uv[3].x)));
        float uWidth = maxU - minU;
        float vHeight = maxV - minV;
        if (isAncientLocationBeacon && isVisited)
        {
            aBeaconController.SetOriginalScale(new Vector2(0.5f * uWidth, 0.5f * vHeight));
        }
        else
        {
            aBeaconController.SetOriginalScale(new Vector2(3f * uWidth, 3f * vHeight));
        }

    }

    /// <summary>
    /// Public entry point; all the work happens in SetBeaconPicture.
    /// </summary>
    public void SetBeacon(int sector, BellaRo.Beacon beacon, bool isVisited)
    {
        SetBeaconPicture(sector, beacon, isVisited);
    }

    /// <summary>
    /// Uses the same three-way state as SetBeaconPicture: unvisited (-1), ancient location, or
    /// colour-indexed planet.
    /// </summary>
    public void SwitchToNormalMaterial()
    {
        if (mColorIndex == -1)
        {
            this.gameObject.GetComponent<MeshRenderer>().sharedMaterial = s_beaconPlanetBaseMaterial;
        }
        else
        {
            if (isAncientLocationBeacon)
            {
                this.gameObject.GetComponent<MeshRenderer>().sharedMaterial = s_ancientLocationMaterial[ancientLocationBeaconKey];
            }
            else
            {
                this.gameObject.GetComponent<MeshRenderer>().sharedMaterial = s_colorIndexedMaterial[mColorIndex];
            }
        }
    }

    /// <summary>
    /// Mirrors SwitchToNormalMaterial but picks the fadable set, whose alpha
    /// SetAlphaForFadableMaterial controls.
    /// </summary>
    public void SwitchToFadableMaterial()
    {
        if (mColorIndex == -1)
        {
            this.gameObject.GetComponent<MeshRenderer>().sharedMaterial = s_copiedBeaconPlanetFadableBasedMaterial;
        }
        else
        {
            if(isAncientLocationBeacon)
            {
                this.gameObject.GetComponent<MeshRenderer>().sharedMaterial = s_ancientLocationFadableMaterial[ancientLocationBeaconKey];
            }
            else
            {
                this.gameObject.GetComponent<MeshRenderer>().sharedMaterial = s_colorIndexedFadableMaterial[mColorIndex];
            }
        }
    }

    /// <summary>
    /// Unloads unreferenced assets and forces a garbage collection. The static dictionaries are not
    /// cleared, so the cached materials stay referenced.
    /// </summary>
    public static void DeleteSectorAndIndexToMesh()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// The same alpha goes to every fadable material, so every beacon currently showing one fades
    /// together. RGB is kept, and the normal sets keep their own alpha.
    /// </summary>
    public static void SetAlphaForFadableMaterial(int sector, float alpha)
    {
        Color nowColor = s_copiedBeaconPlanetFadableBasedMaterial.color;
        nowColor.a = alpha;
        s_copiedBeaconPlanetFadableBasedMaterial.color = nowColor;

        foreach(KeyValuePair<int, Material> _KeyVal in s_colorIndexedFadableMaterial)
        {
            // Adjust color a.
            nowColor = _KeyVal.Value.color;
            nowColor.a = alpha;
            _KeyVal.Value.color = nowColor;
        }

        foreach(KeyValuePair<string, Material> _KeyVal in s_ancientLocationFadableMaterial)
        {
            // Adjust color a.
            nowColor = _KeyVal.Value.color;
            nowColor.a = alpha;
            _KeyVal.Value.color = nowColor;
        }
    }

    /// <summary>
    /// Builds a 2x2 quad centred on the origin in the XY plane, with UVs from 0 to 1 and two
    /// triangles sharing vertices 1 and 2.
    /// </summary>
    static Mesh CreateSquareMesh()
    {
        Mesh mesh = new Mesh();
        Vector3[] vertices = new Vector3[4] {   
            new Vector3(1f, -1f, 0),
            new Vector3(1f, 1f, 0),
            new Vector3(-1f, -1f, 0),                 
            new Vector3(-1f, 1f, 0)};
        Vector2[] uvs = new Vector2[4] {       
            new Vector2(1, 0), 
            new Vector2(1, 1),     
            new Vector2(0, 0),
            new Vector2(0, 1)};
        int[] triangles = new int[6] { 2, 1, 0, 3, 1, 2 };
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.triangles = triangles;
        return mesh;
    }
}

/// <summary>
/// Class for quick fix of Material update in Unity 5.4
/// </summary>
class __VisitableBeacon_Material_QuickFix__ : MonoBehaviour
{
    /// <summary>
    /// Both fields must be set through the setters before the first Update, which dereferences the
    /// renderer.
    /// </summary>
    MeshRenderer mTargetMeshRenderer;
    Material mDesiredMaterial;

    public void SetTargetMeshRenderer(MeshRenderer r)
    {
        this.mTargetMeshRenderer = r;
    }

    public void SetDesiredMaterial(Material m)
    {
        this.mDesiredMaterial = m;
    }

    /// <summary>
    /// Checks every frame. On the first frame the renderer's material differs from the desired one,
    /// it reassigns the material, logs a warning and destroys itself. While the two match, it keeps
    /// running.
    /// </summary>
    void Update()
    {
        if (this.mTargetMeshRenderer.material != mDesiredMaterial)
        {
            this.mTargetMeshRenderer.material = mDesiredMaterial;
            Debug.LogWarning("[__VisitableBeacon_Material_QuickFix__] Do quick fix");
            Destroy(this);
        }
    }
}
