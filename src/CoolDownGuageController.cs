/*
 * Holds inspector references for a cooldown gauge sprite and label, and an integer Key that SetKey
 * stores.
 */
using UnityEngine;

public class CoolDownGuageController : MonoBehaviour
{
	public UISprite guage;

	public int Key;

	public UILabel LabelCooldown;

	public float MaxScaleX = 0.14f;

	private void Start()
	{
	}

	private void Update()
	{
	}

	public void SetCoolDown(float cooldownLeft, float cooldownTotal)
	{
	}

	private void SetKey(int key)
	{
		Key = key;
	}
}
