/*
 * Builds hard-coded Mission objects as linked scene graphs. Each scene points to its successor
 * through Next, a QuestionScene branches through its answers' Scene, and a null Next or Scene ends
 * that branch. Most builders create the last scene first so that each earlier scene can name its
 * successor in an initializer, then set the head as OpeningScene. GetMissionById maps IDs 1 and 2
 * to the two escort-the-king stages. A private helper checks the team ship's VIP rooms.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace BellaRo {
  /// <summary>
  /// Quest generator test.
  /// </summary>
  public class QuestGeneratorTest {

		/// <summary>
		/// Only 1 and 2 are recognized; any other ID returns null, so callers must handle a null
		/// mission.
		/// </summary>
		public static Mission GetMissionById(int id)
		{
			Mission temp = null;
			if(id == 1){
				temp = QuestGeneratorTest.GetQuestEscortTheKing_Begin();
			}
			if(id == 2){
				temp = QuestGeneratorTest.GetQuestEscortTheKing_ReachDestination();
			}
			return temp;
		}

    public static Mission GetQuestEscortTheKing_Begin() {
      // Each builder starts from an empty mission and then fills in the scene graph.
      Mission mission = Mission.CreateEmptyMission();
      mission.Name = "Escort the King";

			// Play order is the reverse of construction: received-message command, text, question;
			// on acceptance it goes to enter history room, ask to follow, then jump to (2, 0,
			// 160), where Next is null and the chain ends.
			CommandScene jumpToSpecificLoc = new CommandScene(CommandScene.MissionCommand.JumpToSpecificLocation){Value = new Vector3(2f, 0f, 160f), Next = null };
			CommandScene askToFollowTheKing = new CommandScene(CommandScene.MissionCommand.AskToFollowMission) { Next = jumpToSpecificLoc };
			CommandScene enterHistoryRoom = new CommandScene(CommandScene.MissionCommand.EnterHistoryRoom) { Next = askToFollowTheKing };
			MissionAnswer respond_CommandSceen = new MissionAnswer() {
				Answer = "Of course. It will be great to be friend to a king.",
				Scene = enterHistoryRoom
			};
			// The refusal answer has a null Scene, so choosing it leads to no further scene.
			MissionAnswer negativeRespond = new MissionAnswer() {
				Answer = "I afraid that I cannot be the king's bodyguard.",
				Scene = null
			};
			QuestionScene replyToTheMission = new QuestionScene() {
				Question = "Commander. We got some serious situation. \r\nOur king will travel to a nearby planet.\r\nBut we got an information that someone plan to kidnap his majesty.\r\nCould you escort our king for us?",
				Answers = new MissionAnswer[] { respond_CommandSceen, negativeRespond }
			};
			TextScene textScene = new TextScene() {
				Text = "Commander, I have got the message from the nearby government.",
				Next = replyToTheMission
			};
			CommandScene recivedMessageComingFromTheGovernment = new CommandScene(CommandScene.MissionCommand.RecievedMessageComingFromTheGovernment) { Next = textScene };

			mission.OpeningScene = recivedMessageComingFromTheGovernment;
			return mission;
    }

		public static Mission GetQuestEscortTheKing_ReachDestination()
		{
			Mission mission = Mission.CreateEmptyMission();
			mission.Name = "Escort the King";

			// Play order: received-message command, the unidentified-ship text, the "Halt!" text,
			// the capture command, the return-to-ship command, and finally the stop command, whose
			// null Next ends the mission.
			CommandScene askToStopShip = new CommandScene(CommandScene.MissionCommand.HasReachedLocationAndStopScene) { Next = null };
			CommandScene askToReturnToGovermentShip = new CommandScene(CommandScene.MissionCommand.AskToReturnToGovermentShip) { Next = askToStopShip };
			CommandScene CapturedTheKing = new CommandScene(CommandScene.MissionCommand.EvilRebelCapturedAndBringTheKingWithThem) { Next = askToReturnToGovermentShip };
			TextScene otherShipReached = new TextScene (){Text = "Halt! I know that king is in your ship.\r\nI will get him from you.", Next = CapturedTheKing};
			TextScene recievedMessageFromUnknownSource = new TextScene () {Text = "I have got a message from unidentifed ship, sir.", Next = otherShipReached};
			CommandScene recivedMessageFromUnknownSource = new CommandScene (CommandScene.MissionCommand.RecievedMessageComingFromTheGovernment) {Next = recievedMessageFromUnknownSource};
			mission.OpeningScene = recivedMessageFromUnknownSource;
			return mission;
		}

		/// <summary>
		/// Scans the team ship's modules from last to first and skips any whose room type is not
		/// ROOM_VIP. It returns true at the first VIP-room module whose HasVIP is false. It returns
		/// false when no such module exists, including when the list is empty.
		/// </summary>
		private static bool QuestEscortTheKing_Condition()
		{
			// Here check the condition
			List<Module> currentModuleList = global::Game.Current.Team.Ship.Modules;

			for (int mod = currentModuleList.Count - 1; mod >= 0; mod--)
			{
				Module assign = currentModuleList[mod];

				// Check owner ship module has VIP or not
				if (assign.Room.RoomType != Settings.ROOM_VIP)
					continue;
				
				VIPModule info = assign as VIPModule;
				if (!info.HasVIP)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Unlike the other builders, this one creates the scenes first and wires Next links
		/// afterwards, so construction order does not matter. The final graph runs: command,
		/// government message, greeting, question. Accept leads through falseCMD to the
		/// return-to-ship command, then the stop command. Reject leads to "Good bye." and then a
		/// return-to-ship command.
		/// </summary>
		public static Mission GetBountyMission()
		{
			Mission mission = Mission.CreateEmptyMission();
			mission.Name = "Bounty Mission";

			TextScene nearbyGovermentMessage = new TextScene (){Text = "Commander, I have got the message from the nearby government."};
			TextScene greetingFromGoverment = new TextScene (){Text = "Greeting commander. We are now in civil war.\r\nI got a report that there is a Rebel Ship hiding in nearby planet. \r\nCould you hunt this rebel for us?\r\nCapture them alive if you can. We rewards you handsomly."};
			// The Answers array is sized 2 and filled by index, accept at 0 and reject at 1. The
			// question text is left empty.
			QuestionScene question = new QuestionScene (){Question = string.Empty, Answers = new MissionAnswer[2]};

			MissionAnswer accept = new MissionAnswer (){Answer = "Accept the mission"};
			question.Answers [0] = accept;
			MissionAnswer reject = new MissionAnswer (){Answer = "Refuse the mission"};
			question.Answers [1] = reject;

			CommandScene falseCMD = new CommandScene (){Command = CommandScene.MissionCommand.EvilRebelCapturedAndBringTheKingWithThem};
			CommandScene commandSC = new CommandScene (){Command = CommandScene.MissionCommand.RecievedMessageComingFromTheGovernment, Next = nearbyGovermentMessage};
			CommandScene jumpToSpecificLoc = new CommandScene (){Command = CommandScene.MissionCommand.HasReachedLocationAndStopScene};
			CommandScene returnToBaseCMD = new CommandScene (){Command = CommandScene.MissionCommand.AskToReturnToGovermentShip, Next = jumpToSpecificLoc};
			CommandScene falseCMD2 = new CommandScene (){Command = CommandScene.MissionCommand.AskToReturnToGovermentShip};
			TextScene falseTS = new TextScene () { Text = "Good bye.", Next = falseCMD2 };

			mission.OpeningScene = commandSC;
			// This is the only scene in these builders given a back-reference to its mission.
			question.Mission = mission;
			nearbyGovermentMessage.Next = greetingFromGoverment;
			greetingFromGoverment.Next = question;
			accept.Scene = falseCMD;
			reject.Scene = falseTS;
			falseCMD.Next = returnToBaseCMD;

			return mission;
		}

		public static Mission GetEscortMission()
		{
			Mission mission = Mission.CreateEmptyMission();
			mission.Name = "EscortMission";	

			// When accepted, the escort runs: ask to follow, face direction (1, 0, 0), then jump
			// to (-1, 0, 160). Refusal has no scene.
			CommandScene jumpToSpecificLoc = new CommandScene(CommandScene.MissionCommand.JumpToSpecificLocation){Value = new Vector3(-1f, 0f, 160f), Next = null };
			CommandScene faceTo = new CommandScene(CommandScene.MissionCommand.FaceTo){ Value = new Vector3(1f, 0f, 0f), Next = jumpToSpecificLoc };
			CommandScene acceptMission = new CommandScene(CommandScene.MissionCommand.AskToFollowMission) { Next = faceTo };
			MissionAnswer respond_CommandScene = new MissionAnswer() {
				Answer = "Accept the mission",
        Scene = acceptMission
			};
			MissionAnswer negativeRespond = new MissionAnswer() {
				Answer = "Refuse the mission",
				Scene = null
			};
			QuestionScene replyToTheMission = new QuestionScene() {
				Question = "Commander, we are now troubled by some rebel. \r\nThey are raiding our supply and sabotage out millitary \r\nCould you take this rebel down, we will appreciate that.",
				Answers = new MissionAnswer[] { respond_CommandScene, negativeRespond }
			};
			TextScene textScene = new TextScene() {
				Text = "Commander, I have got the message from the nearby government.",
				Next = replyToTheMission
			};
			CommandScene receivedMessageComingFromTheGovernment = new CommandScene(CommandScene.MissionCommand.RecievedMessageComingFromTheGovernment) { Next = textScene };

			mission.OpeningScene = receivedMessageComingFromTheGovernment;
			return mission;
		}
  }
}
