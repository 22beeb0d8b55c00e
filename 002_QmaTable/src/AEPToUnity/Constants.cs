/*
 * Shared frame-rate constant: 30 frames per second, as a float.
 */
using UnityEngine;

namespace AEPToUnity
{
    public class Constants
    {
        public const float FPS = 30.0f;
    }
}
