// Stand-in of Unity's uGUI (UnityEngine.UI, UnityEngine.EventSystems, CanvasGroup): widgets keep their state; a Button answers the host's OnClick message.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem sCurrent;

		// The scenes' EventSystem is scene data that is not there, so one is made when first asked for.
		public static EventSystem current
		{
			get
			{
				if (sCurrent == null || !Engine.sBehaviours.Contains(sCurrent))
					sCurrent = new GameObject("EventSystem").AddComponent<EventSystem>();
				return sCurrent;
			}
			set { sCurrent = value; }
		}

		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
		public bool IsPointerOverGameObject() { return false; }

		void OnEnable() { if (sCurrent == null) sCurrent = this; }
		void OnDisable() { if (sCurrent == this) sCurrent = null; }
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;
		public bool IsInteractable() { return interactable && isActiveAndEnabled; }
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		// The player clicks an object by sending it OnClick: the button becomes the selected object and fires onClick, as a tap on it does in Unity.
		void OnClick()
		{
			if (!IsInteractable())
				return;
			EventSystem.current.SetSelectedGameObject(gameObject);
			onClick.Invoke();
		}
	}
}
