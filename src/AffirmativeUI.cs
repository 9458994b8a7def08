/*
 * Restores the label to full opacity whenever this component is enabled.
 */
using UnityEngine;

public class AffirmativeUI : MonoBehaviour {

	public Transform chatPanel;
	public UILabel label;
	public GameObject confirmDot;

	void OnEnable()
	{
		label.alpha = 1.0f;
	}

}
