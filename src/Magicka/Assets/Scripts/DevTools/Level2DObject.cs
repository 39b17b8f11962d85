using System.Diagnostics.CodeAnalysis;
using UnityEngine;

[ExecuteInEditMode]
#if DEBUG
[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Used outside the .NET Framework")]
#endif    
public class Level2DObject : MonoBehaviour
{
}
