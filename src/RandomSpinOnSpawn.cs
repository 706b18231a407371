/*
 * Gives a spawned rigidbody a random yaw and one torque impulse of spinForce about the normalized
 * torqueAxis; objects without a Rigidbody are left untouched.
 */
using UnityEngine;

public class RandomSpinOnSpawn : MonoBehaviour
{
    private Rigidbody rb;
    public float spinForce = 0.5f;
    public Vector3 torqueAxis = new Vector3(1f, 0f, 0f);

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            transform.rotation = Quaternion.Euler(0.0f, Random.Range(0.0f, 360.0f), 0.0f);
            rb.AddTorque(torqueAxis.normalized * spinForce, ForceMode.Impulse);
        }
    }
}
