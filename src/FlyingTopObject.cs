/*
 * Saves the object's local pose in Awake, lets Destroy free its rigidbody and throw it with a
 * random impulse scaled by a direction's z, and lets Reset restore that pose with constraints
 * given by the caller.
 */
using UnityEngine;

public class FlyingTopObject : MonoBehaviour 
{
    /// <summary>
    /// Stored as local values, so Reset puts the piece back relative to its parent.
    /// </summary>
    private Vector3 originalPosition;
    private Quaternion originalQuaternion;

    private void Awake()
    {
        originalPosition = transform.localPosition;
        originalQuaternion = transform.localRotation;
    }
	
    // implement a controlled destroy
    public void Destroy(Vector3 enemyDir)
    {
        transform.Rotate(Vector3.up, 0, Space.Self);
        GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().useGravity = true;
        GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
        // With enemyDir.z = -20, forward impulse lies between 6 and 20, upward between 10 and 17;
        // the world-space point's x offset makes it spin.
        GetComponent<Rigidbody>().AddForceAtPosition(new Vector3(Random.Range(-10f, 10f),
                                                                Random.Range(10f, 17f),
                                                                Random.Range(-enemyDir.z * 0.3f, -enemyDir.z * 1.0f)),
                                                                new Vector3(Random.Range(-20, 20), 0, 0), ForceMode.Impulse);
    }

    // reset the object
    public void Reset(RigidbodyConstraints originalConstraints)
    {
        Rigidbody rb = this.GetComponent<Rigidbody>();
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        // The caller passes the constraints because Destroy cleared them to None.
        rb.constraints = originalConstraints;

        GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
        transform.localRotation = originalQuaternion;
        transform.localPosition = originalPosition;
        // Gravity and physics are turned off last so the restored piece stays where it was placed.
        rb.useGravity = false;
        rb.isKinematic = true;
    }
}
