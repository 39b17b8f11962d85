using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[RequireComponent(typeof(Camera2D))]
#if DEBUG
[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Ever instantiated through the editor.")]
#endif    
internal class DebugCamera : MonoBehaviour
{
    [SerializeField]
    private GUIStyle _baseStyle;

    [SerializeField]
    private WorldPressentation _worldPressentation;
}
