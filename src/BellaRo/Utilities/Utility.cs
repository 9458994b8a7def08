using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Parse;

namespace BellaRo.Utilities
{
	/// <summary>
	/// Shared helpers: team files, catalogue refreshes of saved data, UI-space conversions and
	/// small random and text tools.
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Reads a team file: the data version, then the team in that version's layout. Bad data
		/// throws. The team is not reset first; callers do that.
		/// </summary>
		public static void LoadTeam(Team team, string path)
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
			{
				int version = reader.ReadInt32();
				team.RestoreData(reader, version);
			}
		}

		public static void SaveTeam(Team team, string path)
		{
			using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
			{
				writer.Write(Settings.SAVE_VERSION);
				team.WriteData(writer);
			}
		}

		/// <summary>
		/// A .ship file is a team file holding the ship alone, so it reads back through
		/// Team.RestoreData.
		/// </summary>
		public static void SaveShip(Ship ship, string path)
		{
			using (BinaryWriter writer = new BinaryWriter(File.Open(path, FileMode.Create)))
			{
				writer.Write(Settings.SAVE_VERSION);
				writer.Write(ship.Style);
				ship.WriteData(writer);
				// No crew, no agents, no missiles, no fuel, no knocked-out crew.
				for (int i = 0; i < 5; i++)
				{
					writer.Write(0);
				}
			}
		}

		/// <summary>
		/// One char per byte, so any byte sequence survives the round trip through a string.
		/// </summary>
		public static byte[] ConvertStringToByteArrayWithoutEncoding(string text)
		{
			byte[] bytes = new byte[text.Length];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = (byte)text[i];
			}
			return bytes;
		}

		public static string ConvertByteArrayToStringWithoutEncoding(byte[] bytes)
		{
			char[] chars = new char[bytes.Length];
			for (int i = 0; i < chars.Length; i++)
			{
				chars[i] = (char)bytes[i];
			}
			return new string(chars);
		}

		public static void ShuffleList<T>(List<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T item = list[i];
				list[i] = list[j];
				list[j] = item;
			}
		}

		/// <summary>
		/// Joins the messages of all inner exceptions. Parse errors show their error code with the
		/// message; other errors show the message alone.
		/// </summary>
		public static string ExtractParseExceptionMessage(this AggregateException exception)
		{
			string message = string.Empty;
			for (int i = 0; i < exception.InnerExceptions.Count; i++)
			{
				Exception innerException = exception.InnerExceptions[i];
				ParseException parseException = innerException as ParseException;
				if (parseException != null)
				{
					message += string.Format("- [{0}]:\t{1}", parseException.Code, parseException.Message);
					if (i > 0)
					{
						message += "\n";
					}
				}
				else
				{
					message += innerException.Message;
				}
			}
			return message;
		}

		/// <summary>
		/// Copies the catalogue stats of each module's item into the module, so balance changes
		/// reach saved ships. Damage stays; a module whose item is not in the catalogue is left as
		/// it is.
		/// </summary>
		public static void SyncShipModulesAttributesWithDatabase(Ship ship, ModuleItemDB db)
		{
			for (int i = 0; i < ship.Modules.Count; i++)
			{
				Module module = ship.Modules[i];
				ModuleItem item = db.QueryByName(module.ItemName);
				if (item == null || item.GetModuleType() != module.RoomType)
				{
					continue;
				}
				byte healthDamages = module.HealthDamages;
				module.CopyFromModuleData(item.Data);
				module.HealthDamages = healthDamages;
				module.UpdateToSelfModuleData();
			}
		}

		public static void SyncCrewsAttributeWithDatabase(List<Crew> crews, CrewDataDB db)
		{
			for (int i = 0; i < crews.Count; i++)
			{
				SyncCrewDataAttributeWithDatabase(crews[i].Data, db, true);
			}
		}

		/// <summary>
		/// Copies the catalogue stats of the entry with the record's database key into the record.
		/// The crew's own name, look, positions, damage and tutorial refer ID stay, and so do its experience and skill
		/// levels when keepProgress is set. A record with no entry is left as it is.
		/// </summary>
		public static void SyncCrewDataAttributeWithDatabase(CrewData data, CrewDataDB db, bool keepProgress)
		{
			CrewData source = data.DatabaseKey != null ? db.QueryByDatabaseKey(data.DatabaseKey) : null;
			if (source == null)
			{
				return;
			}
			CrewData own = new CrewData();
			own.CopyFrom(data);
			data.CopyFrom(source);
			data.CrewName = own.CrewName;
			data.Style = own.Style;
			data.PosX = own.PosX;
			data.PosY = own.PosY;
			data.MarkPosX = own.MarkPosX;
			data.MarkPosY = own.MarkPosY;
			data.HealthDamages = own.HealthDamages;
			data.TutorialReferID = own.TutorialReferID;
			if (keepProgress)
			{
				data.PilotSkillExperience = own.PilotSkillExperience;
				data.EngineeringSkillExperience = own.EngineeringSkillExperience;
				data.WeaponSkillExperience = own.WeaponSkillExperience;
				data.ScienceSkillExperience = own.ScienceSkillExperience;
				data.PilotSkillLevel = own.PilotSkillLevel;
				data.EngineeringSkillLevel = own.EngineeringSkillLevel;
				data.WeaponSkillLevel = own.WeaponSkillLevel;
				data.ScienceSkillLevel = own.ScienceSkillLevel;
			}
		}

		public static void SyncCargoModuleItemsWithDatabase(ShipCargo cargo, ModuleItemDB db)
		{
			for (int i = 0; i < cargo.GetNumberOfTotalItems(); i++)
			{
				SyncModuleItemWithDatabase(cargo.GetItemAt(i), db);
			}
		}

		public static void SyncShopModuleItemsWithDatabase(BeaconShop shop, ModuleItemDB db)
		{
			for (int i = 0; i < shop.Items.Count; i++)
			{
				SyncModuleItemWithDatabase(shop.Items[i], db);
			}
		}

		/// <summary>
		/// Refreshes a module item's stats and texts from the catalogue item of the same name,
		/// keeping its damage. Other items are left as they are.
		/// </summary>
		private static void SyncModuleItemWithDatabase(Item item, ModuleItemDB db)
		{
			ModuleItem moduleItem = item as ModuleItem;
			ModuleItem source = moduleItem != null ? db.QueryByName(moduleItem.Name) : null;
			if (source == null || source.GetModuleType() != moduleItem.GetModuleType())
			{
				return;
			}
			byte healthDamages = moduleItem.Data.HealthDamages;
			moduleItem.Data.CopyFrom(source.Data);
			moduleItem.Data.HealthDamages = healthDamages;
			moduleItem.ShortBriefText = source.ShortBriefText;
			moduleItem.LongBriefText = source.LongBriefText;
			moduleItem.RedemptionPrice = source.RedemptionPrice;
		}

		/// <summary>
		/// Bounds of all widgets under the transform, in screen pixels.
		/// </summary>
		public static Bounds GetUIWidgetBoundaryInScreenSpace(Camera uiCamera, Transform widget)
		{
			Vector3 min = uiCamera.WorldToScreenPoint(widget.position);
			Vector3 max = min;
			UIWidget[] widgets = widget.GetComponentsInChildren<UIWidget>();
			for (int i = 0; i < widgets.Length; i++)
			{
				Vector3[] corners = widgets[i].localCorners;
				for (int j = 0; j < corners.Length; j++)
				{
					Vector3 p = uiCamera.WorldToScreenPoint(widgets[i].transform.TransformPoint(corners[j]));
					if (i == 0 && j == 0)
					{
						min = max = p;
					}
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
			}
			Bounds bounds = new Bounds();
			bounds.center = (min + max) / 2f;
			bounds.size = max - min;
			return bounds;
		}

		/// <summary>
		/// The root is not needed: the UI camera alone maps the widgets to the screen.
		/// </summary>
		public static Bounds GetUIWidgetBoundaryInScreenSpace(Camera uiCamera, Transform widget, UIRoot root)
		{
			return GetUIWidgetBoundaryInScreenSpace(uiCamera, widget);
		}

		/// <summary>
		/// The NGUI position, local to the root, of the screen point where the world camera shows
		/// the world point.
		/// </summary>
		public static Vector3 ConvertPositionFromWorldToUISpace(Vector3 worldPosition, Camera worldCamera, Camera uiCamera, UIRoot root)
		{
			Vector3 screenPosition = worldCamera.WorldToScreenPoint(worldPosition);
			Vector3 uiPosition = root.transform.InverseTransformPoint(uiCamera.ScreenToWorldPoint(screenPosition));
			uiPosition.z = 0f;
			return uiPosition;
		}

		/// <summary>
		/// Scales a size under the parent by the scales of the parent and all its ancestors.
		/// </summary>
		public static Vector3 ConvertScaleFromLocalToWorldSpace(this Vector3 scale, Transform parent)
		{
			for (Transform t = parent; t != null; t = t.parent)
			{
				Vector3 s = t.localScale;
				scale = new Vector3(scale.x * s.x, scale.y * s.y, scale.z * s.z);
			}
			return scale;
		}

		/// <summary>
		/// Sizes the sprite to the largest size that fits in the box with the sprite's own aspect
		/// ratio.
		/// </summary>
		public static void ResizeUISpriteToFitSize(UISprite sprite, float maxWidth, float maxHeight)
		{
			sprite.MakePixelPerfect();
			if (sprite.width <= 0 || sprite.height <= 0)
			{
				return;
			}
			float scale = Mathf.Min(maxWidth / sprite.width, maxHeight / sprite.height);
			int width = Mathf.RoundToInt(sprite.width * scale);
			int height = Mathf.RoundToInt(sprite.height * scale);
			sprite.width = width;
			sprite.height = height;
		}

		/// <summary>
		/// A deterministic hash of the seed, never negative, so it can index arrays through %.
		/// </summary>
		public static int GenerateRandomNumber(int seed)
		{
			uint x = (uint)seed;
			x = ((x >> 16) ^ x) * 0x45d9f3b;
			x = ((x >> 16) ^ x) * 0x45d9f3b;
			x = (x >> 16) ^ x;
			return (int)(x & 0x7fffffff);
		}

		/// <summary>
		/// Drops every character that is not allowed; removed tells whether any was dropped.
		/// </summary>
		public static string CleanInputText(string text, char[] allowedCharacters, out bool removed)
		{
			System.Text.StringBuilder cleaned = new System.Text.StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				if (Array.IndexOf(allowedCharacters, text[i]) >= 0)
				{
					cleaned.Append(text[i]);
				}
			}
			removed = cleaned.Length != text.Length;
			return cleaned.ToString();
		}

		/// <summary>
		/// Reports whether the internet is reachable, once the reachability verifier knows. A verifier
		/// that last found no connection checks again first.
		/// </summary>
		public static void CheckInternetReachAbility(Action<InternetReachabilityVerifier.Status> callback)
		{
			InternetReachabilityVerifier verifier = InternetReachabilityVerifier.Instance;
			if (verifier == null)
			{
				GameObject verifierObject = new GameObject("InternetReachabilityVerifier");
				UnityEngine.Object.DontDestroyOnLoad(verifierObject);
				verifier = verifierObject.AddComponent<InternetReachabilityVerifier>();
			}
			else if (verifier.status != InternetReachabilityVerifier.Status.NetVerified && verifier.status != InternetReachabilityVerifier.Status.PendingVerification)
			{
				verifier.forceReverification();
			}
			verifier.StartCoroutine(WaitForReachability(verifier, callback));
		}

		private static IEnumerator WaitForReachability(InternetReachabilityVerifier verifier, Action<InternetReachabilityVerifier.Status> callback)
		{
			while (verifier.status == InternetReachabilityVerifier.Status.PendingVerification)
			{
				yield return null;
			}
			callback(verifier.status);
		}

		/// <summary>
		/// Weapon power: damage to hull (weighted by 10) and crew per 10 seconds. For example 1
		/// hull and 5 crew damage, 2 shots every 5 seconds score 60.
		/// </summary>
		public static float CalcualteWeaponModuleScore(WeaponModule weapon)
		{
			return CalculateWeaponScore(weapon.HullDamagesPerShot, weapon.CrewDamagesPerShot, weapon.ShotPerCharge, weapon.RechargeRate);
		}

		public static float CalcualteWeaponModuleScore(WeaponModuleData weapon)
		{
			return CalculateWeaponScore(weapon.HullDamagesPerShot, weapon.CrewDamagesPerShot, weapon.ShotPerCharge, weapon.RechargeRate);
		}

		private static float CalculateWeaponScore(byte hullDamages, byte crewDamages, int shots, float rechargeRate)
		{
			return (hullDamages * 10f + crewDamages) * shots * 10f / Mathf.Max(rechargeRate, 0.1f);
		}

		/// <summary>
		/// A random int in [min, maxExclusive) other than exclude. A range holding only the
		/// excluded value gives it back.
		/// </summary>
		public static int RandomRangeExclude(int min, int maxExclusive, int exclude)
		{
			if (exclude < min || exclude >= maxExclusive)
			{
				return UnityEngine.Random.Range(min, maxExclusive);
			}
			if (maxExclusive - min < 2)
			{
				return min;
			}
			int value = UnityEngine.Random.Range(min, maxExclusive - 1);
			return value >= exclude ? value + 1 : value;
		}

		public static string GetRandomCrewNameFromAllAvailable()
		{
			return Crew.GetRandomCrewName((CharacterType)UnityEngine.Random.Range(0, (int)CharacterType.WolfLady + 1));
		}

		/// <summary>
		/// The system's busy indicator exists on phones only; elsewhere nothing shows.
		/// </summary>
		public static void ShowActivityIndicatorIfAvailable()
		{
#if UNITY_IOS || UNITY_ANDROID
			Handheld.StartActivityIndicator();
#endif
		}

		public static void StopActivityIndicator()
		{
#if UNITY_IOS || UNITY_ANDROID
			Handheld.StopActivityIndicator();
#endif
		}
	}
}
