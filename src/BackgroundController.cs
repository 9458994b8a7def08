/*
 * Builds a space backdrop behind two ship positions and lays decorative props around them. Awake
 * creates a star tile covering Size with ReloadTile, then scatters seeded stars and nebulae with
 * ReloadSeed. Each gets its own child of this transform, shifted by half of Size so the area is
 * centred here. ReloadProp destroys the remembered prop containers and calls LayProps, which reads
 * the current beacon's planet type, bookmark and blank-planet key and places sprites through the
 * spread and ring helpers, all of which end in LayPropAtPoint. OnEnable starts a coroutine that
 * pulses the alpha of the first nebula prefab's shared material.
 */
using UnityEngine;
using System.Collections;
using System;
using BellaRo.Universe;
using BellaRo.Utilities;
using System.Collections.Generic;
using UnityEngine.UI;
using BellaRo;

public class BackgroundController : MonoBehaviour 
{
	public GameObject[] NebulaPrefabs;
	public GameObject[] StarsPrefabs;
	public GameObject BackgroundStars;
	public Transform playerShipPosition;
	public Transform enemyShipPosition;
	public Camera BackgroundCamera;
 
	/// <summary>
	/// Holds each container made by PlacePropAt and by the single-sprite LayPropsAroundPoint so
	/// ReloadProp can destroy them. It is created in Awake, so ReloadProp must not run before
	/// Awake.
	/// </summary>
	private List<GameObject> propsRemembered;
	/// <summary>
	/// Serialized so the sprite slots can be set in the Inspector. LayProps indexes newEarth from 0
	/// to 3 and questSpaceship by mRandomQuestSpaceShipIndex, so those arrays must be long enough
	/// for those indexes.
	/// </summary>
	[Serializable]
	private class BackgroundSprites
	{
		public Sprite abandoned1;
		public Sprite abandoned2;
		public Sprite abandoned3;
		public Sprite abandoned4;
		public Sprite abandoned5;
		public Sprite abandoned6;
		
		public Sprite[] newEarth;
		public Sprite hangar;
		public Sprite shop;
		public Sprite starGate;
		public Sprite asteroidGroup;
		public Sprite asteroidComet;

		public Sprite[] questSpaceship;
		public Sprite questDebris1;
		public Sprite questDebris2;
	}
    private delegate void MakePointsAndSizes(out int[] angles, out float[] sizes);

	[SerializeField]
	BackgroundSprites propSprites;

    public GameObject starGatePrefab;
    
	#region CREATE RANDOM BACKGROUND
	
	/// <summary>
	/// Area in world units filled by the tile and the seeded container. Both are offset by half of
	/// it so the area is centred on this transform, and OnDrawGizmos outlines the same box.
	/// </summary>
	public Vector2 Size;
	
	// cached transform
	private Transform mBody;
	private Transform mContainer;
	private Transform mTile;
	
	#region EFFECT VARIABLE
	/// <summary>
	/// The glow keeps alpha between minimumAlpha and minimumAlpha plus idleTime, that is 0.3 to
	/// 1.0. idleTime is also the base pause between phases. LayProps reuses minimumAlpha and
	/// idleTime as prop sizes.
	/// </summary>
	private const float minimumAlpha = 0.3f;
	private const float glowUpTime = 0.6f;
	private const float glowDownTime = 2f;
	private const float idleTime = 0.7f;
	private const float idleTimeVarient = 0.5f;
	private const int nebulaUpdatesPerSec = 20;
	/// <summary>
	/// The prefab's shared material, so changing its colour changes every renderer that uses it at
	/// once.
	/// </summary>
	private Material sharedNebulaMaterial;
	#endregion
	
	/// <summary>
	/// Adds value to Seed so ReloadSeed can take several separate draws for each slot from fixed
	/// offsets.
	/// </summary>
	public int Generate(int value) {
		return Utility.GenerateRandomNumber(Seed + value);
	}

