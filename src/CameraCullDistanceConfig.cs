/*
 * Applies per-layer cull distances to the Camera on the same GameObject when it starts. For each
 * configured entry, the entry's distance is written to every layer index set in its mask, and any
 * layers it shares with earlier entries trigger a warning.
 */
using UnityEngine;

public class CameraCullDistanceConfig : MonoBehaviour
{
    [SerializeField] LayerCullDistance[] layerCullDistances;

    private void Start()
    {

        SetCullDistances();

    }

    public void SetCullDistances()
    {
        // With no entries serialized, the camera's distances stay untouched.
        if(layerCullDistances == null)
        {
            return;
        }

        var camera = GetComponent<Camera>();
        int bitMask = 0;
        var distances = camera.layerCullDistances;
        foreach(var layerCullDistance in layerCullDistances)
        {
            var layerMask = layerCullDistance.Layer;
            int mask = layerMask.value;
            // An overlap only warns; the loop below still overwrites those layers, so the later
            // entry wins.
            if((mask & bitMask) != 0)
            {
                Debug.LogWarning(name + "'s CameraCullDistanceConfig component has redundant distances.");
            }
            // Walks all 32 layer bits; mask 5 (binary 101) sets distances at indices 0 and 2.
            for (int i = 0, bit = 1; i < 32; i++)
            {
                if((mask & bit) != 0)
                {
                    distances[i] = layerCullDistance.Distance;
                }
                bit *= 2;
            }
            bitMask |= layerMask;
           
        }
        // The array is written back because changes to it take effect only when it is assigned to
        // the camera.
        camera.layerCullDistances = distances;
    }
    [System.Serializable]
    public class LayerCullDistance
    {
        [SerializeField] LayerMask layerMask;
        [SerializeField] float distance;

        public LayerMask Layer { get { return layerMask; } }
        public float Distance { get { return distance; } }



    }
}
