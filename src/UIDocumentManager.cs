/*
 * Shows, hides, toggles and fades UIDocument roots that are looked up by their GameObject names,
 * and sets their sorting order. Awake builds the name lookup first, because sorting and the
 * hide-on-awake list both resolve names through it. Fades run as coroutines tracked per document,
 * so a new fade, Show or HideAll can stop the previous one before it writes opacity again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

public class UIDocumentManager : MonoBehaviour
{
    [Tooltip("All UI Documents managed by this system.")]
    public List<UIDocument> documents = new();

    [Tooltip("UIDocument GameObject names to hide on Awake.")]
    public List<string> hideOnAwake = new();

    [Header("Layering")]
    [Tooltip("Explicit sorting order per UIDocument")]
    public List<UIDocumentLayer> layers = new();

    /// <summary>
    /// Keys are GameObject names. Only CacheDocuments fills this, so documents added to the list
    /// later are not found.
    /// </summary>
    private readonly Dictionary<string, UIDocument> documentMap = new();
    /// <summary>
    /// Latest fade coroutine per document: a new fade replaces it, Show removes it and HideAll
    /// clears it.
    /// </summary>
    private readonly Dictionary<UIDocument, Coroutine> activeFades = new();

    private void Awake()
    {
        CacheDocuments();
        ApplySortingOrder();
        ApplyHideOnAwake();
    }

    void CacheDocuments()
    {
        documentMap.Clear();

        // Null entries are skipped. When two documents share a name, the first one listed keeps
        // the id and the later one is dropped with a warning.
        foreach (var doc in documents)
        {
            if (doc == null)
                continue;

            string id = doc.gameObject.name;
            if (documentMap.ContainsKey(id))
            {
                Debug.LogWarning($"Duplicate UIDocument ID detected: {id}");
                continue;
            }

            documentMap[id] = doc;
        }
    }

    void ApplyHideOnAwake()
    {
        foreach (var id in hideOnAwake)
            Hide(id);
    }

    public UIDocument Get(string id)
    {
        // An unknown id leaves doc at its default value, so callers get null rather than an
        // exception.
        documentMap.TryGetValue(id, out var doc);
        return doc;
    }

    public VisualElement GetRoot(string id)
    {
        return Get(id)?.rootVisualElement;
    }

    public bool IsVisible(string id)
    {
        var root = GetRoot(id);
        // Only the inline display counts, so a document still fading out, whose display is not yet
        // None, reports as visible.
        return root != null && root.style.display != DisplayStyle.None;
    }

    // ------------------------
    // Basic Visibility
    // ------------------------

    public void Show(string id)
    {
        var root = GetRoot(id);
        if (root == null)
            return;

        // A running fade would otherwise finish later and undo this.
        if (activeFades.Remove(Get(id), out var fade))
            StopCoroutine(fade);

        root.style.display = DisplayStyle.Flex;
        root.style.opacity = 1f;
    }

    public void Hide(string id)
    {
        var root = GetRoot(id);
        if (root == null)
            return;

        HideVisualElement(root);
    }

    public void Toggle(
        string id,
        bool useFade = false,
        float fadeDuration = 0.25f,
        AnimationCurve curve = null
    )
    {
        // Visibility comes from display, so a faded toggle during a fade-out sees the panel as
        // visible and starts another fade-out from its current opacity.
        if (IsVisible(id))
        {
            if (useFade)
                FadeOut(id, fadeDuration, curve);
            else
                Hide(id);
        }
        else
        {
            if (useFade)
                FadeIn(id, fadeDuration, curve);
            else
                Show(id);
        }
    }

    public void ToggleExclusive(
        string id,
        bool useFade = false,
        float fadeDuration = 0.25f,
        AnimationCurve curve = null
    )
    {
        // Every other cached document is hidden first. If the target was already visible, the
        // final Toggle hides it too, and no document stays shown.
        foreach (var doc in documentMap.Values)
        {
            if (doc == null || doc.rootVisualElement == null)
                continue;

            if (doc.gameObject.name == id)
                continue;

            if (useFade)
                FadeOut(doc.gameObject.name, fadeDuration, curve);
            else
                Hide(doc.gameObject.name);
        }

        Toggle(id, useFade, fadeDuration, curve);
    }

    public void CloseNearestRoot(VisualElement element, string rootClass = "ui-root")
    {
        if (element == null)
            return;

        // Walks from the element itself up through its parents and hides the first one that
        // carries rootClass or is a cached document's root. If none matches, nothing changes, and
        // a null or empty rootClass leaves only document roots as stopping points.
        for (var current = element; current != null; current = current.parent)
        {
            if (
                !string.IsNullOrEmpty(rootClass)
                && current.ClassListContains(rootClass)
            )
            {
                HideVisualElement(current);
                return;
            }

            if (IsDocumentRoot(current))
            {
                HideVisualElement(current);
                return;
            }
        }
    }

    bool IsDocumentRoot(VisualElement element)
    {
        foreach (var doc in documentMap.Values)
        {
            if (doc != null && doc.rootVisualElement == element)
                return true;
        }

        return false;
    }

    void HideVisualElement(VisualElement root)
    {
        if (root == null)
            return;

        // Hides at once with no fade. Show later restores both values, and FadeIn sets display
        // back and animates opacity up from 0.
        root.style.opacity = 0f;
        root.style.display = DisplayStyle.None;
    }

    // ------------------------
    // Fade Controls
    // ------------------------

    public void FadeIn(
        string id,
        float duration = 0.25f,
        AnimationCurve curve = null
    )
    {
        var doc = Get(id);
        if (doc == null)
            return;

        var root = doc.rootVisualElement;

        // Always starts at 0 whatever the current opacity is. The first callback writes each
        // interpolated value and the second sets opacity to exactly 1.
        var routine = NumberInterpolator.Interpolate(
            0f,
            1f,
            duration,
            v => root.style.opacity = v,
            () => root.style.opacity = 1f,
            curve
        );

        StartFade(doc, routine, showImmediately: true);
    }

    public void FadeOut(
        string id,
        float duration = 0.25f,
        AnimationCurve curve = null
    )
    {
        var doc = Get(id);
        if (doc == null)
            return;

        var root = doc.rootVisualElement;
        // Starting from the resolved opacity lets an interrupted fade-in continue downward, for
        // example from 0.6 to 0, instead of jumping. Display becomes None only in the second
        // callback.
        float from = root.resolvedStyle.opacity;

        var routine = NumberInterpolator.Interpolate(
            from,
            0f,
            duration,
            v => root.style.opacity = v,
            () =>
            {
                root.style.opacity = 0f;
                root.style.display = DisplayStyle.None;
            },
            curve
        );

        StartFade(doc, routine);
    }

    void StartFade(
        UIDocument doc,
        System.Collections.IEnumerator routine,
        bool showImmediately = false
    )
    {
        // Stopping this document's earlier fade keeps two coroutines from writing its opacity at
        // once.
        if (activeFades.TryGetValue(doc, out var existing))
            StopCoroutine(existing);

        var root = doc.rootVisualElement;

        // A fade-in needs display set to Flex before it starts, otherwise its opacity changes
        // would play on an element that is not shown.
        if (showImmediately)
            root.style.display = DisplayStyle.Flex;

        activeFades[doc] = StartCoroutine(routine);
    }

    public void HideAll()
    {
        foreach (var doc in documentMap.Values)
        {
            // Unlike Hide, this cancels running fades, which would otherwise bring panels back.
            if (activeFades.TryGetValue(doc, out var routine))
                StopCoroutine(routine);

            // A disabled document has no root, which HideVisualElement passes over.
            HideVisualElement(doc.rootVisualElement);
        }

        activeFades.Clear();
    }

    // ------------------------
    // Sorting
    // ------------------------

    void ApplySortingOrder()
    {
        foreach (var layer in layers)
        {
            // Ids are GameObject names. Unknown ids get a warning and are skipped, and when an id
            // appears twice the later entry's order wins.
            if (!documentMap.TryGetValue(layer.documentId, out var doc))
            {
                Debug.LogWarning(
                    $"Layer config refers to unknown UIDocument: {layer.documentId}"
                );
                continue;
            }

            doc.sortingOrder = layer.sortingOrder;
        }
    }
}
