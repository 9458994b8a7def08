/*
 * Shows a repair icon over a module while that module is being repaired, and destroys the icon
 * when the repair stops or the module is gone. A static list shared by all icons records which
 * modules already have one. A second `Watch` on the same module destroys the new icon, and
 * `OnDestroy` removes the entry so the module can get an icon again.
 */
using UnityEngine;

namespace BellaRo
{
	/// <summary>
	/// Handles the Repair status HUD. Spawned by the Module script, only 
	/// one per game otherwise OnDestroy() will not receive a correct notificatoin.
	/// </summary>
	public class RepairIconController : BellaRoBaseMonoBehavior
	{
		private static System.Collections.Generic.List<GameObject> WatchingModuleGameObjects;

		public GameObject Body;

		private Module mModule;
		private GameObject mModuleGameObject;
	
		public RepairIconController()
		{
		}
	
		public void Watch(Module module)
		{
			if(WatchingModuleGameObjects == null)
			{
				WatchingModuleGameObjects = new System.Collections.Generic.List<GameObject>(10);
			}

			if(WatchingModuleGameObjects.Contains(module.gameObject))
			{
				// This icon never sets `mModuleGameObject`, so its `OnDestroy` finds nothing to
				// remove and the first icon keeps its entry.
				Object.Destroy(gameObject);
				return;
			}
			WatchingModuleGameObjects.Add(module.gameObject);

			mModule = module;
			mModuleGameObject = module.gameObject;
			
			transform.position = module.GetWorldCenter();
		}

		void Awake()
		{
		}

		public override void DeferUpdate(float deltaTime)
		{
			base.DeferUpdate(deltaTime);
			
			bool destroyIconFlag = false;

			// A destroyed module compares equal to null through Unity's object equality, which
			// also ends the icon.
			if(mModuleGameObject == null)
			{
				destroyIconFlag = true;
			}
			else if(mModule.IsBeingRepaired)
			{
				// The icon only hides, and is not destroyed, while the module's object is
				// inactive; it reappears when the object becomes active again during the repair.
				if(mModule.gameObject.activeInHierarchy)
				{
				Body.SetActive(true);
				}
				else
				{
					Body.SetActive(false);
				}
			}
			else
			{
				destroyIconFlag = true;
			}
			
			if(destroyIconFlag)
			{
				Object.Destroy(gameObject);
			}
		}

		void OnDestroy()
		{
			if(WatchingModuleGameObjects != null && WatchingModuleGameObjects.Contains(mModuleGameObject))
			{
				WatchingModuleGameObjects.Remove(mModuleGameObject);				
			}
		}
	}

}
