using System.IO;

namespace BellaRo
{
	/// <summary>
	/// Text scene displays some simple messages(not yet full featured) on the GameOver interface after the overall quest finished.
	/// </summary>
	public class TextScene : MissionScene
	{
		public string Text;

		public TextScene()
		{
			// Scene type 3 marks a text scene.
			SceneType = GameConstant.SceneType.TextScene;
		}

		public override string GetSceneDebugInfo()
		{
			return "Text: " + Text;
		}

		public override void Update(float deltaTime)
		{
			base.Update(deltaTime);
		}

		/// <summary>
		/// Reads only Text and does not call the base RestoreData.
		/// </summary>
		public override void RestoreData(BinaryReader reader, int version)
		{
			Text = reader.ReadString();
		}

		public override string ToString()
		{
			return "Text scene";
		}
	}

}
