/*
 * Defines the JSON command format read by the remote captain: a base message holding a type tag,
 * and three kinds (crew move, weapon fire, cloak) that copy their fields to and from MiniJSON
 * dictionaries. Parse reads the "message_type" key to choose the kind, builds it, and lets it fill
 * itself from the same decoded dictionary; a failure at any step yields null instead of an
 * exception. ToDictionary writes the same keys FromDictionary reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BellaRo.AI
{
	public abstract class RemoteCaptainMessage {
		public enum RemoteCaptainMessageType {
			Undefined,
			MoveCrew,
			WeaponFire,
			Cloak
		}

		/// <summary>
		/// Set only by subclass constructors; the base leaves it at Undefined.
		/// </summary>
		protected RemoteCaptainMessageType mMessageType;

		protected RemoteCaptainMessage() {

		}

		public RemoteCaptainMessageType GetMessageType() {
			return mMessageType;
		}

		/// <summary>
		/// The raw string is decoded twice: once inside ExtractMessageTypeFromRawMessage for the
		/// type, and again below for the fields.
		/// </summary>
		public static RemoteCaptainMessage Parse(string rawMessage) {
			RemoteCaptainMessageType type = RemoteCaptainMessageType.Undefined;
			try {
				type = ExtractMessageTypeFromRawMessage(rawMessage);
			}
			catch (Exception) {
				return null;
			}

			RemoteCaptainMessage message = null;
			Dictionary<string, object> dict = MiniJSON.Json.Deserialize(rawMessage) as Dictionary<string, object>;

			try {
			switch (type) {
				case RemoteCaptainMessageType.Cloak:
					message = new RemoteCaptainCloakMessage();
					message.FromDictionary(dict);
					break;

				case RemoteCaptainMessageType.MoveCrew:
					message = new RemoteCaptainMoveCrewMessage();
					message.FromDictionary(dict);
					break;

				case RemoteCaptainMessageType.WeaponFire:
					message = new RemoteCaptainWeaponFireMessage();
					message.FromDictionary(dict);
					break;

				default:
					break;
			}
			}
			catch (Exception) {
				return null;
			}

			return message;
		}

		private static RemoteCaptainMessageType ExtractMessageTypeFromRawMessage(string message) {
			Dictionary<string, object> dict = MiniJSON.Json.Deserialize(message) as Dictionary<string, object>;
			string messageTypeStr = dict["message_type"].ToString();
			return stringToMessageType(messageTypeStr);
		}

		/// <summary>
		/// Inverse of stringToMessageType; Undefined has no name and throws, so ToDictionary fails
		/// on a message whose type was never set.
		/// </summary>
		private static string MessageTypeToString(RemoteCaptainMessageType messageType) {
			switch (messageType) {
				case RemoteCaptainMessageType.Cloak:
					return "cloak";

				case RemoteCaptainMessageType.MoveCrew:
					return "move_crew";

				case RemoteCaptainMessageType.WeaponFire:
					return "weapon_fire";

				default:
					throw new Exception("Unsupport type");
			}
		}

		private static RemoteCaptainMessageType stringToMessageType(string str) {
			switch (str) {
				case "cloak":
					return RemoteCaptainMessageType.Cloak;
				case "move_crew":
					return RemoteCaptainMessageType.MoveCrew;
				case "weapon_fire":
					return RemoteCaptainMessageType.WeaponFire;
				default:
					throw new Exception("Invalid message");
			}
		}

		public virtual Dictionary<string, object> ToDictionary() {
			Dictionary<string, object> dict = new Dictionary<string, object>() {
				{"message_type", MessageTypeToString(mMessageType)}
			};

			return dict;
		}

		/// <summary>
		/// The base type carries no fields beyond its tag, so the cloak message keeps this empty
		/// body.
		/// </summary>
		public virtual void FromDictionary(Dictionary<string, object> dict) {

		}
	}


	public class RemoteCaptainMoveCrewMessage : RemoteCaptainMessage {
		public int CrewID;

		public Vector2 BlockPosition;

		public RemoteCaptainMoveCrewMessage() {
			this.mMessageType = RemoteCaptainMessageType.MoveCrew;
		}

		public override Dictionary<string, object> ToDictionary() {
			Dictionary<string, object> dict = base.ToDictionary();
			dict["crew_id"] = CrewID;
			dict["block_position_x"] = BlockPosition.x;
			dict["block_position_y"] = BlockPosition.y;
			return dict;
		}

		public override void FromDictionary(Dictionary<string, object> dict) {
			// A null dictionary leaves CrewID at 0 and BlockPosition at the origin rather than
			// throwing.
			if (null == dict) {
				return;
			}

			// MiniJSON yields numbers as long or double, which Convert accepts; a double id is
			// rounded to the nearest integer with halves going to the even one, so 2.5 becomes 2.
			CrewID = Convert.ToInt32(dict["crew_id"]);

			float blockPositionX = (float)Convert.ToSingle(dict["block_position_x"]);
			float blockPositionY = (float)Convert.ToSingle(dict["block_position_y"]);
			
			BlockPosition = new Vector2(blockPositionX, blockPositionY);
		}
	}


	public class RemoteCaptainWeaponFireMessage: RemoteCaptainMessage {
		public Vector2 TargetBlockPosition;

		public int ModuleID;

		public float ChallengeForCanDodgeBullet;

		public float ChallengeForOnBulletHit;

		public float ChallengeForShieldAgainstBullet;

		public RemoteCaptainWeaponFireMessage() {
			this.mMessageType = RemoteCaptainMessageType.WeaponFire;
		}

		public override void FromDictionary(Dictionary<string, object> dict) {
			// Every key read here is required; a missing one throws KeyNotFoundException, which
			// Parse turns into null.
			ModuleID = Convert.ToInt32(dict["module_id"]);

			float targetBlockPositionX = Convert.ToSingle(dict["target_block_position_x"]);
			float targetBlockPositionY = Convert.ToSingle(dict["target_block_position_y"]);
			TargetBlockPosition = new Vector2(targetBlockPositionX, targetBlockPositionY);

			ChallengeForCanDodgeBullet = Convert.ToSingle(dict["challenge_for_can_dodge_bullet"]);
			ChallengeForOnBulletHit = Convert.ToSingle(dict["challenge_for_on_bullet_hit"]);
			ChallengeForShieldAgainstBullet = Convert.ToSingle(dict["challenge_for_shield_against_bullet"]);
		}

		public override Dictionary<string, object> ToDictionary() {
			Dictionary<string, object> dict = base.ToDictionary();
			dict["module_id"] = ModuleID;
			dict["target_block_position_x"] = TargetBlockPosition.x;
			dict["target_block_position_y"] = TargetBlockPosition.y;
			dict["challenge_for_can_dodge_bullet"] = ChallengeForCanDodgeBullet;
			dict["challenge_for_on_bullet_hit"] = ChallengeForOnBulletHit;
			dict["challenge_for_shield_against_bullet"] = ChallengeForShieldAgainstBullet;
			return dict;
		}
	}


	public class RemoteCaptainCloakMessage : RemoteCaptainMessage {
		public RemoteCaptainCloakMessage() {
			this.mMessageType = RemoteCaptainMessageType.Cloak;
		}
	}
}
