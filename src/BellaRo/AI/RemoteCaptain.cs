/*
 * Drives a team's ship from commands received from outside: raw JSON strings or parsed messages
 * are queued by ReceiveMessage and applied one per OnUpdate call. Crew and weapon ids in messages
 * are list indices that OnBattleStart freezes into lookup tables, so it must run before move or
 * fire commands can take effect. Incoming x positions are mirrored across a ten-column grid before
 * blocks are looked up.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BellaRo.AI
{
	public class RemoteCaptain : Captain {
		/// <summary>
		/// Pending commands in arrival order; OnUpdate takes at most one per call, so a burst of N
		/// messages needs N updates to apply.
		/// </summary>
		private Queue<RemoteCaptainMessage> mMessageQueue;

		private Dictionary<int, Crew> mCrewIdMapping;

		private Dictionary<int, Module> mModuleIdMapping;

		public RemoteCaptain() {
			mMessageQueue = new Queue<RemoteCaptainMessage>(10);
		}

		public override byte CaptainType {
			get {
				return 101;
			}
		}

		/// <summary>
		/// Maps each crew's position in CrewsOnBoard at the time of the call to that crew; later
		/// changes to the list are not seen until this runs again.
		/// </summary>
		private void MakeCrewIdMapping() {
			if (null == mCrewIdMapping) {
				mCrewIdMapping = new Dictionary<int, Crew>();
			}

			mCrewIdMapping.Clear();

			for (int i = 0; i < Team.CrewsOnBoard.Count; ++i) {
				mCrewIdMapping[i] = Team.CrewsOnBoard[i];
			}
		}

		private void MakeModuleIdMapping() {
			if (null == mModuleIdMapping) {
				mModuleIdMapping = new Dictionary<int, Module>();
			}

			mModuleIdMapping.Clear();

			for (int i = 0; i < Team.Ship.Modules.Count; ++i) {
				mModuleIdMapping[i] = Team.Ship.Modules[i];
			}
		}

		/// <summary>
		/// A MoveCrew or WeaponFire message handled before OnBattleStart built the mappings is
		/// dropped, since it is dequeued before the null checks break out.
		/// </summary>
		public override void OnUpdate(float deltaTime) {
			if (mMessageQueue.Count > 0) {
				RemoteCaptainMessage nextMessage = mMessageQueue.Dequeue();
				switch (nextMessage.GetMessageType()) {
					case RemoteCaptainMessage.RemoteCaptainMessageType.Cloak:
						CloakModule cloakModule = Team.Ship.FindModule(10) as CloakModule;
						if (null != cloakModule) {
							// A cloak command that is not ready or not manned is discarded, not
							// retried.
							if (cloakModule.IsReady && cloakModule.IsManned) {
								cloakModule.ExecuteTask();
							}
							else {
								Debug.Log("Cloak module is not ready or not manned.");
							}
						}
						break;
					case RemoteCaptainMessage.RemoteCaptainMessageType.MoveCrew:
						RemoteCaptainMoveCrewMessage moveCrewMessage = nextMessage as RemoteCaptainMoveCrewMessage;
						Crew targetCrew;
						if (null == moveCrewMessage || null == mCrewIdMapping || !mCrewIdMapping.TryGetValue(moveCrewMessage.CrewID, out targetCrew) || null == targetCrew) {
							break;
						}
						int blockIndexX = Mathf.FloorToInt(moveCrewMessage.BlockPosition.x);
						// Mirrors the column: x = 2.7 floors to 2 and becomes 7, x = 9.5 becomes
						// 0, and x = 10 becomes -1 and is rejected. Only the lower bound of y is
						// checked here.
						blockIndexX = 10 - blockIndexX - 1;
						int blockIndexY = Mathf.FloorToInt(moveCrewMessage.BlockPosition.y);
						if (blockIndexX < 0 || blockIndexX >= 10 || blockIndexY < 0) {
							break;
						}
						Block targetBlock = Team.Ship.BlockAt(blockIndexY, blockIndexX);
						if (null != targetBlock) {
							targetCrew.MoveTo(targetBlock);
						}
						break;
					case RemoteCaptainMessage.RemoteCaptainMessageType.WeaponFire:
						RemoteCaptainWeaponFireMessage weaponFireMessage = nextMessage as RemoteCaptainWeaponFireMessage;
						Module mappedModule;
						if (null == weaponFireMessage || null == mModuleIdMapping || !mModuleIdMapping.TryGetValue(weaponFireMessage.ModuleID, out mappedModule)) {
							break;
						}
						WeaponModule targetWeaponModule = mappedModule as WeaponModule;
						if (null != targetWeaponModule) {
							int targetPositionX = Mathf.FloorToInt(weaponFireMessage.TargetBlockPosition.x);
							targetPositionX = 10 - targetPositionX - 1;
							int targetPositionY = Mathf.FloorToInt(weaponFireMessage.TargetBlockPosition.y);
							if (targetPositionX < 0 || targetPositionX >= 10 || targetPositionY < 0) {
								break;
							}
							// Target blocks come from Battle.Current.Team.Ship, not from this
							// captain's own Team.Ship used for moves.
							Block targetBlockPosition = global::Battle.Current.Team.Ship.BlockAt(targetPositionY, targetPositionX);
							if (null != targetBlockPosition) {
								targetWeaponModule.Fire(targetBlockPosition);
							}
						}
						break;
					default:
						break;
				}
			}
		}

		public void ReceiveMessage(RemoteCaptainMessage message) {
			mMessageQueue.Enqueue(message);
		}

		/// <summary>
		/// A string that Parse cannot read gives null and is dropped without queuing.
		/// </summary>
		public void ReceiveMessage(string rawMessage) {
			RemoteCaptainMessage message = RemoteCaptainMessage.Parse(rawMessage);
			if (null != message) {
				ReceiveMessage(message);
			}
		}

		public override void OnBattleStart() {
			MakeCrewIdMapping();
			MakeModuleIdMapping();
		}

		public override void OnBattleEnd() {
		}

		protected override void WillEscape() {
		}

		protected override void DidEscape() {
		}

		protected override void Surrender() {
		}

		public override void MakeHostile() {
		}

		public override void MakeNeutral() {
		}
	}
}
