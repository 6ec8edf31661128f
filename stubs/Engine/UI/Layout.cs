// Stand-in for the engine's auto layout (UnityEngine.UI): LayoutElement, ContentSizeFitter, VerticalLayoutGroup,
// AspectRatioFitter and LayoutRebuilder. A plain layout: a vertical group stacks its active children from the top,
// each as wide as the group and as tall as its preferred height (or its own); fitters size their own rect.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_PreferredHeight = -1f;

        /// <summary>An ignored element is left where it is by its parent's layout group.</summary>
        public virtual bool ignoreLayout
        {
            get { return m_IgnoreLayout; }
            set { m_IgnoreLayout = value; }
        }

        /// <summary>The height a layout group gives it; negative for none (its own height is kept).</summary>
        public virtual float preferredHeight
        {
            get { return m_PreferredHeight; }
            set { m_PreferredHeight = value; }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            PreferredSize = 2
        }

        [SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode verticalFit
        {
            get { return m_VerticalFit; }
            set { m_VerticalFit = value; }
        }

        /// <summary>Sizes the rect's height to its content's when constrained.</summary>
        internal void Apply()
        {
            var rect = (RectTransform)transform;
            if (m_VerticalFit != FitMode.Unconstrained)
            {
                LayoutRebuilder.SetSize(rect, RectTransform.Axis.Vertical, LayoutRebuilder.PreferredHeight(rect));
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class VerticalLayoutGroup : UIBehaviour
    {
        /// <summary>Stacks the layout children from the top edge down, each stretched to the group's width.</summary>
        internal void Apply()
        {
            var group = ((RectTransform)transform).rect;
            float top = group.yMax;
            foreach (var child in LayoutRebuilder.Children(transform))
            {
                float height = LayoutRebuilder.Height(child);
                LayoutRebuilder.SetSize(child, RectTransform.Axis.Horizontal, group.width);
                LayoutRebuilder.SetSize(child, RectTransform.Axis.Vertical, height);
                var pivot = child.pivot;
                child.localPosition = new Vector3(group.xMin + pivot.x * group.width, top - (1f - pivot.y) * height, child.localPosition.z);
                top -= height;
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            FitInParent = 3
        }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode
        {
            get { return m_AspectMode; }
            set { m_AspectMode = value; Apply(); }
        }

        /// <summary>Width over height; the rect follows at once.</summary>
        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; Apply(); }
        }

        /// <summary>FitInParent: gives the rect the ratio, as the largest such rect in the parent, centred on it.</summary>
        internal void Apply()
        {
            var rect = transform as RectTransform;
            if (!IsActive() || rect == null || m_AspectRatio <= 0f) return;
            var parent = transform.parent as RectTransform;
            if (parent == null || m_AspectMode != AspectMode.FitInParent) return;
            var p = parent.rect;
            var size = new Vector2(p.width, p.width / m_AspectRatio);
            if (size.y > p.height)
            {
                size = new Vector2(p.height * m_AspectRatio, p.height);
            }
            LayoutRebuilder.SetSize(rect, RectTransform.Axis.Horizontal, size.x);
            LayoutRebuilder.SetSize(rect, RectTransform.Axis.Vertical, size.y);
            var pivot = rect.pivot;
            rect.localPosition = new Vector3(p.center.x + (pivot.x - 0.5f) * size.x, p.center.y + (pivot.y - 0.5f) * size.y,
                rect.localPosition.z);
        }
    }

    public static class LayoutRebuilder
    {
        /// <summary>Lays out the subtree now: fitters from the leaves up, then groups and aspect fitters from the root down.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            Fit(layoutRoot);
            Arrange(layoutRoot);
        }

        private static void Fit(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (var child in t._children.ToArray())
            {
                Fit(child);
            }
            var fitter = Enabled<ContentSizeFitter>(t);
            if (fitter != null && t is RectTransform) fitter.Apply();
        }

        private static void Arrange(Transform t)
        {
            if (!t.gameObject.activeInHierarchy) return;
            var aspect = Enabled<AspectRatioFitter>(t);
            if (aspect != null) aspect.Apply();
            var group = Enabled<VerticalLayoutGroup>(t);
            if (group != null && t is RectTransform) group.Apply();
            foreach (var child in t._children.ToArray())
            {
                Arrange(child);
            }
        }

        private static T Enabled<T>(Transform t) where T : Behaviour
        {
            var c = t.GetComponent<T>();
            return c != null && c.enabled ? c : null;
        }

        /// <summary>The active RectTransform children that a layout group places.</summary>
        internal static List<RectTransform> Children(Transform t)
        {
            var children = new List<RectTransform>();
            foreach (var child in t._children)
            {
                var element = Enabled<LayoutElement>(child);
                var rect = child as RectTransform;
                if (rect != null && child.gameObject.activeInHierarchy && (element == null || !element.ignoreLayout)) children.Add(rect);
            }
            return children;
        }

        /// <summary>A child's height in a group: its LayoutElement's preferred height, else its own.</summary>
        internal static float Height(RectTransform rect)
        {
            var element = Enabled<LayoutElement>(rect);
            return element != null && element.preferredHeight >= 0f ? element.preferredHeight : rect.rect.height;
        }

        /// <summary>
        /// The height a fitter gives: a LayoutElement's preferred height, a vertical group's stack (children's heights
        /// summed), else the rect's own height.
        /// </summary>
        internal static float PreferredHeight(RectTransform rect)
        {
            var element = Enabled<LayoutElement>(rect);
            if (element != null && element.preferredHeight >= 0f) return element.preferredHeight;
            if (Enabled<VerticalLayoutGroup>(rect) == null) return rect.rect.height;
            float size = 0f;
            foreach (var child in Children(rect))
            {
                size += Height(child);
            }
            return size;
        }

        /// <summary>Sets a side only when it changes (each change measures the subtree for OnRectTransformDimensionsChange).</summary>
        internal static void SetSize(RectTransform rect, RectTransform.Axis axis, float size)
        {
            var r = rect.rect;
            if ((axis == RectTransform.Axis.Horizontal ? r.width : r.height) != size) rect.SetSizeWithCurrentAnchors(axis, size);
        }

        /// <summary>Lays out every active root (Canvas.ForceUpdateCanvases).</summary>
        internal static void RebuildAll()
        {
            foreach (var go in Host.Objects.ToArray())
            {
                var rect = go.transform as RectTransform;
                if (rect != null && rect.parent == null && go.activeInHierarchy) ForceRebuildLayoutImmediate(rect);
            }
        }
    }
}
