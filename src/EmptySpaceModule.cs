/*
 * Module for an empty room space, room type 90, that can't be damaged or repaired: health is
 * pinned to 1 with no damage on wake and again after each data copy in either direction. Its
 * update runs only UpdateEachDebugging and skips the base update.
 */
using BellaRo;

public class EmptySpaceModule : Module
{
	public const byte UNIVERSAL_ROOM_TYPE = Settings.ROOM_EMPTY;

	public byte SubtitueRoomType
	{
		// The substitute room type is kept in the inherited Style field.
		get { return Style; }
		set { Style = value; }
	}

	public override byte RoomType
	{ 
		get { return 90; } 
	}

	private GenericModuleDrawer mCacheModuleDrawer;

	protected override void Awake()
	{
		base.Awake();

		mCacheModuleDrawer = gameObject.GetComponent<GenericModuleDrawer>();
		Health = 1;
		HealthDamages = 0;
	}

	public override void OnReceiveDamage(byte damage)
	{
		// nope
	}

	public override void OnReceiveRepair(float repair)
	{
		// nope
	}

	public override void OnShipUpdate(float deltaTime)
	{
		UpdateEachDebugging();
	}
	
	#region Data

	protected override void CreateIFNotExistData()
	{
		if (Data == null)
			Data = new EmptySpaceModuleData();
	}
	
	public override void CopyFromModuleData(ModuleData data)
	{
		base.CopyFromModuleData(data);

		// Re-forced after the copy so loaded data can never leave the space damaged.
		Health = 1;
		HealthDamages = 0;
	}
	
	public override void UpdateToModuleData(ModuleData data)
	{
		base.UpdateToModuleData(data);

		Health = 1;
		HealthDamages = 0;
	}
	
	#endregion
}
