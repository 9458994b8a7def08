/*
 * Spawns four nebula prefab copies around this object, all rendering with one runtime copy of
 * NebulaMaterial. Setting alpha on that copy each frame therefore fades all four at once.
 */
using UnityEngine;

public class TestSharedMaterial : MonoBehaviour {

    public Material NebulaMaterial;

	public GameObject NebulaPrefab;

    private Material mNebula;

	private Transform mBody;

	public float alpha;

    // Use this for initialization
    public void Awake () {

        mBody = transform;

		// Copied so alpha changes never alter the NebulaMaterial asset. OnDestroy frees this copy.
		mNebula = Instantiate(NebulaMaterial) as Material;

		// Add a group of particles together...
		AddChild(new Vector3(-10, -10));

        AddChild(new Vector3(10, -10));

        AddChild(new Vector3(-10, 10));

        AddChild(new Vector3(10, 10));
    }

    void AddChild(Vector3 relative)
    {
        GameObject nebula = Instantiate(NebulaPrefab, transform.position, Quaternion.identity) as GameObject;
        // mBody is assigned before any AddChild call, so each child is parented and relative acts
        // as a local offset, here ±10 on x and y.
        nebula.transform.parent = mBody;
        nebula.transform.localPosition = relative;
        nebula.transform.localScale = new Vector3(10, 10, 1);
        nebula.GetComponent<Renderer>().sharedMaterial = mNebula;
    }

    // Update is called once per frame
    public void Update () {
	    Color col = mNebula.color;
		col.a = alpha;
		mNebula.color = col;
    }

    public void OnDestroy()
    {
        DestroyImmediate(mNebula);
        Debug.Log("Destroy!");
    }
}