	/// <summary>
	/// Rebuilds the star tile on a 2.5-unit grid. Size is scaled to hundredths so the loops step in
	/// integers. Example: Size.x 7.3 rounds up to 8, giving width 800. x then takes 125, 375 and
	/// 625, since 875 is past 800, which gives three columns at 1.25, 3.75 and 6.25 units.
	/// </summary>
	public void ReloadTile() {
		if (mTile != null) {
			// Destroy takes effect at the end of the frame, so the old tile and the new one exist
			// together until then.
			UnityEngine.Object.Destroy(mTile.gameObject); 
			mTile = null;
		}

		GameObject newTileBackground = new GameObject();
		mTile = newTileBackground.transform; 
		mTile.name = "Tile";
		mTile.parent = mBody;
		mTile.localPosition = new Vector3(-Size.x/2 , -Size.y/2, 0f);
		mTile.localRotation = Quaternion.identity; 

		const int unitWidth = 100;

		int width = (int)(Mathf.Ceil(Size.x) * unitWidth);
		int height = (int)(Mathf.Ceil(Size.y) * unitWidth);
		int tileNumber = 0;
		for (float x = 125 ; x <= width ; x+=250) {
			for (float y = 125 ; y <=  height ; y+=250) {
				var background = BackgroundStars;
				var eff = UnityEngine.Object.Instantiate(background, mBody.position, Quaternion.identity); 
				eff.transform.parent = mTile;
				eff.transform.localScale = new Vector3(2.5f,2.5f,1f);
				eff.transform.localPosition = new Vector3(x/unitWidth, y/unitWidth, 3f);
				tileNumber++;
			}   
		}
	}
	 
	
	/// <summary>
	/// Base value for every Generate draw made by ReloadSeed.
	/// </summary>
	public int Seed = 123459789;
	/// <summary>
	/// Number of slots ReloadSeed draws. Slots of type 1 or 2 place nothing, so fewer objects
	/// appear than this count.
	/// </summary>
	public int Beacons;
	private int testBeaconType = 7;

	/// <summary>
	/// Each slot j reserves the offsets j*9 to j*9+8 and uses the first five: type, x, y, depth and
	/// nebula scale. If Size is zero on either axis, width or height is 0 and the modulo below
	/// throws DivideByZeroException.
	/// </summary>
	public void ReloadSeed() {
		if (mContainer != null) {
			UnityEngine.Object.Destroy(mContainer.gameObject); 
			mContainer = null;
		}
		
		int beacons = Beacons;
		
		const int unitWidth = 100;
		
		int width = (int)(Mathf.Ceil(Size.x) * unitWidth);
		int height = (int)(Mathf.Ceil(Size.y) * unitWidth);

		GameObject newBackgroundContainer = new GameObject();
		mContainer = newBackgroundContainer.transform; 
		mContainer.name = "Container"; 
		mContainer.parent = mBody;
		mContainer.localPosition = new Vector3(-Size.x/2 , -Size.y/2, 0f);
		mContainer.localRotation = Quaternion.identity; 
		
		for (int j = 0 ; j < beacons ; j ++ ) {
			// random position, apply to planet and interface
			int index = j * 9;
			int typeSource = Generate(index);
			// For a non-negative draw the remainder is 0 to width-1 hundredths, and dividing by
			// 100 turns it into a local position inside the area.
			int kx = Generate(index + 1) % width;
			int ky = Generate(index + 2) % height;
			float z = 0;
			float x = kx/100f; ;
			float y = ky/100f; 
			float scale = 1f;
			Vector3 rotation = Vector3.one;
			// The kind is typeSource % 4: 0 gives a star, 3 gives a nebula, and 1 and 2 give
			// nothing. typeSource/8 selects the prefab. Example: typeSource 44 gives type 0 and
			// star prefab 5 % StarsPrefabs.Length.
			int type = typeSource % 4;
			GameObject prefab = null;
			if (type == 0) { 
				prefab = StarsPrefabs[((typeSource/8)  % StarsPrefabs.Length)]; 
				scale = 6;
				// For non-negative draws this gives depths 3 to 7.
				z = 3 + Generate(index + 3) % 5;
				GameObject eff = UnityEngine.Object.Instantiate(prefab, mBody.position, Quaternion.identity); 
				eff.transform.parent = mContainer;
				eff.transform.localPosition = new Vector3(x , y, z); 
				eff.transform.localScale = new Vector3(scale,scale,1f);
			}
			
			if (type == 1) {
				continue;
			}

			if (type == 2) {
				continue;
			}
			
			if (type == 3) {
				prefab = NebulaPrefabs[((typeSource/8) % NebulaPrefabs.Length)];  
				// For non-negative draws, scale is 8 to 10. Depth is 3 + (draw % 5) * 2 + 10,
				// which gives 13, 15 and so on up to 21, so nebulae sit deeper than the stars at 3
				// to 7.
				scale = 8 + Generate(index + 4) % 3;
				z = 3 + Generate(index + 3) % 5 * 2 + 10;
				GameObject eff = UnityEngine.Object.Instantiate(prefab, mBody.position, Quaternion.identity); 
				eff.transform.parent = mContainer;
				eff.transform.localPosition = new Vector3(x , y, z);
				eff.transform.localScale = new Vector3(scale,scale,1f);
			}
			
		}
	}
	#endregion


