// Stand-in for the Unity engine, not the engine: the UI components, sound, animator values,
// events and pointer interfaces that the scripts and the player use. Nothing is rendered;
// what is set is kept so that the player can show it.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class Camera : Component
    {
        // There is no camera: every canvas is a screen overlay.
        public static Camera main => null;
        public static Camera current => null;
    }

    public class AudioSource : Component
    {
        public AudioClip clip;

        /// <summary>Raised on every Play, so the player can show the sound.</summary>
        public static event Action<AudioSource> played;

        public void Play() => played?.Invoke(this);
    }

    public class Animator : Component
    {
        /// <summary>Bools as set; a trigger stays true once set, as nothing consumes it.</summary>
        public Dictionary<string, bool> parameters { get; } = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => parameters[name] = value;

        public void SetTrigger(string name) => parameters[name] = true;
    }

    public class CanvasGroup : Component
    {
        public bool blocksRaycasts = true;
        public float alpha = 1;
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class RectTransformUtility
    {
        // With no camera, a screen point is a world point on the rect's plane.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = new Vector2(screenPoint.x - rect.position.x, screenPoint.y - rect.position.y);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public float alphaHitTestMinimumThreshold;
    }

    public class Text : Component
    {
        public string text = "";
    }

    /// <summary>The position is only what is written: 0 is the left end, 1 the right.</summary>
    public class ScrollRect : Component
    {
        public RectTransform content;
        public float horizontalNormalizedPosition;
    }

    public class Toggle : Component
    {
        public bool isOn = true;

        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        /// <summary>A click: flips isOn and raises onValueChanged.</summary>
        public void Press()
        {
            isOn = !isOn;
            onValueChanged.Invoke(isOn);
        }
    }

    /// <summary>A click calls the public method named <see cref="method"/> on <see cref="target"/>,
    /// wired as a scene file would; in a clone the target is the cloned component.</summary>
    public class Button : Component
    {
        public Component target;
        public string method;

        public void Press() => Engine.run(() => { target.GetType().GetMethod(method).Invoke(target, null); return true; });
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0) => listeners.ForEach(l => Engine.run(() => { l(arg0); return true; }));
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public Camera pressEventCamera;
        public GameObject pointerDrag;
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler { void OnDrop(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}
