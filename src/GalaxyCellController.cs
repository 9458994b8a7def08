/*
 * Unity component for one drawn cell of a galaxy grid. Every frame it measures how much of the
 * cell lies inside the camera bounds from GalaxyController, and fades its own copies of the nebula
 * and stars materials by that fraction and the grid controller's alpha. AddBeacon takes beacon
 * objects from GalaxyController's pool and parents them under the cell; OnDestroyCell deactivates
 * them and hands them back. GridController must be set before nebula or stars beacons are added or
 * alpha is updated.
 */
using System.Collections.Generic;
using UnityEngine;
using BellaRo;

/// <summary>
/// Galaxy Cell Controller is a class wrapping the cell
/// </summary>
public class GalaxyCellController : MonoBehaviour, ResourcePoolElement
{
    public int CellId;
    /// <summary>
    /// Row and Column place the cell in world space at CellSize × 0.03 units per step.
    /// </summary>
    public int Row, Column;
    public int CellSize;
    /// <summary>
    /// Fraction from 0 to 1 of the cell inside the camera bounds, set by ReloadVisibility.
    /// </summary>
    public float Visibility;
    public Vector3 BottomLeft;

    private Transform mBody;
    /// <summary>
    /// Last applied alpha; it starts at 1, so the first differing value gets written to the
    /// materials.
    /// </summary>
    private float mAlpha = 1.0f;
    internal GalaxyGridController GridController;

    /// <summary>
    /// Planets holds only the beacons that are neither nebula nor stars; mBeacons holds every
    /// beacon the cell took from the pool.
    /// </summary>
    public List<BeaconController> Planets;
    private List<BeaconController> mBeacons;

    private Material mNebulaMaterial;
    private Material mStarsMaterial;

    public int ResourceIndex { get; set; }

    /// <summary>
    /// Each cell makes its own material copies so fading one cell leaves the shared assets and
    /// other cells untouched; OnDestroy destroys these copies.
    /// </summary>
    public void Awake()
    {
        this.mBody = this.transform;
        this.Planets = new List<BeaconController>();
        this.mBeacons = new List<BeaconController>();
        
        if (GalaxyController.Current != null)
        {
            this.mStarsMaterial = GameObject.Instantiate(GalaxyController.Current.StarsMaterial) as Material;
            this.mNebulaMaterial = GameObject.Instantiate(GalaxyController.Current.NebulaMaterial) as Material;
        }
    }

    public void OnDestroy()
    {
        if(this.mNebulaMaterial != null)
        {
            DestroyImmediate(this.mNebulaMaterial);
        }
        
        if(this.mStarsMaterial != null)
        {
            DestroyImmediate(this.mStarsMaterial);
        }

        this.mNebulaMaterial = null;
        this.mStarsMaterial = null;
    }
    
    public void ReloadVisibility()
    {
        Vector3 p1, p2;

        var cameraBoundaryBottomLeft = GalaxyController.Current.CameraBoundaryBottomLeft;
        var cameraBoundaryTopRight = GalaxyController.Current.CameraBoundaryTopRight;

        const float cellSizeToWorldSize = 0.03f;
        // E.g. CellSize 500 gives 15 world units, so column 2, row 1 spans (30, 15) to (45, 30).
        // With camera bounds starting at (35, 20), the overlap is 10 × 10 = 100 of 225, so
        // Visibility is about 0.44.
        float cellWorldSize = CellSize * cellSizeToWorldSize;
        
        p1 = new Vector3(this.Column * cellWorldSize, this.Row * cellWorldSize);
        p2 = new Vector3(p1.x + cellWorldSize, p1.y + cellWorldSize);

        this.BottomLeft = p1;

        float overlapMinX = Mathf.Max(p1.x, cameraBoundaryBottomLeft.x);
        float overlapMaxX = Mathf.Min(p2.x, cameraBoundaryTopRight.x);
        float overlapMinY = Mathf.Max(p1.y, cameraBoundaryBottomLeft.y);
        float overlapMaxY = Mathf.Min(p2.y, cameraBoundaryTopRight.y);

        // No overlap, or only a touching edge, means fully hidden.
        if (overlapMinX >= overlapMaxX || overlapMinY >= overlapMaxY)
        {
            this.Visibility = 0f;
            return;
        }

        float overlapArea = (overlapMaxX - overlapMinX) * (overlapMaxY - overlapMinY);

        this.Visibility = Mathf.Clamp01(overlapArea / cellWorldSize / cellWorldSize);
    }
    