	int mRandomQuestSpaceShipIndex = 0;
	/// <summary>
	/// Stores a new questSpaceship index from Utility.RandomRangeExclude, passing the current index
	/// as its last argument. LayProps reads the index the next time props are laid, so call this
	/// before ReloadProp for the change to show.
	/// </summary>
	public void RandomSpaceShipQuestBackground()
	{
		mRandomQuestSpaceShipIndex = Utility.RandomRangeExclude(0, propSprites.questSpaceship.Length, mRandomQuestSpaceShipIndex);
	}
	
	/// <summary>
	/// The props are random each time, so two calls give different layouts.
	/// </summary>
	public void ReloadProp()
	{
		foreach(GameObject item in propsRemembered) {
			UnityEngine.Object.Destroy(item);
		}
		propsRemembered.Clear ();
		LayProps();
	}

	#region unity events 
	/// <summary>
	/// mBody must be set first, because ReloadTile and ReloadSeed parent their containers to it and
	/// instantiate at its position.
	/// </summary>
	public void Awake() {
		propsRemembered = new List<GameObject>();
		mBody = transform;
		ReloadTile();
		ReloadSeed(); 
	}
	
	#endregion
	  
	private void OnEnable() {
		// Throws if NebulaPrefabs is empty or if the first prefab has no Renderer.
		sharedNebulaMaterial = NebulaPrefabs[0].GetComponent<Renderer>().sharedMaterial;
		StartCoroutine(NebulaGlowRoutine());
	}

