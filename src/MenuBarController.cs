/*
 * Keeps the top bar's gold, gem and fuel labels in step with the current player profile and team,
 * rewriting a label only when its value changes.
 */
using UnityEngine;

public class MenuBarController : BellaRoBaseMonoBehavior {
	public int Gems;
	public int Golds;
	public int Fuel;
	public UILabel LblGems;
	public UILabel LblGolds;
	public UILabel LblFuel;

	/// <summary>
	/// Init some value
	/// </summary>
	void Start( ) {
		// -1 differs from any non-negative amount, so the first update writes all three labels.
		this.Gems = -1;
		this.Golds = -1;
		this.Fuel = -1;
	}

	void Awake() {
	}

	public override void DeferUpdate( float deltaTime )
	{
		// Fuel is read from Game.Current.Team, so all labels wait until a team exists.
		if (Game.Current != null &&
			Game.Current.Team != null )
		{
			if (this.Golds != Game.Current.CurrentPlayerProfile.Gold )
			{
				this.Golds = Game.Current.CurrentPlayerProfile.Gold;
				// The "#,#" format turns 0 into an empty string, so zero is written by hand;
				// 1234567 becomes 1,234,567 with the culture's group separator.
				if (this.Golds == 0)
				{
					this.LblGolds.text = "0";
				}
				else
				{
					this.LblGolds.text = this.Golds.ToString("#,#");
				}

			}

			if (this.Gems != Game.Current.CurrentPlayerProfile.Gem )
			{
				this.Gems = Game.Current.CurrentPlayerProfile.Gem;
				if (this.Gems == 0)
				{
					this.LblGems.text = "0";
				}
				else
				{
					this.LblGems.text = this.Gems.ToString("#,#");
				}
			}

			if (this.Fuel != Game.Current.Team.Fuel )
			{
				this.Fuel = Game.Current.Team.Fuel;
				if (this.Fuel == 0)
				{
					this.LblFuel.text = "0";
				}
				else
				{
					this.LblFuel.text = this.Fuel.ToString("#,#");
				}
			}
		}
	}
}
