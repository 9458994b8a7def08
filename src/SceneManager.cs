using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene manager is used to manage scene changing.
/// When change scene this script will display a loading scene first for clear up all variables and memory unused in previous scene.
/// </summary>
public class SceneManager : MonoBehaviour {
    
    private static SceneManager mInstance;
    
    public string IntermediateSceneName;
    
    private string mNextSceneName;
    
    public static SceneManager Instance {
        get {
            return mInstance;
        }
    }
    
    /// <summary>
    /// Only the first instance survives and persists across scenes; later copies destroy
    /// themselves.
    /// </summary>
    void Awake() {
        if (mInstance != null) {
            Debug.Log("SceneManager - Duplicate object, destroy this one.");
            Destroy(this.gameObject);
            return;
        }
        
        DontDestroyOnLoad(this.gameObject);

        mInstance = this;
    }

    /// <summary>
    /// Change the scene by using a temp scene to protect memory leak in game.
    /// </summary>
    public void ChangeScene(string nextScene) {
        mNextSceneName = nextScene;
        StartCoroutine(_ChangeScene());
    }
    /// <summary>
    /// Loads the intermediate scene first so the old scene's objects are released. It then waits a
    /// second and unloads unused assets before loading the target. mNextSceneName is read at the
    /// end, so a second ChangeScene call during the wait changes the target.
    /// </summary>
    IEnumerator _ChangeScene() {
        Debug.Log("SceneManage Load scene: " + IntermediateSceneName);
        UnityEngine.SceneManagement.SceneManager.LoadScene(IntermediateSceneName);
        yield return new WaitForSeconds(1.0f);
        AsyncOperation asyncOp = Resources.UnloadUnusedAssets();
        while (!asyncOp.isDone) {
            yield return null;
        }
        GC.Collect();

        Debug.Log("SceneManage Load scene: " + mNextSceneName);
        UnityEngine.SceneManagement.SceneManager.LoadScene(mNextSceneName);
    }
}
