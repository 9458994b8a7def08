/*
 * Forwards game events to Google Analytics: every Track method builds a category, action, label
 * and value and passes them to TrackEvent, which logs them and hands them to the WP8StaticInterop
 * event hook. Gem and special-offer purchases also send a transaction through TrackTransaction.
 * Battle tracking keeps state between calls: TrackBattleStart records the enemy and start time,
 * and TrackBattleEnd uses both, so the calls must come in that order. All callers share the one
 * instance from current.
 */
using UnityEngine;
using BellaRo;

/// <summary>
/// The game's Google Analytics wrapper. There is no analytics service here: each event is logged,
/// and sent on through the WP8StaticInterop analytics hooks when a host has set them.
/// </summary>
public class GoogleAnalyticManager
{
	public const string GA_CATEGORY_BATTLE = "Battle";
	public const string GA_CATEGORY_TRAVEL = "Travel";
	public const string GA_CATEGORY_ARENA = "Arena";
	public const string GA_CATEGORY_CREW = "Crew";

	public const string GA_ACT_WIN = "Win";
	public const string GA_ACT_LOSE = "Lose";
	public const string GA_ACT_VISIT = "Visit";
	public const string GA_ACT_USE = "Use";
	public const string GA_ACT_REVIVED = "Revived";
	public const string GA_ACT_DIED = "Died";
	public const string GA_ACT_JUMP = "Jump";
	public const string GA_ACT_ESCAPE = "Escape";
	public const string GA_ACT_NOT_AVAILABLE = "Not_Available";
	public const string GA_ACT_PLAYER_DESTROY = "Player_Destroy";
	public const string GA_ACT_PLAYER_CREW_WIPE = "Player_Crew_Wipe";
	public const string GA_ACT_ENEMY_DESTROY = "Enemy_Destroy";
	public const string GA_ACT_ENEMY_CREW_WIPE = "Enemy_Crew_Wipe";
	public const string GA_ACT_ENEMY_SURRENDER = "Enemy_Surrender";

	public const string GA_LABEL_USE_RANDOM_ENEMY = "Use_Random_Enemy";
	public const string GA_LABEL_STARGATE = "Stargate";
	public const string GA_LABEL_SHOP = "Shop";
	public const string GA_LABEL_REVIVE = "Revive";
	public const string GA_LABEL_MISSILE = "Missile";
	public const string GA_LABEL_HANGAR = "Hangar";
	public const string GA_LABEL_DIE = "Die";
	public const string GA_LABEL_CLOSE = "Close";
	public const string GA_LABEL_ARENA = "Arena";

	public enum EventCategory
	{
		Hangar,
		Ship
	}

	public enum EventAction
	{
		Unlock,
		Sold_Ship
	}

	public enum EventGoogleCategory
	{
		ShipSlot
	}

	/// <summary>
	/// The shared instance: the first read of current creates it, and every later read returns the
	/// same one.
	/// </summary>
	private static GoogleAnalyticManager mCurrent;

	// Sent with every event as the player's custom dimension.
	private string mPlayerDimension = "Free";
	private string mBattleEnemyShip;
	private float mBattleStartTime;

	public static GoogleAnalyticManager current
	{
		get
		{
			if (mCurrent == null)
			{
				mCurrent = new GoogleAnalyticManager();
			}
			return mCurrent;
		}
	}

	/// <summary>
	/// The value is cut to an int toward zero before it goes to the hook, so a 12.7 second duration
	/// is sent as 12. The player dimension only appears in the log line.
	/// </summary>
	public void TrackEvent(string category, string action, string label, float value)
	{
		Debug.Log(string.Format("[GA] Event {0} / {1} / {2} / {3} ({4})", category, action, label, value, mPlayerDimension));
		WP8StaticInterop.GoogleAnalyticSendEvent(category, action, label, (int)value);
	}

	public void TrackGemSpend(int amount, string itemName)
	{
		TrackEvent("Gem", "Spend", itemName, amount);
	}

	public void TrackGemEarn(int amount)
	{
		TrackEvent("Gem", "Earn", "Gem", amount);
	}

	/// <summary>
	/// A bought gem pack is reported twice: once as a Gem event counting the gems, and once as a
	/// transaction carrying the price.
	/// </summary>
	public void TrackGemBought(string sku, string name, int amount, float price)
	{
		TrackEvent("Gem", "Bought", name, amount);
		TrackTransaction(sku, name, price);
	}

	public void TrackSpecialOfferBought(string sku, float price)
	{
		TrackEvent("SpecialOffer", "Bought", sku, 1);
		TrackTransaction(sku, sku, price);
	}

	private void TrackTransaction(string sku, string name, float price)
	{
		WP8StaticInterop.GoogleAnalyticsTransactionItemInfo item = new WP8StaticInterop.GoogleAnalyticsTransactionItemInfo();
		item.SKU = sku;
		item.Name = name;
		// The float price is scaled to millionths, so a price of 2.5 becomes 2500000.
		item.PriceInMicros = (long)(price * 1000000);
		item.Quantity = 1;
		WP8StaticInterop.GoogleAnalyticsTransactionInfo transaction = new WP8StaticInterop.GoogleAnalyticsTransactionInfo();
		// The UTC tick count is added so that two purchases of the same SKU get different IDs.
		transaction.ID = sku + "_" + System.DateTime.UtcNow.Ticks;
		// The transaction's cost is the price of its single item, since the quantity is 1.
		transaction.Cost = item.PriceInMicros;
		transaction.Items = new WP8StaticInterop.GoogleAnalyticsTransactionItemInfo[] { item };
		Debug.Log(string.Format("[GA] Transaction {0}: {1} for {2}", transaction.ID, name, price));
		WP8StaticInterop.GoogleAnalyticsSendTransaction(transaction);
	}

	public void TrackItemBought(ModuleItem item, string category, int quantity)
	{
		TrackEvent("Item", "Bought_" + category, item.Name, quantity);
	}

	public void TrackItemSold(ModuleItem item, string category, int quantity)
	{
		TrackEvent("Item", "Sold_" + category, item.Name, quantity);
	}

	public void TrackBattleStart(string enemyShipName)
	{
		// A second start before an end overwrites these values, so only the latest battle is
		// timed.
		mBattleEnemyShip = enemyShipName;
		mBattleStartTime = Time.time;
		TrackEvent(GA_CATEGORY_BATTLE, "Start", enemyShipName, 1);
	}

	/// <summary>
	/// Sends the length of the battle begun by TrackBattleStart, in seconds.
	/// </summary>
	public void TrackBattleEnd()
	{
		// The duration is seconds of game time since the start, for example 95.4 minus 80.0 gives
		// 15.4, sent as 15. Without an earlier start, the name is null and the duration counts
		// from time zero.
		TrackEvent(GA_CATEGORY_BATTLE, "Duration", mBattleEnemyShip, Time.time - mBattleStartTime);
	}

	public void TrackUIOpen(string pageName)
	{
		TrackEvent("UI", "Open", pageName, 1);
	}

	public void SetSceneTrackerTo(string sceneName)
	{
		Debug.Log("[GA] View " + sceneName);
		WP8StaticInterop.GoogleAnalyticsSendView(sceneName);
	}

	public void TrackPlayerProgress()
	{
		// The player's overall progress is sent as the label text, with a value of 1.
		TrackEvent("Player", "Progress", Game.Current.CurrentPlayerProfile.OverallProgress.ToString(), 1);
	}

	public void SetPlayerDimensionToPremium()
	{
		// Nothing here sets the dimension back to Free.
		mPlayerDimension = "Premium";
	}
}