    public void ReloadAlpha()
    {
        if (this.GridController == null)
        {
            return;
        }

        var newAlpha = this.GridController.Alpha * this.Visibility * 0.9f;
        
        // Skipping unchanged values avoids rewriting material colors every frame.
        if (newAlpha == this.mAlpha)
        {
            return;
        }

        this.mAlpha = newAlpha;
        
        Color c = this.mNebulaMaterial.color;
        // Nebula alpha is 1.2 × mAlpha, while the stars material gets mAlpha.
        c.a = 1.2f * this.mAlpha;
        this.mNebulaMaterial.color = c;
        c = this.mNebulaMaterial.color;
        c.a = this.mAlpha;
        this.mStarsMaterial.color = c;
    }

    private void Update()
    {
        this.ReloadVisibility();
        
        this.ReloadAlpha();
    }

    /// <summary>
    /// Nebula and stars beacons are scaled from the grid's cell size and pushed back in z with this
    /// cell's faded materials; other beacons keep their pooled scale and are recorded in Planets.
    /// </summary>
    public BeaconController AddBeacon(Beacon beacon,Vector3 point)
    {
        var controller = GalaxyController.Current.DequeueOrInstantiateBeacon(beacon, point, Quaternion.identity);

        this.mBeacons.Add(controller);
        
        var go = controller.gameObject;

        switch (controller.BeaconType)
        {
            case Settings.BEACON_NEBULA:
            {
                go.SetActive (true); //This line require parent's awake
                go.name = string.Format ("Nebula {0}-{1}", beacon.x, beacon.y);
                go.transform.parent = this.mBody;
                // E.g. CellSize 500 gives 1.05 × 500 × 0.03 × 3 = 47.25 on x and y.
                go.transform.localScale = 1.05f * this.GridController.Grid.CellSize * 0.03f * new Vector3 (3f, 3f, 0f);
                go.GetComponent<Renderer> ().sharedMaterial = this.mNebulaMaterial;
                // Integer division: CellSize 500 gives z 10 here and 5 for stars, and a CellSize
                // below 100 gives 0.
                point.z = this.GridController.Grid.CellSize / 100 * 2;
                go.transform.localPosition = point;
                break;
            }
            case Settings.BEACON_STARS:
            {
                go.SetActive (true);
                go.name = string.Format ("Stars {0}-{1}", beacon.x, beacon.y);
                go.transform.parent = this.mBody;
                go.transform.localScale = 2 * this.GridController.Grid.CellSize * 0.03f * new Vector3 (0.3f, 0.3f, 0f);
                go.GetComponent<Renderer> ().sharedMaterial = this.mStarsMaterial;
                point.z = this.GridController.Grid.CellSize / 100;
                go.transform.localPosition = point;
                break;
            }
            
            default:
            {
                go.SetActive (true);
                go.name = string.Format ("Beacon {0}-{1}", beacon.x, beacon.y);
                go.transform.parent = this.mBody;
                go.transform.localPosition = point;
                this.Planets.Add (controller);
                break;
            }
        }

        return controller;
    }
    
    /// <summary>
    /// Walks backwards so RemoveAt(i) shifts nothing still to be visited. Beacons are reparented to
    /// the cell's parent only when GridController is set, then returned to the pool inactive.
    /// </summary>
    public void OnDestroyCell()
    { 
        var galaxyControllerTransform = this.mBody.parent;
        
        for (var i = this.mBeacons.Count - 1; i >= 0; --i)
        {
            var beaconController = this.mBeacons[i];
            beaconController.gameObject.SetActive(false);
            
            if(this.GridController != null)
            {
                beaconController.transform.parent = galaxyControllerTransform;
            }
            
            GalaxyController.Current.EnqueueBeacon(beaconController);
            
            this.mBeacons.RemoveAt(i);
        }
        
        // Every entry of Planets was also in mBeacons, so clearing it drops only references that
        // are already pooled.
        this.Planets.Clear();
    }
}
