using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// One guest at the party: walks with its NavMeshAgent, wears one of its masks and stops for good
/// once its health reaches 0.
/// </summary>
[RequireComponent(typeof(NavMeshAgent))]
public class NPCClient : MonoBehaviour
{
    public bool isPoi;
    public bool hasGoldenMask;
    // Above 0 while alive; NPCManager counts a POI as dead at exactly 0.
    public int health = 100;

    [Header("Looks")]
    [SerializeField] private Renderer skinRenderer;
    [SerializeField] private Renderer suitRenderer;
    // One child per mask, named after it and inactive until worn.
    [SerializeField] private List<GameObject> masks = new List<GameObject>();

    public void AgentMove(Vector3 target)
    {
        GetComponent<NavMeshAgent>().SetDestination(target);
    }

    public void Tick()
    {
        // A dead NPC stops its agent, so it walks no further.
        if (health <= 0)
            GetComponent<NavMeshAgent>().isStopped = true;
    }

    public void RandomizeSkinColor()
    {
        // _BaseColor is URP's colour property; material gives this renderer its own copy.
        skinRenderer.material.SetColor("_BaseColor", RandomColor());
    }

    public void RandomizeSuitPrimeColor()
    {
        suitRenderer.material.SetColor("_BaseColor", RandomColor());
    }

    /// <summary>
    /// Wears the named mask and takes the others off.
    /// </summary>
    public void SetMask(string maskName)
    {
        foreach (GameObject mask in masks)
            mask.SetActive(mask.name == maskName);
    }

    public void SetMask()
    {
        SetMask(masks[Random.Range(0, masks.Count)].name);
    }

    private static Color RandomColor()
    {
        return new Color(Random.value, Random.value, Random.value);
    }
}
