/*
 * Holds HP gauge materials, colours and UI atlases in one scene-wide instance reached through
 * Current; any later copy destroys itself in Awake. Awake clones the low-HP materials so they can
 * be recoloured and pulsed every frame in LateUpdate, and OnDestroy frees those clones.
 */
using UnityEngine;
 
public class JALRATOMaterialBox : MonoBehaviour 
{
	public Material RoomGuageHighHPMaterial;
	public Material RoomGuageLowHPMaterial;
	public Material CrewGuageHighHPMaterial;
	public Material CrewGuageLowHPMaterial;
	
	public UIAtlas ModuleItemAtlas;

	public UIAtlas AdventureBookAtlas;

	public UIAtlas MainMenuAtlas;

	public Color HightRoomHPColor = new Color(0, 0.7f, 1);
	public Color LowRoomHPColor = new Color(1, 0, 0);
	public Color HighCrewHPColor = new Color(0, 0.7f, 1);
	public Color LowCrewHPColor = new Color(1, 0, 0);
	
	public static JALRATOMaterialBox Current;
	
	
	void Awake()
	{
		if (Current != null)
		{
			Destroy(gameObject);
			return;
		}
		
		Current = this;
		RoomGuageLowHPMaterial = (Material)Instantiate(RoomGuageHighHPMaterial);
		CrewGuageLowHPMaterial = (Material)Instantiate(CrewGuageLowHPMaterial);
		
		RoomGuageHighHPMaterial.color = HightRoomHPColor;
		RoomGuageLowHPMaterial.color = LowRoomHPColor;
		CrewGuageHighHPMaterial.color = HighCrewHPColor;
		CrewGuageLowHPMaterial.color = LowCrewHPColor;
	}
	
	
	void LateUpdate()
	{
		Color c = RoomGuageLowHPMaterial.color;
		// PingPong over 3 times Time.time moves alpha from 0 to 1 and back every two thirds of a
		// second. At Time.time 0.5 the input is 1.5, so alpha is 0.5.
		c.a = Mathf.PingPong(3f * Time.time, 1);
		RoomGuageLowHPMaterial.color = c;
		
		
		c = CrewGuageLowHPMaterial.color;
		c.a = Mathf.PingPong(3f * Time.time, 1);
		CrewGuageLowHPMaterial.color = c;
	}
	
	
	void OnDestroy()
	{
		DestroyImmediate(RoomGuageLowHPMaterial);
		DestroyImmediate(CrewGuageLowHPMaterial);
	}
} 
