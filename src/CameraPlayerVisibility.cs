/*
 * Each LateUpdate sphere-casts from this object's position to the player and makes everything in
 * the way see-through. For each hit, every renderer under the collider's root object is faded;
 * hits on the player's own root and on colliders tagged NPC are skipped. A faded renderer shows
 * transparent copies of its materials, and fadedRenderers keeps the original shared materials. The
 * blocked set is rebuilt every frame. A renderer stays faded only while the current cast still
 * reaches it, and any other renderer is restored in the same frame.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class CameraPlayerVisibility : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Transform player;

    [Header("Detection")]
    [SerializeField] private LayerMask occlusionLayers;
    /// <summary>
    /// A sphere rather than a thin ray, so geometry that only grazes the line of sight still counts
    /// as blocking.
    /// </summary>
    [SerializeField] private float sphereRadius = 0.4f;

    [Header("Fade")]
    [SerializeField, Range(0.01f, 0.2f)] private float fadedAlpha = 0.05f;

    private class FadeData
    {
        public Material[] originalMaterials;
    }

    /// <summary>
    /// Keys are exactly the renderers now showing faded copies. FadeOut adds an entry and only
    /// Restore removes it.
    /// </summary>
    private readonly Dictionary<Renderer, FadeData> fadedRenderers = new Dictionary<Renderer, FadeData>();

    private void LateUpdate()
    {
        if (player == null) return;

        Vector3 start = transform.position;
        Vector3 direction = player.position - start;
        float distance = direction.magnitude;

        // The cast length is the full distance to the player's pivot, so objects beyond the player
        // are never faded.
        RaycastHit[] hits = Physics.SphereCastAll(
            start,
            sphereRadius,
            direction.normalized,
            distance,
            occlusionLayers,
            QueryTriggerInteraction.Ignore
        );

        HashSet<Renderer> currentlyBlocked = new HashSet<Renderer>();
        // Gives each renderer newly faded this frame its own queue offset and starts again at 0
        // every frame. For example, the third new renderer in a frame draws at Transparent + 2.
        int order = 0;

        foreach (var hit in hits)
        {
            // Ignore the player root itself
            Transform rootHit = hit.collider.transform.root;

            if (rootHit == player.root) continue;

            if (hit.collider.CompareTag("NPC")) // ignore this one too
                continue;

            // All renderers under the hit root fade together, so an object made of several meshes
            // disappears as a whole.
            Renderer[] renderers = rootHit.GetComponentsInChildren<Renderer>();

            foreach (Renderer r in renderers)
            {
                if (r == null) continue;

                currentlyBlocked.Add(r);

                // A renderer that is already faded is only marked as blocked. Fading it again
                // would store its transparent copies as the originals.
                if (!fadedRenderers.ContainsKey(r))
                {
                    FadeOut(r, order++);
                }
            }
        }

        // Restore everything that is no longer blocking
        List<Renderer> toRestore = new List<Renderer>();

        // Candidates are gathered first because Restore removes dictionary entries, and removing
        // while enumerating the dictionary throws.
        foreach (var kvp in fadedRenderers)
        {
            if (!currentlyBlocked.Contains(kvp.Key))
                toRestore.Add(kvp.Key);
        }

        foreach (Renderer r in toRestore)
        {
            Restore(r);
        }
    }

    private void FadeOut(Renderer r, int order)
    {
        FadeData data = new FadeData();
        // The shared materials are kept so Restore can put them back. The per-renderer copies made
        // below replace them until Restore destroys them.
        data.originalMaterials = r.sharedMaterials;

        Material[] mats = new Material[data.originalMaterials.Length];

        for (int i = 0; i < mats.Length; i++)
        {
            // Copies are edited so other renderers sharing the original material stay opaque.
            Material m = new Material(data.originalMaterials[i]);
            SetupTransparent(m, fadedAlpha, order);
            mats[i] = m;
        }

        r.materials = mats;
        fadedRenderers.Add(r, data);
    }

    private void Restore(Renderer r)
    {
        if (!fadedRenderers.TryGetValue(r, out FadeData data))
            return;

        // A renderer destroyed while faded only leaves the map.
        if (r != null)
        {
            // These are the copies assigned in FadeOut. Destroying them keeps each fade cycle from
            // leaving material instances behind.
            foreach (Material m in r.sharedMaterials)
                Destroy(m);
            r.materials = data.originalMaterials;
        }
        // Removal runs even for a destroyed renderer, since the dictionary key is the same object
        // reference.
        fadedRenderers.Remove(r);
    }

    private void SetupTransparent(Material m, float alpha, int order)
    {
        // Force URP material into Transparent mode
        m.SetFloat("_Surface", 1f); // 1 = Transparent
        // Premultiplied blending: source times One plus destination times one minus source alpha.
        m.SetFloat("_Blend", 1f); // premultiplied alpha
        m.SetInt("_SrcBlend", (int)BlendMode.One);
        m.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);

        // Depth writes are off so the faded surface does not hide what lies behind it.
        m.SetInt("_ZWrite", 0);

        m.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
        m.DisableKeyword("_ALPHATEST_ON");
        m.DisableKeyword("_ALPHABLEND_ON");
        m.EnableKeyword("_ALPHAPREMULTIPLY_ON");

        // Faded walls draw after opaque geometry.
        m.renderQueue = (int)RenderQueue.Transparent + order;

        // Materials without _BaseColor keep their own alpha, and only the blend and queue changes
        // apply to them.
        if (m.HasProperty("_BaseColor"))
        {
            Color c = m.GetColor("_BaseColor");
            c.a = alpha;
            m.SetColor("_BaseColor", c);
        }
    }
}
