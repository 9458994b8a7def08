/*
 * Defines the abstract base for mission scenes. Scenes form a singly linked list through Next.
 * Initial clears IsEnded and End sets it. ReadCollection reads a count, then a type byte followed
 * by that scene's own data for each scene. It creates the matching subclass, links the scenes in
 * stream order and returns the head of the chain.
 */
using System.IO;

namespace BellaRo
{
	public abstract class MissionScene
	{
		protected MissionScene()
		{
		}

		public byte SceneType { get; protected set; }

		/// <summary>
		/// The next scene in the chain. Null ends the chain.
		/// </summary>
		public MissionScene Next;
		public Mission Mission;
		public bool IsEnded { get; protected set; }

		public virtual string GetSceneDebugInfo()
		{
			switch (this.SceneType)
			{
				case GameConstant.SceneType.TextScene:
					return "Text Scene";
				case GameConstant.SceneType.CommandScene:
					return "Command Scene";
				case GameConstant.SceneType.QuestionScene:
					return "Question Scene";
			}
			return "Undefined";
		}

		public virtual void Initial()
		{
			this.IsEnded = false;
		}

		public virtual void Update(float deltaTime)
		{
		}

		public virtual void RestoreData(BinaryReader reader, int version)
		{
		}

		public virtual void End()
		{
			this.IsEnded = true;
		}

		/// <summary>
		/// Returns null when the count is 0. Each scene gets its Mission before RestoreData runs,
		/// because QuestionScene.RestoreData hands this.Mission to its answers.
		/// </summary>
		public static MissionScene ReadCollection(Mission mission, BinaryReader reader, int version)
		{
			int count = reader.ReadInt32();
			MissionScene first = null;
			MissionScene scene = null;
			MissionScene next = null;
			for (int i = 0; i < count; i++)
			{
				byte sceneType = reader.ReadByte();

				if (sceneType == GameConstant.SceneType.TextScene)
				{
					scene = new TextScene();
					scene.Mission = mission;
					scene.RestoreData(reader, version);
				}
				else if (sceneType == GameConstant.SceneType.QuestionScene)
				{
					scene = new QuestionScene();
					scene.Mission = mission;
					scene.RestoreData(reader, version);
				}
				else if (sceneType == GameConstant.SceneType.CommandScene)
				{
					scene = new CommandScene();
					scene.Mission = mission;
					scene.RestoreData(reader, version);
				}

				if (first == null)
				{
					first = scene;
				}

				// Links the previous scene to this one, so the chain keeps the order it was read
				// in.
				if (next != null)
				{
					next.Next = scene;
				}

				next = scene;
			}

			return first;
		}
	}
}
