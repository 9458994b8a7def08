// Stand-in of UnityEngine.SceneManagement: scenes are the host's registered list of root scripts.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	/// <summary>
	/// LoadScene only records a pending index. The host's LoadPending later tears down the old
	/// roots, builds and fills the new ones, and flushes anything destroyed meanwhile.
	/// </summary>
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public bool isLoaded { get { return buildIndex >= 0; } }
		public bool IsValid() { return buildIndex >= 0; }
	}

	public static class SceneManager
	{
		internal static List<KeyValuePair<string, Type[][]>> sScenes = new List<KeyValuePair<string, Type[][]>>();
		internal static HashSet<Type> sInactive = new HashSet<Type>();
		static int sActive = -1, sPending = -1;

		public static int sceneCountInBuildSettings { get { return sScenes.Count; } }
		public static Scene GetActiveScene()
		{
			return new Scene { buildIndex = sActive, name = sActive >= 0 && sActive < sScenes.Count ? sScenes[sActive].Key : "" };
		}

		public static void LoadScene(string sceneName) { LoadScene(sScenes.FindIndex(s => s.Key == sceneName), sceneName); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, "#" + sceneBuildIndex); }
		/// <summary>
		/// The mode is ignored, so an Additive load replaces the scene just as a Single one does in
		/// Unity.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadScene(sceneName); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(sceneBuildIndex); }
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			LoadScene(sceneName);
			return new AsyncOperation { mDone = () => sPending < 0 };
		}
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			LoadScene(sceneBuildIndex);
			return new AsyncOperation { mDone = () => sPending < 0 };
		}

		static void LoadScene(int index, string label)
		{
			if (index < 0 || index >= sScenes.Count)
			{
				Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return;
			}
			sPending = index;
		}

		internal static void Reset() { sScenes.Clear(); sInactive.Clear(); sActive = sPending = -1; }

		internal static void LoadPending()
		{
			if (sPending < 0) return;
			int index = sPending;
			sPending = -1;
			Load(index);
			// What destroyed itself while the scene woke (a duplicate singleton) is gone before any Start or Update, as in Unity.
			Engine.ProcessDestroyQueue();
		}

		// Destroys every object but DontDestroyOnLoad ones, then creates the scene's root scripts, filled as placeholders.
		internal static void Load(int index)
		{
			foreach (GameObject go in Engine.sGameObjects.ToArray())
				if (!go.mDestroyed && !go.mAsset && !go.mDontDestroyOnLoad && go.transform.parent == null) Engine.DestroyNow(go);
			sActive = index;
			Time.sLevelLoadTime = Time.sTime;
			List<GameObject> roots = new List<GameObject>();
			Placeholders.BeginContext();
			foreach (Type[] types in sScenes[index].Value)
			{
				GameObject go = new GameObject(types[0].Name);
				go.mActiveSelf = false;
				foreach (Type type in types) Placeholders.Share(go.AddComponent(type));
				roots.Add(go);
			}
			foreach (GameObject go in roots)
			{
				go.mPlaceholder = true;
				foreach (Component c in go.mComponents.ToArray()) Placeholders.Fill(c);
			}
			Placeholders.EndContext();
			for (int i = 0; i < roots.Count; i++) if (!sInactive.Contains(sScenes[index].Value[i][0])) roots[i].SetActive(true);
		}
	}
}
