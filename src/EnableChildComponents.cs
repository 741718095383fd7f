/*
 * Holds a serialized flag and, whenever the property is set, applies it to the enabled state of
 * each listed behaviour.
 */
using UnityEngine;

public class EnableChildComponents : MonoBehaviour {

    [SerializeField]
    bool componentsEnabled;
    public bool ComponentsEnabled
    {
        get
        {
            return componentsEnabled; 
        }
        set
        {
            componentsEnabled = value;
            if (componentArray == null) return;
            foreach (MonoBehaviour c in componentArray)
            {
                // Destroyed or empty entries test false and are skipped.
                if (c) c.enabled = componentsEnabled;
            }
        }
    }

    [SerializeField]
    MonoBehaviour[] componentArray;

}
