// Stand-in for Unity's UI as state holders: canvas group, graphics (colour, text, image) and buttons whose onClick runs what was added to it.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		readonly List<UnityAction> calls = new List<UnityAction>();

		public void AddListener(UnityAction call) { calls.Add(call); }
		public void RemoveListener(UnityAction call) { calls.Remove(call); }
		public void RemoveAllListeners() { calls.Clear(); }

		public void Invoke()
		{
			foreach (UnityAction call in calls.ToArray()) call();
		}
	}
}

namespace UnityEngine.UI
{
	public class UIBehaviour : MonoBehaviour { }

	public class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
	}

	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; } = "";
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}

	public class Selectable : UIBehaviour
	{
		/// <summary>
		/// Setting this only stores the flag in this stub, unlike Unity, where the setter also
		/// refreshes the selectable's transition state and can clear its selection.
		/// </summary>
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}
}
