using UnityEngine;

/// <summary>
/// Holds an atlas file reference; its Start and Update do nothing.
/// </summary>
public class TPJsonReader : MonoBehaviour
{
	[SerializeField]
	private TextAsset xmlAtlasFile;
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
