/*
 * Static wrappers that each report one analytics event to Adjust under a fixed token string, so
 * callers name an event by method and never handle tokens. No state is kept and no call depends on
 * another, so they can be made in any order. The class holds nothing but these static methods and
 * an empty constructor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BellaRo
{
	public class JALRATOAdjustHelper
	{
		/// <summary>
		/// Has no fields to set up. Every method is static, so an instance is never needed to
		/// report an event.
		/// </summary>
		public JALRATOAdjustHelper()
		{

		}

		/// <summary>
		/// Each of gem offers 01 to 05 has four methods (SELECTED, BOUGHT, BOUGHT_SUCCESS and
		/// BOUGHT_FAIL), spread through the class and each with its own token. The token is the
		/// only thing that tells the tracker which of these twenty calls was made, so copying a
		/// method for a new event needs a new token too.
		/// </summary>
		public static void TRACK_EVENT_GEM_OFFER01_BOUGHT_FAIL(Dictionary<string, string> parameters = null)
		{
			// The second argument is null in every call here, so nothing beyond the token goes
			// along with the event.
			Adjust.trackEvent("grenwq", null);
		}

		public static void TRACK_EVENT_GEM_SHOP_OPENED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("zi81oc", null);
		}

		/// <summary>
		/// Daily, location, bounty and treasure reward claims each have their own method and token.
		/// </summary>
		public static void TRACK_EVENT_DAILY_REWARD_CLAIMED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("wi1mde", null);
		}

		public static void TRACK_EVENT_STARGATE_VISITED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("3783fx", null);
		}

		public static void TRACK_EVENT_GEM_OFFER01_BOUGHT(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("vnspc4", null);
		}

		/// <summary>
		/// Maintenance events come in hull, missile and hull-plus-missile variants, each bought
		/// with gems, watched by ad or started, plus a plain MAINTENANCE_AD_VIEW. Each variant has
		/// a separate token, so pick the method whose name matches the exact variant.
		/// </summary>
		public static void TRACK_EVENT_MAINTENANCE_MISSILE_BOUGHT_WITH_GEM(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("lshzh7", null);
		}

		public static void TRACK_EVENT_MAINTENANCE_MISSILE_WITH_AD_VIEW(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("jbmadu", null);
		}

		/// <summary>
		/// Battles are reported by five methods (START, WIN, LOSE, ESCAPE and END), each with its
		/// own token. None calls another, so a caller that wants both an outcome and END makes two
		/// calls.
		/// </summary>
		public static void TRACK_EVENT_BATTLE_LOSE(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("14myub", null);
		}

		public static void TRACK_EVENT_SHIP_SLOT_BOUGHT(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("gmnqwa", null);
		}

		/// <summary>
		/// Tutorial completion has one method per tutorial, seven in all: FIRST, ATTACK,
		/// MAINTENANCE, BRIDGE, MODULE_INSTALL, HANGAR and SHIELD.
		/// </summary>
		public static void TRACK_EVENT_ATTACK_TUTORIAL_COMPLETED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("3zxrjd", null);
		}

		/// <summary>
		/// Visits to the store, stargate, arena, planet and hangar are separate methods, so a new
		/// location needs its own method and token.
		/// </summary>
		public static void TRACK_EVENT_STORE_VISITED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("n8no0q", null);
		}

		public static void TRACK_EVENT_GEM_OFFER04_BOUGHT(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("6s1lbu", null);
		}

		public static void TRACK_EVENT_LOCATION_REWARD_CLAIMED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("lhxuv3", null);
		}

		/// <summary>
		/// REINFORCEMENT_PACK_BOUGHT_WITH_TICKET and REINFORCEMENT_BOUGHT_WITH_TICKET are different
		/// events with different tokens, as are TICKET_PACK_BOUGHT and REINFORCEMENT_OPENED.
		/// </summary>
		public static void TRACK_EVENT_REINFORCEMENT_PACK_BOUGHT_WITH_TICKET(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("qkexx7", null);
		}

		public static void TRACK_EVENT_MISSILE_USED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("d75y5g", null);
		}

		public static void TRACK_EVENT_GEM_OFFER04_SELECTED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("gp72qh", null);
		}

		/// <summary>
		/// Crew revival and crew death are separate events with separate tokens.
		/// </summary>
		public static void TRACK_EVENT_CREW_REVIVED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("4e2j24", null);
		}

		public static void TRACK_EVENT_ARENA_VISITED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("xthe7a", null);
		}

		public static void TRACK_EVENT_GEM_OFFER03_SELECTED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("u3tjsr", null);
		}

		public static void TRACK_EVENT_GEM_OFFER02_SELECTED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("6s8ck2", null);
		}

		public static void TRACK_EVENT_GEM_OFFER05_BOUGHT_SUCCESS(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("vd4f0o", null);
		}

		public static void TRACK_EVENT_MAINTENANCE_AD_VIEW(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("wir7h1", null);
		}

		public static void TRACK_EVENT_BATTLE_START(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("ccj6ov", null);
		}

		public static void TRACK_EVENT_MAINTENANCE_START_MISSILE(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("em11dv", null);
		}

		public static void TRACK_EVENT_MAINTENANCE_TUTORIAL_COMPLETED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("uucttt", null);
		}

		public static void TRACK_EVENT_SHIP_BOUGHT(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("14mpg6", null);
		}

		public static void TRACK_EVENT_GEM_OFFER03_BOUGHT(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("86zcuo", null);
		}

		/// <summary>
		/// SESSION_START and SESSION_END are independent calls. Nothing here pairs them or checks
		/// that a start came before an end.
		/// </summary>
		public static void TRACK_EVENT_SESSION_END(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("kzdhem", null);
		}

		public static void TRACK_EVENT_GEM_OFFER03_BOUGHT_FAIL(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("v70lkr", null);
		}

		public static void TRACK_EVENT_TICKET_PACK_BOUGHT(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("88s8dm", null);
		}

		public static void TRACK_EVENT_GEM_OFFER05_BOUGHT(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("w7sch0", null);
		}

		public static void TRACK_EVENT_GEM_OFFER04_BOUGHT_SUCCESS(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("jp763y", null);
		}

		public static void TRACK_EVENT_PLANET_VISITED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("pigtby", null);
		}

		public static void TRACK_EVENT_GEM_OFFER02_BOUGHT(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("d1c089", null);
		}

		public static void TRACK_EVENT_BRIDGE_TUTORIAL_COMPLETED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("ofnopx", null);
		}

		public static void TRACK_EVENT_GEM_EXCHANGED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("w9e0sc", null);
		}

		public static void TRACK_EVENT_SHIP_TRAVEL(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("19kvw2", null);
		}

		public static void TRACK_EVENT_MODULE_INSTALL_TUTORIAL_COMPLETED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("j67oqz", null);
		}

		public static void TRACK_EVENT_GEM_OFFER02_BOUGHT_SUCCESS(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("eiuqav", null);
		}

		public static void TRACK_EVENT_GEM_OFFER03_BOUGHT_SUCCESS(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("sijy0u", null);
		}

		/// <summary>
		/// Receiving a notification and setting one up are tracked as two separate events.
		/// </summary>
		public static void TRACK_EVENT_APP_NOTIFICATION_RECEIVED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("nuo99b", null);
		}

		public static void TRACK_EVENT_HANGAR_TUTORIAL_COMPLETED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("b7hb5x", null);
		}

		public static void TRACK_EVENT_BATTLE_WIN(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("wy7fif", null);
		}

		/// <summary>
		/// App rating has a FAIL and a SUCCESS method, each with its own token.
		/// </summary>
		public static void TRACK_EVENT_APP_RATE_FAIL(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("kzu02p", null);
		}

		public static void TRACK_EVENT_MAINTENANCE_HULL_MISSILE_BOUGHT_WITH_GEM(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("uhkbbq", null);
		}

		public static void TRACK_EVENT_APP_RATE_SUCCESS(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("xh9e8t", null);
		}

		public static void TRACK_EVENT_REINFORCEMENT_BOUGHT_WITH_TICKET(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("3hfv25", null);
		}

		public static void TRACK_EVENT_BATTLE_ESCAPE(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("d7ij6o", null);
		}

		public static void TRACK_EVENT_GEM_OFFER05_BOUGHT_FAIL(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("z2fule", null);
		}

		public static void TRACK_EVENT_APP_NOTIFICATION_SET(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("n2p11c", null);
		}

		public static void TRACK_EVENT_GEM_OFFER02_BOUGHT_FAIL(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("657wg1", null);
		}

		public static void TRACK_EVENT_SHIELD_TUTORIAL_COMPLETED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("mrdpb5", null);
		}

		public static void TRACK_EVENT_GEM_OFFER04_BOUGHT_FAIL(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("es5res", null);
		}

		public static void TRACK_EVENT_MAINTENANCE_HULL_WITH_AD_VIEW(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("y5h2xh", null);
		}

		public static void TRACK_EVENT_SESSION_START(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("ig7khk", null);
		}

		public static void TRACK_EVENT_GEM_OFFER05_SELECTED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("p2tu4z", null);
		}

		public static void TRACK_EVENT_HANGAR_VISITED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("j7nalx", null);
		}

		public static void TRACK_EVENT_MAINTENANCE_START_HULL_MISSILE(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("i8jyfi", null);
		}

		public static void TRACK_EVENT_BOUNTY_REWARD_CLAIMED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("p6ukey", null);
		}

		public static void TRACK_EVENT_FIRST_TUTORIAL_COMPLETED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("vsu8nr", null);
		}

		public static void TRACK_EVENT_MAINTENANCE_HULL_MISSILE_WITH_AD_VIEW(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("bjjtx9", null);
		}

		public static void TRACK_EVENT_TREASURE_REWARD_CLAIMED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("smgcym", null);
		}

		public static void TRACK_EVENT_REINFORCEMENT_OPENED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("gng4rx", null);
		}

		public static void TRACK_EVENT_MAINTENANCE_HULL_BOUGHT_WITH_GEM(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("hv95gb", null);
		}

		public static void TRACK_EVENT_CREW_DIE(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("l5czfk", null);
		}

		public static void TRACK_EVENT_GEM_OFFER01_SELECTED(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("dalo4v", null);
		}

		public static void TRACK_EVENT_MAINTENANCE_START_HULL(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("lloo79", null);
		}

		public static void TRACK_EVENT_GEM_OFFER01_BOUGHT_SUCCESS(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("wq7tgy", null);
		}

		public static void TRACK_EVENT_BATTLE_END(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("w084j5", null);
		}

		public static void TRACK_EVENT_HANGAR_CREW_SLOT_BOUGHT(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("6u395q", null);
		}

		public static void TRACK_EVENT_HANGAR_CARGO_SLOT_BOUGHT(Dictionary<string, string> parameters = null)
		{
			Adjust.trackEvent("glipth", null);
		}

		public static void TRACK_EVENT_SPECIAL_OFFER_01_BOUGHT_SUCCESS(Dictionary<string, string> parameters = null)
		{
			
		}

		public static void TRACK_EVENT_SPECIAL_OFFER_02_BOUGHT_SUCCESS(Dictionary<string, string> parameters = null)
		{
			
		}

		public static void TRACK_EVENT_SPECIAL_OFFER_03_BOUGHT_SUCCESS(Dictionary<string, string> parameters = null)
		{
			
		}

		public static void TRACK_EVENT_SPECIAL_OFFER_01_BOUGHT_FAIL(Dictionary<string, string> parameters = null)
		{
			
		}

		public static void TRACK_EVENT_SPECIAL_OFFER_02_BOUGHT_FAIL(Dictionary<string, string> parameters = null)
		{
			
		}

		public static void TRACK_EVENT_SPECIAL_OFFER_03_BOUGHT_FAIL(Dictionary<string, string> parameters = null)
		{
			
		}
	}
}
