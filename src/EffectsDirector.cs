/*
 * Creates effects by instantiating a prefab, and disposes of them by detaching and then destroying
 * them.
 */
using UnityEngine;

public class EffectsDirector : MonoBehaviour
{
    public Effect GetEffectInstance(Effect prefab)
    {
        return Instantiate(prefab);
    }

    public void CacheEffect(Effect effect)
    {
        effect.mTransform.SetParent(null);

        Destroy(effect.gameObject);
    }
}
