// Stands in for Unity's UI Toolkit. No UXML is read: a document's root starts empty, a blank
// placeholder for its view, and nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }

    public class Style
    {
        public DisplayStyle display;
        public float opacity = 1f;
    }

    public class VisualElement
    {
        private readonly HashSet<string> classes = new HashSet<string>();

        public Style style { get; } = new Style();
        public Style resolvedStyle => style;
        public VisualElement parent { get; private set; }

        public void Add(VisualElement child) => child.parent = this;
        public void AddToClassList(string className) => classes.Add(className);
        public bool ClassListContains(string className) => classes.Contains(className);
    }

    public class UIDocument : MonoBehaviour
    {
        [NonSerialized] private VisualElement root = new VisualElement();

        // As in Unity, an inactive document has no root; here the same one comes back.
        public VisualElement rootVisualElement => gameObject.activeInHierarchy ? root : null;
        public float sortingOrder;
    }
}
