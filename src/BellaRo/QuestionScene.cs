/*
 * A mission scene that asks one question and branches on the answer chosen. Initial removes
 * answers whose ValidateSelf fails. SelectAnswer only records an index. The next Update then
 * points Next at that answer's scene and ends this scene. The compacting buffer is a static list
 * shared by every instance.
 */
using System.Collections.Generic;
using System.IO;

namespace BellaRo
{
	public class QuestionScene : MissionScene
	{
		public string Question;
		public MissionAnswer[] Answers;
		bool mHasSelectedAnswer;
		int mSelectedAnswer;

		public QuestionScene()
		{
			this.SceneType = GameConstant.SceneType.QuestionScene;
		}

		public override string GetSceneDebugInfo()
		{
			return "Question: " + this.Question;
		}

		public override void Initial()
		{
			base.Initial();

			// The static buffer is shared by all instances, so it is cleared before each use.
			mTempValidatedAnswers.Clear();
			for (int i = 0; i < this.Answers.Length; i++)
			{
				MissionAnswer answer = this.Answers[i];
				if (answer.ValidateSelf())
				{
					mTempValidatedAnswers.Add(answer);
				}
				else
				{
					this.Answers[i] = null;
				}
			}
			// Indices shift after compaction. For example, with answers A, B and C where B is
			// invalid, Answers becomes [A, C] and SelectAnswer(1) picks C.
			this.Answers = mTempValidatedAnswers.ToArray();
			this.mHasSelectedAnswer = false;
			this.mSelectedAnswer = -1;
		}

		private static List<MissionAnswer> mTempValidatedAnswers = new List<MissionAnswer>(5);

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);

			if (this.mHasSelectedAnswer)
			{
				// Indexes the compacted array, so the chosen index must refer to a validated
				// answer.
				this.Next = this.Answers[this.mSelectedAnswer].Scene;

				// InsertSpecialCommandEndMission is applied to the chosen branch only when all
				// five enemy-outcome scenes of the mission are null.
				if (this.Mission.EnemyDestoryedScene == null &&
					this.Mission.EnemyDidEscapeScene == null &&
					this.Mission.EnemyKilledScene == null &&
					this.Mission.EnemySurrenderScene == null &&
					this.Mission.EnemyWillEscapeScene == null)
				{
					this.Mission.InsertSpecialCommandEndMission(this.Next);
				}

				this.End();
			}
		}

		/// <summary>
		/// Nothing happens until the next Update call.
		/// </summary>
		public void SelectAnswer(int answer)
		{
			this.mHasSelectedAnswer = true;
			this.mSelectedAnswer = answer;
		}

		public override void RestoreData(BinaryReader reader, int version)
		{
			this.Question = reader.ReadString();

			int count = reader.ReadInt32();
			this.Answers = new MissionAnswer[count];
			for (int i = 0; i < count; i++)
			{
				MissionAnswer answer = new MissionAnswer();
				// Relies on this.Mission having been set before RestoreData, as ReadCollection
				// does.
				answer.Mission = this.Mission;
				answer.RestoreData(reader, version);
				this.Answers[i] = answer;
			}
		}

		public override string ToString()
		{
			return "Question scene";
		}
	}
}