	/// <summary>
	/// Blank planets that have a kept bookmark get the quest wreck layout. Other blank planets
	/// choose their layout by BeaconBlankPlanetKey. Hangar, shop and stargate each get one object
	/// beside the player ship, and an arena or any other type lays nothing.
	/// </summary>
	private void LayProps()
	{
		int[] angles;
		float[] sizes;
        float[] displacement;
        int[] rotation;

		Beacon currentBeacon = Game.Current.CurrentPlayerProfile.CurrentBeacon;
		int beaconBlankPlanetKey = -1;

		int planetType = currentBeacon.GetPlanetType();

		if(planetType == Settings.PLANET_BLANK)
		{
			BeaconBookmark bookmark = null;
			bool isAnyBookmark = GalaxyController.Current.Galaxy.TryGetBookmark(currentBeacon, out bookmark);


            // A bookmark that removes itself when the mission ends or the player leaves does not
            // count here, so its beacon falls through to the key-based layout.
            if (isAnyBookmark && !bookmark.IsRemoveSelfWhenMissionEndOrPlayerLeaveBeacon)
			{
				LayImportantPropsAroundBothShips<FloatingAnimator>(propSprites.questSpaceship[mRandomQuestSpaceShipIndex]);
				MakeParticlesFunction(7, 15, out angles, out sizes, out displacement, out rotation);
				LayPropsAroundPoint<FloatingAnimator>(LeftSideShipPosition, angles, sizes, displacement, rotation, propSprites.questDebris1);
				
				// A starting angle of 35 turns this second ring 35 degrees from the first.
				MakeParticlesFunction(7, 15, out angles, out sizes, out displacement, out rotation, 35);
				LayPropsAroundPoint<FloatingAnimator>(LeftSideShipPosition, angles, sizes, displacement, rotation, propSprites.questDebris2);
				
				// Reuses the second ring's arrays, so questDebris1 around the enemy ship copies
				// the questDebris2 layout around the player ship.
				LayPropsAroundPoint<FloatingAnimator>(RightSideShipPosition, angles, sizes, displacement, rotation, propSprites.questDebris1);
				
				MakeParticlesFunction(7, 15, out angles, out sizes, out displacement, out rotation, 35);
				LayPropsAroundPoint<FloatingAnimator>(RightSideShipPosition, angles, sizes, displacement, rotation, propSprites.questDebris2);
			}
			else
			{
                beaconBlankPlanetKey = currentBeacon.BeaconBlankPlanetKey;

                switch (beaconBlankPlanetKey)
				{
				    case 0: // Normal Planet 
					// Float overload: places the planet 5.2 left of and 5.75 below the player ship
					// at scale idleTime, which is 0.7.
					PlacePropAt<FloatingAnimator>(LeftSideShipPosition, -5.2f, -5.75f, idleTime, propSprites.newEarth[1]);
				    MakeSpreadFunction(out angles, out sizes, out displacement, out rotation);
					LayPropsAroundPoint<FloatingAnimator>(RightSideShipPosition, angles, sizes, displacement, rotation, propSprites.newEarth[2]);
				    break;

					case 1:
					PlacePropAt<FloatingAnimator>(LeftSideShipPosition, -5.2f, -5.75f, idleTime, propSprites.newEarth[1]);
				    LayImportantPropsAroundBothShips<FloatingAnimator>(propSprites.asteroidComet);
				    break;

					case 2:
					PlacePropAt<FloatingAnimator>(LeftSideShipPosition, -5.2f, -5.75f, idleTime, propSprites.newEarth[1]);
				    LayImportantPropsAroundBothShips<FloatingAnimator>(propSprites.abandoned2);
				    break;

					case 3:
				    LayImportantPropsAroundBothShips<FloatingAnimator>(propSprites.abandoned1);
				    break;

					case 4:
				    LayImportantPropsAroundBothShips<FloatingAnimator>(propSprites.abandoned3);
				    break;

					case 5:
				    LayImportantPropsAroundBothShips<FloatingAnimator>(propSprites.abandoned4);
				    break;
				
					case 6:
				    // minimumAlpha is passed as the size, so this planet is scaled to 0.3.
				    PlacePropAt<FloatingAnimator>(LeftSideShipPosition, -5.42f, -8f, minimumAlpha, propSprites.newEarth[0]);
				    break;

					case 7:
				    PlacePropAt<FloatingAnimator>(LeftSideShipPosition, -5.5f, -5f, 1f, propSprites.newEarth[3]);
				    break;

					case 8: 
				    MakeParticlesFunction(15, 20, out angles, out sizes, out displacement, out rotation);
					LayPropsAroundPoint<FloatingAnimator>(LeftSideShipPosition, angles,sizes, displacement, rotation, propSprites.asteroidComet);
				    
					MakeParticlesFunction(15, 20, out angles, out sizes, out displacement, out rotation, 35);
					LayPropsAroundPoint<FloatingAnimator>(RightSideShipPosition, angles, sizes, displacement, rotation, propSprites.asteroidComet);
				    
					// Replaces the spread's sizes of 0.5 and 1.5 with 0.5 and 0.8. Its two entries
					// match the spread's two angles.
					float[] sizesForAsteroid = new float[]{.5f, .8f};
				    
					MakeSpreadFunction(out angles, out sizes, out displacement, out rotation);
					LayPropsAroundPoint<FloatingAnimator>(LeftSideShipPosition, angles, sizesForAsteroid, displacement, rotation, propSprites.asteroidGroup);
				    
					MakeSpreadFunction(out angles, out sizes, out displacement, out rotation);
					LayPropsAroundPoint<FloatingAnimator>(RightSideShipPosition, angles, sizesForAsteroid, displacement, rotation, propSprites.asteroidGroup);
				    break;

					// Any key outside 0 to 8 gets the same quest wreck layout as a kept bookmark.
					default:
					LayImportantPropsAroundBothShips<FloatingAnimator>(propSprites.questSpaceship[mRandomQuestSpaceShipIndex]);
					MakeParticlesFunction(7, 15, out angles, out sizes, out displacement, out rotation);
					LayPropsAroundPoint<FloatingAnimator>(LeftSideShipPosition, angles, sizes, displacement, rotation, propSprites.questDebris1);
					
					MakeParticlesFunction(7, 15, out angles, out sizes, out displacement, out rotation, 35);
					LayPropsAroundPoint<FloatingAnimator>(LeftSideShipPosition, angles, sizes, displacement, rotation, propSprites.questDebris2);
					
					LayPropsAroundPoint<FloatingAnimator>(RightSideShipPosition, angles, sizes, displacement, rotation, propSprites.questDebris1);
					
					MakeParticlesFunction(7, 15, out angles, out sizes, out displacement, out rotation, 35);
					LayPropsAroundPoint<FloatingAnimator>(RightSideShipPosition, angles, sizes, displacement, rotation, propSprites.questDebris2);
				    break;
				}
			}
			
		} else if(planetType == Settings.PLANET_HANGAR)
		{ 
			PlacePropAt<FloatingAnimator>(LeftSideShipPosition, -5, 0, 1f, propSprites.hangar);
		} else if(planetType == Settings.PLANET_SHOP)
		{
			PlacePropAt<FloatingAnimator>(LeftSideShipPosition, -5, -3, 1f, propSprites.shop);
		} else if(planetType == Settings.PLANET_STARGATE)
		{
			// The stargate is a prefab, so this calls the GameObject overload, which instantiates
			// it 6 units below the player ship.
			PlacePropAt<FloatingAnimator>(LeftSideShipPosition, 0, -6, 1f, starGatePrefab);
		}
	}
	
