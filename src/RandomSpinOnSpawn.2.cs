using UnityEngine;

public class RandomSpinOnSpawn : MonoBehaviour
{
    private Rigidbody rb;
    public float spinForce = 0.5f; // Adjust this to make it spin more/less
    public Vector3 torqueAxis = new Vector3(1, 0, 0);

    private void Start()
    {
        rb = GetComponent<Rigidbody>();

        // Without a Rigidbody neither the random heading nor the spin is applied.
        if (rb != null)
        {
            // Apply a random Y rotation for some direction variation
            transform.rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 0);

            // Apply torque so it spins naturally
            rb.AddTorque(torqueAxis.normalized * spinForce, ForceMode.Impulse);
        }
    }
}
