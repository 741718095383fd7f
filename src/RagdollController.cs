using UnityEngine;

/// <summary>
/// Drives the Rigidbodies of its children (the bones): kinematic while the enemy runs, free when
/// it explodes, and back to their start poses when the pool reuses the enemy.
/// </summary>
public class RagdollController : MonoBehaviour
{
    private Rigidbody[] bones;
    private Vector3[] initPositions;
    private Quaternion[] initRotations;

    void Awake()
    {
        bones = GetComponentsInChildren<Rigidbody>(true);
        initPositions = new Vector3[bones.Length];
        initRotations = new Quaternion[bones.Length];
        for (int i = 0; i < bones.Length; i++)
        {
            initPositions[i] = bones[i].transform.localPosition;
            initRotations[i] = bones[i].transform.localRotation;
        }
    }

    public void EnableRagdoll()
    {
        foreach (Rigidbody bone in bones)
        {
            bone.isKinematic = false;
        }
    }

    public void DisableRagdoll()
    {
        foreach (Rigidbody bone in bones)
        {
            bone.isKinematic = true;
        }
    }

    public void ReturnToInitPosition()
    {
        for (int i = 0; i < bones.Length; i++)
        {
            bones[i].velocity = Vector3.zero;
            bones[i].angularVelocity = Vector3.zero;
            bones[i].transform.localPosition = initPositions[i];
            bones[i].transform.localRotation = initRotations[i];
        }
    }

    // push every bone
    public void AddForce(Vector3 force)
    {
        foreach (Rigidbody bone in bones)
        {
            bone.AddForce(force, ForceMode.Impulse);
        }
    }
}
