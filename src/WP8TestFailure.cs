using UnityEngine;

using BellaRo;

public class WP8TestFailure : MonoBehaviour {
	
	/// <summary>
	/// Gets the ship.
	/// </summary>
	/// <value>The ship.</value>
  public BellaRo.Ship Ship {
    // Read-only; the class itself never assigns mShip.
    get { return mShip; }
  }
	
	private BellaRo.Ship mShip;

	public int Id;
	public BellaRo.ShipStyle Style;
}
