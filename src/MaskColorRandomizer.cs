using UnityEngine;

/// <summary>
/// Gives a mask a random colour when it is first worn; POIs get a fixed one afterwards.
/// </summary>
public class MaskColorRandomizer : MonoBehaviour
{
    private void Awake()
    {
        ApplyManualColor(new Color(Random.value, Random.value, Random.value));
    }

    public void ApplyManualColor(Color color)
    {
        GetComponent<Renderer>().material.SetColor("_BaseColor", color);
    }
}
