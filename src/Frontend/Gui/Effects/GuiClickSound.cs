/*
 * Plays the serialized clip through the shared sound manager each time the object receives a
 * click.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/GUI/Click sound")]
public class GuiClickSound : MonoBehaviour
{
    [SerializeField]
    private SoundClip _clip;

    void OnClick()
    {
		Services.SoundManager.CreateSound(_clip, true);
    }
}