	/// <summary>
	/// Read at call time, so props are laid wherever the ship markers are at that moment.
	/// </summary>
	private Vector3 LeftSideShipPosition
	{
		get
		{
			return playerShipPosition.position;
		}
	}
	
	private Vector3 RightSideShipPosition
	{
		get
		{
			return enemyShipPosition.position;
		}
	}
	
	/// <summary>
	/// Converts the offsets to float and defers to the float Sprite version.
	/// </summary>
	private void PlacePropAt<WithAddedComponent>(Vector3 position, int offX, int offY, float size, Sprite sprite)
		where WithAddedComponent : MonoBehaviour
	{
		PlacePropAt<WithAddedComponent>(position, (float)offX, (float)offY, size, sprite);
	}
	
	/// <summary>
	/// Puts one sprite in its own remembered container, which carries the WithAddedComponent
	/// component and sits at local z 0.5 under this object.
	/// </summary>
	private void PlacePropAt<WithAddedComponent>(Vector3 position, float offX, float offY, float size, Sprite sprite)
	 	where WithAddedComponent : MonoBehaviour
	{
		GameObject propInstances = new GameObject("Props");
		propsRemembered.Add (propInstances);
		propInstances.AddComponent<WithAddedComponent>();
		
		propInstances.transform.parent = this.gameObject.transform;
		propInstances.transform.localPosition = new Vector3(0, 0, .5f);
		
		position.x += offX;
		position.y += offY;
		
		GameObject prop = LayPropAtPoint<WithAddedComponent>(position, size, 0, sprite);
		prop.transform.parent = propInstances.transform;
		// Setting the parent keeps the prop's world position, and zeroing local z puts the prop at
		// the container's depth.
		prop.transform.localPosition = new Vector3(prop.transform.localPosition.x, prop.transform.localPosition.y, 0f);
	}


