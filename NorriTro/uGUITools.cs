/*
 * An empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;

namespace NorriTro
{
    public class uGUITools : MonoBehaviour
    {
    }
}
