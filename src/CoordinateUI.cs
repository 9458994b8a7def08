/*
 * Shows the player's sector and galaxy name and their galaxy coordinates. Each time it is enabled,
 * it scrambles both coordinate labels with random digits for 0.4 s, then writes the real position
 * from the player token; until then, UpdateCoordinatePosition ignores incoming values.
 * StartRealtimeCoordinateUpdate replaces any running routine with one that rereads the position
 * every 0.02 s.
 */
using System.Collections;
using UnityEngine;

public class CoordinateUI : MonoBehaviour
{
	public UILabel coordinateX;

	public UILabel coordinateY;

	public UILabel sectorName;

	private const float numberUpdateFrequency = 0.02f;

	public bool onRunNumberFinished = false;

	private int coorXRemember = -1;

	private int coorYRemember = -1;

	private void OnEnable()
	{
		onRunNumberFinished = false;
		UpdateSectorName();
		StartCoroutine(RunningNumber());
	}

	/// <summary>
	/// Marking the scramble finished lets UpdateCoordinatePosition write values even while the
	/// object is disabled.
	/// </summary>
	private void OnDisable()
	{
		StopAllCoroutines();
		onRunNumberFinished = true;
	}

	public void UpdateCoordinatePosition(int x, int y)
	{
		if (onRunNumberFinished)
		{
			coorXRemember = x;
			coorYRemember = y;
			coordinateX.text = coorXRemember.ToString();
			coordinateY.text = coorYRemember.ToString();
		}
	}

	private IEnumerator RunningNumber()
	{
		float runningTime = 0.4f;
		while (runningTime > 0f)
		{
			// The int overload excludes its upper bound, so values run from 0 to 99998, padded to
			// five digits, such as 00042.
			float runningNumber = Random.Range(0, 99999);
			coordinateX.text = runningNumber.ToString("00000");
			runningNumber = Random.Range(0, 99999);
			coordinateY.text = runningNumber.ToString("00000");
			// 0.4 s in 0.02 s steps gives about 20 refreshes.
			runningTime -= 0.02f;
			yield return new WaitForSeconds(0.02f);
		}
		onRunNumberFinished = true;
		SetCoordinate();
	}

	private void SetCoordinate()
	{
		coorXRemember = (int)Game.Current.PlayerToken.PointInGalaxyForCoordinateUI.x;
		coorYRemember = (int)Game.Current.PlayerToken.PointInGalaxyForCoordinateUI.y;
		coordinateX.text = coorXRemember.ToString();
		coordinateY.text = coorYRemember.ToString();
	}

	private void UpdateSectorName()
	{
		int sector = Game.Current.CurrentPlayerProfile.Sector;
		int galaxy = Game.Current.CurrentPlayerProfile.Galaxy;
		if (sector == 1)
		{
			sectorName.text = "Panthera";
		}
		else if (sector == 2)
		{
			sectorName.text = "Pirate";
		}
		else if (sector == 3)
		{
			sectorName.text = "Wolf";
		}
		else
		{
			// Sectors 1 to 3 are named above; any other sector reads the settings array at sector
			// - 1, so sector 4 uses element 3.
			sectorName.text = BellaRo.Settings.UNIVERSE_SECTOR_NAMES[sector - 1];
		}
		// The galaxy number always shows two digits: 7 gives " - 07" and 12 gives " - 12".
		if (galaxy < 10)
		{
			UILabel label = sectorName;
			label.text = label.text + " - 0" + galaxy;
		}
		else
		{
			UILabel label = sectorName;
			label.text = label.text + " - " + galaxy;
		}
	}

	public void StartRealtimeCoordinateUpdate()
	{
		StopAllCoroutines();
		StartCoroutine(CoordinateUpdateRoutine());
	}

	private IEnumerator CoordinateUpdateRoutine()
	{
		while (true)
		{
			SetCoordinate();
			yield return new WaitForSeconds(0.02f);
		}
	}
}
