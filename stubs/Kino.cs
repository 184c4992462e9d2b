// Stand-in for Keijiro's Kino Fog image effect: holds its settings, draws nothing.
using UnityEngine;

namespace Kino
{
    public class Fog : MonoBehaviour
    {
        public float startDistance = 1f;
    }
}
