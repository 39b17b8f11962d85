/*
 * Each call to RotateIndicator turns the object about z by the speed times the frame time. It
 * compares the z angle before and after, each passed through Utility.Cycle with bounds -90 and 90,
 * to decide when to play a sound.
 */
using UnityEngine;

[AddComponentMenu("iMagicka/GUI/Rotating indicator")]
public class GuiRotationIndicator : MonoBehaviour
{
    [SerializeField]
    private SoundClip _rotationSound;

    [SerializeField]
    private float _rotationSpeed = 90;

    public void RotateIndicator()
    {
        Vector3 rotation = transform.rotation.eulerAngles;
        
        float last = Utility.Cycle(rotation.z, -90, 90);

        rotation.z += _rotationSpeed * Time.deltaTime;
        transform.rotation = Quaternion.Euler(rotation);
        
        float current = Utility.Cycle(transform.rotation.eulerAngles.z, -90, 90);
        
        // A drop in the cycled angle while spinning positively, or a rise while spinning
        // negatively, means it jumped back across its range, and only then does the sound play.
        if ((_rotationSpeed > 0 && current < last) || (_rotationSpeed < 0 && current > last))
        {
            if (_rotationSound != null)
            {
                Services.SoundManager.CreateSound(_rotationSound, true);
            }
        }
    }
}
