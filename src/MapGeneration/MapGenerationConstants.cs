using UnityEngine;

namespace MapGeneration
{
    /// <summary>
    /// Constants asset handed from the map director to the generator.
    /// </summary>
    [CreateAssetMenu]
    public class MapGenerationConstants : ScriptableObject
    {
    }
}