	/// <summary>
	/// Uses the same container setup as the Sprite version, but instantiates the prefab at unit
	/// scale and moves it to the offset world position before re-parenting it.
	/// </summary>
	private void PlacePropAt<WithAddedComponent>(Vector3 position, int offX, int offY, float size, GameObject prefab)
		where WithAddedComponent : MonoBehaviour
	{
		GameObject propInstances = new GameObject("Props");
		propsRemembered.Add (propInstances);
		propInstances.AddComponent<WithAddedComponent>();
		
		propInstances.transform.parent = this.gameObject.transform;
		propInstances.transform.localPosition = new Vector3(0, 0, .5f);
		
		position.x += offX;
		position.y += offY;

		GameObject effect = new GameObject ("PropEffect");
		// Intantiate object.
		effect = UnityEngine.Object.Instantiate (prefab, Vector3.zero, Quaternion.identity);
		
		effect.transform.localScale = new Vector3 (1f, 1f, 1f);
		effect.transform.parent = this.gameObject.transform;
        effect.transform.position = position;
 
		effect.transform.parent = propInstances.transform;
		effect.transform.localPosition = new Vector3(effect.transform.localPosition.x, effect.transform.localPosition.y, 0f);
	}
	
	/// <summary>
	/// Builds a ring of minCount to maxCount items spaced evenly in whole degrees from
	/// startingAngle. Each item gets size 0.8 to 1.2, distance 3 to 6 and rotation 0 to 359.
	/// Integer division can leave a wider last gap. Example: 7 items give a step of 51, so the
	/// angles run 0 to 306, leaving 54 degrees back to the start.
	/// </summary>
	private void MakeParticlesFunction(int minCount, int maxCount, out int[] angles, out float[] sizes
	   , out float[] displacements, out int[] rotations, int startingAngle = 0)
	{
		// Integer Random.Range excludes its upper bound, hence maxCount+1 so that maxCount itself
		// can be drawn.
		int itemsCount = UnityEngine.Random.Range(minCount, maxCount+1);
		int[] angleItems = new int[itemsCount];
		float[] sizeItems = new float[itemsCount];
		float[] displacementItems = new float[itemsCount];
		int[] rotationItems = new int[itemsCount];
		
		int step = 360/itemsCount;
		for(int i = 0; i < sizeItems.Length; i ++){
			angleItems[i] = startingAngle + i * step;
			float size = UnityEngine.Random.Range(0.8f, 1.2f);
			sizeItems[i] = size;
			displacementItems[i] = UnityEngine.Random.Range(3f, 6f);
			rotationItems[i] = UnityEngine.Random.Range(0, 360);
		}
		
		angles = angleItems;
		sizes = sizeItems;
		displacements = displacementItems;
		rotations = rotationItems;
	}

	/// <summary>
	/// Builds six items. Three main angles of 40 to 59 degrees go into quadrants chosen by side,
	/// and three companions sit 10 to 19 degrees to either side of them. Item 0 is forced to size
	/// 3, items 1 and 2 get 0.8 to 1, the companions get 0.3 to 0.6, and all lie 4 to 4.5 from the
	/// centre with zero rotation.
	/// </summary>
	private void MakePlanetSpreadFunction(out int[] angles, out float[] sizes
		                                 , out float[] displacements, out int[] rotation)
	{
		int itemsCount = 6;
		int[] angleItems = new int[itemsCount];
		float[] sizeItems = new float[itemsCount];
		float[] displacementItems = new float[itemsCount];
		bool side = UnityEngine.Random.Range(0, 2) == 0? true: false;
		angleItems[0] = UnityEngine.Random.Range(40, 60) + (side? 90:0);
		angleItems[1] = UnityEngine.Random.Range(40, 60) + 180 + (side? 90:0);
		angleItems[2] = UnityEngine.Random.Range(40, 60) + (!side? 90:0);
		angleItems[3] = angleItems[0] + UnityEngine.Random.Range(10, 20)* (UnityEngine.Random.value > 0.5f ? 1: -1);
		angleItems[4] = angleItems[1] + UnityEngine.Random.Range(10, 20)* (UnityEngine.Random.value > 0.5f ? 1: -1);
		angleItems[5] = angleItems[2] + UnityEngine.Random.Range(10, 20)* (UnityEngine.Random.value > 0.5f ? 1: -1);
		
		for(int i = 0; i < sizeItems.Length; i++) 
		{
			float x;
			if(i < 3) 
			{
				x = UnityEngine.Random.Range(0.8f, 1f);
			} else {
				x = UnityEngine.Random.Range(0.3f, 0.6f);
			}
			if(i == 0)
				x = 3f;
			
			sizeItems[i] = x;
			displacementItems[i] = UnityEngine.Random.Range(4f, 4.5f);
		}
		
		angles = angleItems;
		sizes = sizeItems;
		displacements = displacementItems;
		rotation = new int[itemsCount];
	}
	
