/*
 * Declares an empty MonoBehaviour component with no fields or behaviour.
 */
using UnityEngine;

namespace Solitaire.Global.View
{
    public class DontDestroyObject : MonoBehaviour
    {
    }
}
