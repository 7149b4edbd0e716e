/*
 * Plays the assigned AudioAsset on the assigned source each time the T key is pressed, for trying
 * out sounds in play mode.
 */
using UnityEngine;

public class AudioTest : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioAsset audioAsset;

    void Start()
    {
        
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            audioSource.Play(audioAsset);
        }
    }
}
