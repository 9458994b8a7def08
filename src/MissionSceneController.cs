/*
 * Drives the dialog UI from mission scene changes. Awake subscribes to MissionManager's
 * scene-changed event. Question scenes show their question and answer texts and bind the answer
 * callback. Text scenes show their text and bind the end callback. User input comes back through
 * those callbacks to the current mission scene, which either ends or receives the chosen answer
 * index.
 */
using UnityEngine;
using BellaRo;

public class MissionSceneController : MonoBehaviour
{
	/// <summary>
	/// Cleared on each command, question or text scene, and set once an answer has been forwarded.
	/// </summary>
	private bool _isAlreadyAnswer = false;

	private void Awake ()
	{
		MissionManager.Current.OnMissionSceneChanged += MissionSceneChanged;
	}

	void MissionSceneChanged (MissionScene obj)
	{
		// A null scene is ignored and the dialog keeps whatever it last showed.
		if (obj == null) {
			return;
		}

		switch (obj.SceneType) {
		case GameConstant.SceneType.CommandScene:
			CommandScene command = obj as CommandScene;
			_isAlreadyAnswer = false;

			break;
		case GameConstant.SceneType.QuestionScene:
			QuestionScene q = obj as QuestionScene;
			DialogUI.Current.SetDisplayMode(2);
			DialogUI.Current.ResetProtocols();
			DialogUI.Current.SetText(q.Question);

			// convert answers
			int asz = q.Answers.Length;
			// SetAnswers takes plain strings, so each answer's text is copied out in order,
			// keeping the indices passed back to SelectAnswer.
			string[] answers = new string[asz];
			for (int i = 0; i < asz; ++i) {
				answers[i] = q.Answers[i].Answer;
			}

			// A new question scene re-arms answering, so its answers and callback are bound.
			_isAlreadyAnswer = false;
			if (!_isAlreadyAnswer) {
				DialogUI.Current.SetAnswers (answers);
				DialogUI.Current.SelectAnswer = DialogUIDidSelectAnswer;
			}
			
			break;
		case GameConstant.SceneType.TextScene:
			_isAlreadyAnswer = false;
			TextScene t = obj as TextScene;
			DialogUI.Current.SetDisplayMode (1);
			DialogUI.Current.ResetProtocols ();
			DialogUI.Current.SetText (t.Text);
			DialogUI.Current.EndScene = DialogUIDidEndScene;
			break;
		}
	}

	void DialogUIDidEndScene ()
	{
		MissionManager.Current.Scene.End ();
	}

	void DialogUIDidSelectAnswer (int answer)
	{
		// The answer goes to whatever scene is current when it arrives; if that is not a question
		// scene, it is dropped.
		QuestionScene q = MissionManager.Current.Scene as QuestionScene;
		if (q != null) {
			_isAlreadyAnswer = true;
			q.SelectAnswer (answer);
		}
	}
}
