// Stand-in for Unity's UI, TextMesh Pro and video player (not the real packages): buttons, images,
// texts, scroll rects and canvas groups hold their state; nothing is drawn or played.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            listeners.Add(call);
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                call();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1f;
    }

    public class Button : Component
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public bool interactable = true;

        /// <summary>The Image on the button's object.</summary>
        public Image image
        {
            get { return GetComponent<Image>(); }
        }

        /// <summary>Interactable, and no CanvasGroup above it blocks it.</summary>
        public bool IsInteractable()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.gameObject.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable)
                {
                    return false;
                }
            }
            return interactable;
        }

        // Listeners added at run time are not copied with the object, as in Unity.
        internal override Component CloneComponent()
        {
            var clone = (Button)base.CloneComponent();
            clone.onClick = new ButtonClickedEvent();
            return clone;
        }
    }

    public class ScrollRect : Component
    {
        public float verticalNormalizedPosition = 1f;
    }

    public class CanvasGroup : Component
    {
        public bool interactable = true;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text = "";
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Component
    {
        public string url;

        /// <summary>Writes the video to the log as `Video: URL`.</summary>
        public void Play()
        {
            Debug.Log("Video: " + url);
        }
    }
}
