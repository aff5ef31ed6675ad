// Stands in for UnityEngine.EventSystems: UIBehaviour, EventSystem, BaseEventData, PointerEventData and the handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
	public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
	public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
	public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

	/// <summary>Base of the UI components: the messages as overridable methods.</summary>
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void OnEnable() { }
		protected virtual void OnDisable() { }
		protected virtual void OnDestroy() { }

		public virtual bool IsActive()
		{
			return enabled && gameObject.activeInHierarchy;
		}
	}

	/// <summary>Keeps the selected object; the first enabled EventSystem is the current one.</summary>
	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> systems = new List<EventSystem>();
		/// <summary>
		/// Changes only through SetSelectedGameObject, as this stub drives no input module, unlike
		/// Unity's EventSystem, whose Update lets its module select objects and send pointer
		/// events.
		/// </summary>
		private GameObject selected;
		private bool selecting;

		public static EventSystem current
		{
			get { return systems.Count > 0 ? systems[0] : null; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return selected; }
		}

		/// <summary>Sends OnDeselect to the old selection and OnSelect to the new one.</summary>
		public void SetSelectedGameObject(GameObject selected)
		{
			if (selecting)
			{
				Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
				return;
			}
			selecting = true;
			if (selected != this.selected)
			{
				BaseEventData eventData = new BaseEventData(this);
				foreach (IDeselectHandler handler in Handlers<IDeselectHandler>(this.selected))
					handler.OnDeselect(eventData);
				this.selected = selected;
				foreach (ISelectHandler handler in Handlers<ISelectHandler>(selected))
					handler.OnSelect(eventData);
			}
			selecting = false;
		}

		private static List<T> Handlers<T>(GameObject target) where T : class
		{
			List<T> handlers = new List<T>();
			if (target == null || !target.activeInHierarchy)
				return handlers;
			foreach (Component component in target.GetComponents<Component>())
			{
				Behaviour behaviour = component as Behaviour;
				if (component is T && (behaviour == null || behaviour.enabled))
					handlers.Add(component as T);
			}
			return handlers;
		}

		protected override void OnEnable()
		{
			systems.Add(this);
		}

		protected override void OnDisable()
		{
			systems.Remove(this);
		}
	}

	public class BaseEventData
	{
		/// <summary>
		/// The event system is ignored here, unlike Unity, where the data keeps it and reaches the
		/// current input module and the selection through it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem)
		{
		}
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}

	/// <summary>pointerId is -1, -2, -3 for the left, right and middle mouse buttons and 0 or more for touches.</summary>
	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
			eligibleForClick = false;
			pointerId = -1;
		}

		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public bool eligibleForClick { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }

		/// <summary>No camera renders here, as for a Screen Space - Overlay canvas.</summary>
		public Camera pressEventCamera
		{
			get { return null; }
		}
	}
}