	/// <summary>
	/// Builds two items in opposite quadrants at 30 to 59 and 210 to 239 degrees, or at 120 to 149
	/// and 300 to 329 when side is true. Sizes come from 0.5*(2i+1), giving 0.5 and 1.5, at
	/// distance 3.6 to 4.3 with zero rotation. The branches for 3 and 4 items only run if
	/// itemsCount is raised.
	/// </summary>
	private void MakeSpreadFunction(out int[] angles, out float[] sizes
	                                , out float[] displacements, out int[] rotation)
	{
		int itemsCount = 2;
		int[] angleItems = new int[itemsCount];
		float[] sizeItems = new float[itemsCount];
		float[] displacementItems = new float[itemsCount];
		bool side = UnityEngine.Random.Range(0, 2) == 0? true: false;
		angleItems[0] = UnityEngine.Random.Range(30, 60) + (side? 90:0);
		if(itemsCount >= 2)
			angleItems[1] = UnityEngine.Random.Range(30, 60) + 180 + (side? 90:0);
		if(itemsCount >= 3)
			angleItems[2] = UnityEngine.Random.Range(30, 60) + (!side? 90:0);
		if(itemsCount >= 4)
			angleItems[3] = UnityEngine.Random.Range(30, 60) + 180 + (!side? 90:0);
		
		for(int i = 0; i < sizeItems.Length; i++) 
		{ 
			float x;
			x = .5f * (i * 2 + 1);
			
			sizeItems[i] = x;
			displacementItems[i] = UnityEngine.Random.Range(3.6f, 4.3f);
		}
		
		angles = angleItems;
		sizes = sizeItems;
		displacements = displacementItems;
		rotation = new int[itemsCount];
	}
	
	/// <summary>
	/// Lays a two-item spread around the player-side position only. The container gets
	/// FloatingAnimator whatever type argument is given.
	/// </summary>
	private void LayImportantPropsAroundBothShips<WithAddedComponent>(Sprite sprite)
	{
		int[] angles;
    	float[] sizes;
        float[] displacement;
        int[] rotation;
        
		MakeSpreadFunction(out angles, out sizes, out displacement, out rotation);
		LayPropsAroundPoint<FloatingAnimator>(LeftSideShipPosition, angles, sizes, displacement, rotation, sprite);
	}
	
	/// <summary>
	/// Places each sprite at cos and sin of its angle times its displacement from position, all in
	/// one remembered container. The loop runs over angles, so sizes, displacement and rotation
	/// must be at least as long. Example: angle 90 with displacement 4 gives an offset of about (0,
	/// 4).
	/// </summary>
	private void LayPropsAroundPoint<WithAddedComponent>(Vector3 position, int[] angles, float[] sizes
	                                 , float[] displacement, int[] rotation, Sprite sprite)
			where WithAddedComponent : MonoBehaviour
	{
		int[] finalAngles = angles;
		float[] finalSizes = sizes;
				
		GameObject propInstances = new GameObject("Props");
		propsRemembered.Add (propInstances);
		propInstances.AddComponent<WithAddedComponent>();
		
		propInstances.transform.parent = this.gameObject.transform;
		propInstances.transform.localPosition = new Vector3(0, 0, .5f);
		
		for(int i = 0; i < finalAngles.Length; i ++){
			Vector3 offsetPosition = new Vector3(Mathf.Cos(finalAngles[i] * Mathf.PI/180)
			                                     , Mathf.Sin(finalAngles[i] * Mathf.PI/180));
			offsetPosition *= displacement[i];
			offsetPosition += position;
			
			GameObject prop = LayPropAtPoint<WithAddedComponent>(offsetPosition, finalSizes[i], rotation[i], sprite);
			prop.transform.parent = propInstances.transform;
			prop.transform.localPosition = new Vector3(prop.transform.localPosition.x, prop.transform.localPosition.y, 0f);
		}
	}

