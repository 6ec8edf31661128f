// Stand-in for the engine's Canvas (UnityEngine) and GraphicRaycaster (UnityEngine.UI). An outermost canvas lays out its
// tree at the end of every frame, before the end-of-frame coroutines that come after it, as the engine lays out
// before rendering. (A MonoBehaviour here, so that the host's frame loop runs it.)
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : MonoBehaviour
    {
        [NonSerialized] private Coroutine _layout;

        /// <summary>Lays out every active root now.</summary>
        public static void ForceUpdateCanvases()
        {
            UI.LayoutRebuilder.RebuildAll();
        }

        private void OnEnable()
        {
            _layout = StartCoroutine(LayoutEachFrame());
        }

        private void OnDisable()
        {
            StopCoroutine(_layout);
        }

        private IEnumerator LayoutEachFrame()
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                if (Outermost()) UI.LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
            }
        }

        private bool Outermost()
        {
            for (var t = transform.parent; t != null; t = t.parent)
            {
                if (t.GetComponent<Canvas>() != null) return false;
            }
            return transform is RectTransform;
        }
    }
}

namespace UnityEngine.UI
{
    public class GraphicRaycaster : UIBehaviour
    {
        /// <summary>
        /// Adds the active, enabled raycast-target Graphics of this canvas whose rect holds the position, topmost
        /// (latest in hierarchy order) first. A nested Canvas's graphics are its own raycaster's.
        /// </summary>
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var graphics = new List<Graphic>();
            Collect(transform, graphics);
            for (int i = graphics.Count - 1; i >= 0; i--)
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(graphics[i].rectTransform, eventData.position))
                {
                    resultAppendList.Add(new RaycastResult { gameObject = graphics[i].gameObject });
                }
            }
        }

        private void Collect(Transform t, List<Graphic> graphics)
        {
            if (!t.gameObject.activeInHierarchy || (t != transform && t.GetComponent<Canvas>() != null)) return;
            var graphic = t.GetComponent<Graphic>();
            if (graphic != null && graphic.enabled && graphic.raycastTarget && graphic.rectTransform != null) graphics.Add(graphic);
            foreach (var child in t._children)
            {
                Collect(child, graphics);
            }
        }
    }
}
