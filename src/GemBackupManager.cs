/*
 * Holds a persistent singleton that reports gem updates and tracks a count of unfulfilled gems.
 * UpdateGemOnParse contacts no server: its coroutine raises OnGemUpdated with success at once.
 * Awake loads the count from PlayerPrefs, and the add, subtract and clear methods change only the
 * in-memory value.
 */
using Parse;
using BellaRo.Entity.Online;
using System.Collections;
using UnityEngine;

public class GemBackupManager : MonoBehaviour
{
	public delegate void GemUpdate(bool success, string message, string iapProductID);
	public static GemBackupManager Instance;
	private int UnfulfilledGem;
	public static event GemUpdate OnGemUpdated;

	private void Awake()
	{
		if (Instance != null) {
			Debug.LogWarning("Gem Backup Manager already exist, destroy this one.");
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		Instance = this;
		UnfulfilledGem = PlayerPrefs.GetInt("UnfulfilledGem", 0);
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	public void UpdateGemOnParse(int amount, string iapProductID)
	{
		StartCoroutine(_UpdateGemOnParse(amount, iapProductID));
	}

	private IEnumerator _UpdateGemOnParse(int amount, string iapProductID)
	{
		Debug.LogFormat("[GemBackupManager::_UpdateGemOnParse] {0} -- bypass server connection...", BellaRo.Settings.OBSOLETE_FEATURE_SINCE_V_1_6);
		OnGemUpdated(true, string.Format("Update new {0} amount... success!!", "Catmium"), iapProductID);
		yield break;
	}

	public void AddUnFulfilledGem(int amount)
	{
		Debug.Log("AddUnFulfilGem");
		UnfulfilledGem += amount;
	}

	/// <summary>
	/// Floors the count at 0, so 5 minus 8 gives 0.
	/// </summary>
	public void MinusUnFulfilledGem(int amount)
	{
		UnfulfilledGem -= amount;
		if (UnfulfilledGem < 0) {
			UnfulfilledGem = 0;
		}
	}

	public void ClearUnfulfilledGem()
	{
		UnfulfilledGem = 0;
	}
}