	/// <summary>
	/// Uses the same ring layout but cycles through sprites from a random start. Example: 3 sprites
	/// with randomIndex 2 give sprites 2, 0, 1, 2 and so on. An empty sprites array makes the
	/// modulo throw.
	/// </summary>
	private void LayPropsAroundPoint<WithAddedComponent>(Vector3 position, int[] angles, float[] sizes
	                                                     , float[] displacement, int[] rotation, Sprite[] sprites)
	    where WithAddedComponent : MonoBehaviour
	{
		int[] finalAngles = angles;
		float[] finalSizes = sizes;
		
		
		GameObject propInstances = new GameObject ("Props");
		propInstances.AddComponent<WithAddedComponent> ();
		
		propInstances.transform.parent = this.gameObject.transform;
		propInstances.transform.localPosition = new Vector3 (0, 0, 0.5f);
		
		int randomIndex = UnityEngine.Random.Range (0, sprites.Length);

		for(int i = 0; i < finalAngles.Length; i ++){
			Vector3 offsetPosition = new Vector3(Mathf.Cos(finalAngles[i] * Mathf.PI/180)
			                                     , Mathf.Sin(finalAngles[i] * Mathf.PI/180));
			offsetPosition *= displacement[i];
			offsetPosition += position;
			GameObject prop = LayPropAtPoint<WithAddedComponent>(offsetPosition, finalSizes [i], rotation [i], sprites [(i + randomIndex) % sprites.Length]);
			prop.transform.parent = propInstances.transform;
			prop.transform.localPosition = new Vector3(prop.transform.localPosition.x, prop.transform.localPosition.y, 0f);
		}
	}
	
	/// <summary>
	/// Creates a bare sprite object, scales it uniformly and turns it about z by rotation degrees.
	/// It is parented here and then moved to the world position, and callers re-parent it into
	/// their container.
	/// </summary>
	private GameObject LayPropAtPoint<WithAddedComponent>(Vector3 position, float scale, int rotation, Sprite sprite)
		where WithAddedComponent : MonoBehaviour
	{
		GameObject prop = new GameObject("Prop");
		prop.transform.localScale = new Vector3(scale, scale, scale);
		prop.transform.Rotate(new Vector3(0f, 0, 1f), rotation);
		prop.transform.parent = this.gameObject.transform;
		prop.transform.position = position;
		
		SpriteRenderer filter = prop.AddComponent<SpriteRenderer>();
		filter.sprite = sprite;
		
		return prop;
	}
	
	
	/// <summary>
	/// Alpha is idleTime * percent + minimumAlpha, so it is 0.3 at percent 0 and 1.0 at percent 1.
	/// Example: 0.3 s into an up phase, percent is 0.5 and alpha is 0.65. The down phase takes
	/// glowDownTime and counts percent from 1 toward 0. The start time and phase are random.
	/// </summary>
	private IEnumerator NebulaGlowRoutine() {
		float timeCollect = UnityEngine.Random.Range(0, glowUpTime);
		bool upPhase = UnityEngine.Random.value > 0.5f ? true : false;
		while (true) {
			timeCollect += Time.deltaTime;
			
			float percent = timeCollect / (upPhase ? glowUpTime : glowDownTime);
			if (!upPhase) {
				percent = 1 - percent;
			}
			
			float alpha = idleTime * percent + minimumAlpha;
			Color c = sharedNebulaMaterial.color;
			c.a = alpha;
			sharedNebulaMaterial.color = c;
			// The last step can pass an end slightly. The phase flips and timeCollect resets, so
			// the next step starts from that end. The pause lasts 0.7 to 1.2 s.
			if (alpha >= 1 || alpha <= minimumAlpha) {
				upPhase = !upPhase;
				timeCollect = 0f;
				yield return new WaitForSeconds(idleTime + UnityEngine.Random.Range(0, idleTimeVarient));
			}		
			yield return null;	
		}
	}
	#region internal class
	
	#endregion

	/// <summary>
	/// Draws Size as a box centred on this transform, matching the centred tile and container.
	/// </summary>
	public void OnDrawGizmos() {
		Gizmos.color = Color.gray;
		Gizmos.DrawWireCube(transform.position, new Vector3(Size.x,Size.y,1));
	}
}
