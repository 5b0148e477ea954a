/*
 * Tests the UI document manager and the number interpolator on the stubbed engine. Each manager
 * test gets a new scene with two documents, Alert and Loss, set up in the Make callback: Alert
 * hidden on awake, with sorting orders 10 and 20. The tests call show, hide, fade and close and
 * read the roots' styles directly. The interpolator tests start a coroutine on a bare host and
 * collect each value it sets, frame by frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class UIDocumentManagerTests
{
    private readonly UIDocumentManager manager;
    private readonly VisualElement alert, loss;

    public UIDocumentManagerTests()
    {
        Engine.NewScene();
        UIDocument alertDoc = Scene.Make<UIDocument>("Alert"), lossDoc = Scene.Make<UIDocument>("Loss");
        // The roots are taken while both documents are active, since the stub's rootVisualElement
        // gives null for an inactive one; later checks read them even after Alert is disabled.
        alert = alertDoc.rootVisualElement;
        loss = lossDoc.rootVisualElement;
        manager = Scene.Make<UIDocumentManager>("UIDocumentManager", default, m =>
        {
            m.documents = new List<UIDocument> { alertDoc, lossDoc };
            m.hideOnAwake = new List<string> { "Alert" };
            m.layers = new List<UIDocumentLayer>
            {
                new UIDocumentLayer { documentId = "Alert", sortingOrder = 10 },
                new UIDocumentLayer { documentId = "Loss", sortingOrder = 20 },
            };
        });
    }

    [Fact]
    public void AwakeHidesListedDocumentsAndLayersThem()
    {
        Assert.False(manager.IsVisible("Alert"));
        Assert.True(manager.IsVisible("Loss"));
        Assert.Equal(10, manager.Get("Alert").sortingOrder);
        Assert.Equal(20, manager.Get("Loss").sortingOrder);
        Assert.Null(manager.Get("Missing"));
    }

    [Fact]
    public void ShowHideAndToggle()
    {
        manager.Show("Alert");
        Assert.Equal((DisplayStyle.Flex, 1f), (alert.style.display, alert.style.opacity));
        manager.Toggle("Alert");
        Assert.Equal((DisplayStyle.None, 0f), (alert.style.display, alert.style.opacity));
        manager.Show("Missing");
    }

    [Fact]
    public void ToggleExclusiveClosesTheOthers()
    {
        manager.ToggleExclusive("Alert");
        Assert.True(manager.IsVisible("Alert"));
        Assert.False(manager.IsVisible("Loss"));

        // An open target toggles shut too, so every panel ends hidden.
        manager.ToggleExclusive("Alert");
        Assert.False(manager.IsVisible("Alert"));
    }

    [Fact]
    public void FadesRunOverFramesAndClearDisplayOnlyAtTheEnd()
    {
        manager.FadeIn("Alert", 0.4f);
        Assert.Equal(DisplayStyle.Flex, alert.style.display);
        Engine.Frame(0.1f);
        // One 0.1 s frame of a 0.4 s fade must leave the opacity part way, and five frames, 0.5 s,
        // must land it exactly on 1.
        Assert.InRange(alert.style.opacity, 0.2f, 0.8f);
        for (int i = 0; i < 4; i++)
            Engine.Frame(0.1f);
        Assert.Equal(1f, alert.style.opacity);

        manager.FadeOut("Alert", 0.4f);
        Engine.Frame(0.1f);
        Assert.Equal(DisplayStyle.Flex, alert.style.display);
        Assert.InRange(alert.style.opacity, 0.2f, 0.8f);
        for (int i = 0; i < 4; i++)
            Engine.Frame(0.1f);
        Assert.Equal((DisplayStyle.None, 0f), (alert.style.display, alert.style.opacity));

        // Show during a fade-out ends that fade, so the panel stays shown.
        manager.FadeOut("Loss", 0.4f);
        Engine.Frame(0.1f);
        manager.Show("Loss");
        for (int i = 0; i < 5; i++)
            Engine.Frame(0.1f);
        Assert.Equal((DisplayStyle.Flex, 1f), (loss.style.display, loss.style.opacity));
    }

    [Fact]
    public void HideAllStopsRunningFades()
    {
        manager.FadeIn("Alert", 0.4f);
        manager.HideAll();
        // Five frames pass the fade-in's 0.4 s end, yet Alert must still read None and 0, so the
        // fade didn't carry on after HideAll.
        for (int i = 0; i < 5; i++)
            Engine.Frame(0.1f);
        Assert.Equal((DisplayStyle.None, 0f), (alert.style.display, alert.style.opacity));
        Assert.False(manager.IsVisible("Loss"));

        // A disabled document is passed over, and the rest are still hidden.
        manager.Show("Alert");
        manager.Show("Loss");
        manager.Get("Alert").gameObject.SetActive(false);
        manager.HideAll();
        Assert.False(manager.IsVisible("Loss"));
    }

    [Fact]
    public void CloseNearestRootHidesTheFirstUiRootOrDocumentRoot()
    {
        VisualElement panel = new VisualElement(), button = new VisualElement(), label = new VisualElement();
        panel.AddToClassList("ui-root");
        loss.Add(panel);
        panel.Add(button);
        loss.Add(label);

        // The button's nearest ui-root ancestor is the panel, so only the panel closes; the label
        // sits directly under the document root, so the whole document hides.
        manager.CloseNearestRoot(button);
        Assert.Equal(DisplayStyle.None, panel.style.display);
        Assert.True(manager.IsVisible("Loss"));

        manager.CloseNearestRoot(label);
        Assert.False(manager.IsVisible("Loss"));
    }
}

public class NumberInterpolatorTests
{
    private static List<T> Run<T>(System.Func<System.Action<T>, System.Action, System.Collections.IEnumerator> interpolation, int frames)
    {
        Engine.NewScene();
        // The first step runs inside StartCoroutine, with the last frame's deltaTime.
        Engine.Frame(0.5f);
        List<T> values = new List<T>();
        bool completed = false;
        Scene.Make<MonoBehaviour>("Host").StartCoroutine(interpolation(values.Add, () => completed = true));
        for (int i = 0; i < frames; i++)
            Engine.Frame(0.5f);
        Assert.True(completed);
        return values;
    }

    [Fact]
    public void FloatRunEndsOnTo()
    {
        // Traced: the step inside StartCoroutine sees the earlier 0.5 s frame and gives 2.5, the
        // next frames give 5, 7.5 and 10, and the fifth value, 10 again, is the end value set once
        // the 2 s are over.
        Assert.Equal(new[] { 2.5f, 5f, 7.5f, 10f, 10f }, Run<float>((set, done) => NumberInterpolator.Interpolate(0f, 10f, 2f, set, done), 4));
    }

    [Fact]
    public void IntRunRoundsTiesToEven()
    {
        // The same steps as for floats, with 2.5 rounding to 2 and 7.5 to 8, as ties go to the
        // even number.
        Assert.Equal(new[] { 2, 5, 8, 10, 10 }, Run<int>((set, done) => NumberInterpolator.Interpolate(0, 10, 2f, set, done), 4));
    }

    [Fact]
    public void CurveShapesTheRunButItStillEndsOnTo()
    {
        AnimationCurve half = AnimationCurve.Linear(0f, 0f, 1f, 0.5f);
        // With a 1 s duration the curve is read at 0.5 and 1, giving 0.25 and 0.5 of the way to
        // 20, so 5 and 10, and the run still ends on 20.
        Assert.Equal(new[] { 5f, 10f, 20f }, Run<float>((set, done) => NumberInterpolator.Interpolate(0f, 20f, 1f, set, done, half), 2));
    }

    [Fact]
    public void ZeroDurationEndsAtOnce()
    {
        // With no frames run, the single 7 and the completion must both come from the step inside
        // StartCoroutine.
        Assert.Equal(new[] { 7 }, Run<int>((set, done) => NumberInterpolator.Interpolate(0, 7, 0f, set, done), 0));
    }
}
