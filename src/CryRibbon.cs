using System.Collections.Generic;
using UnityEngine;

// A ribbon that trails its object. Its points age on CryEditClock, so the trail fades in the editor
// as well as in play; drawing it is the engine's part.
[ExecuteAlways]
public class CryRibbon : MonoBehaviour
{
    // Seconds a point lives before it is dropped.
    public float Lifetime = 0.5f;

    // When each live point was taken, oldest first.
    readonly Queue<float> m_pointTimes = new Queue<float>();
    Vector3 m_lastPoint;
    int m_lastFrame = -1;

    // Still has live points, so a spawner holding this ribbon is not finished yet.
    public bool IsBusy => m_pointTimes.Count > 0;

    void OnEnable()
    {
        // The trail starts where the object is now.
        m_lastPoint = transform.position;
    }

    void Update()
    {
        // One step per clock frame: the editor can call Update more often than the clock counts.
        if (CryEditClock.Frame == m_lastFrame) return;
        m_lastFrame = CryEditClock.Frame;
        float now = CryEditClock.Now;

        while (m_pointTimes.Count > 0 && now - m_pointTimes.Peek() > Lifetime) m_pointTimes.Dequeue();

        // A new point only where the object has moved since the last one.
        if (transform.position != m_lastPoint)
        {
            m_lastPoint = transform.position;
            m_pointTimes.Enqueue(now);
        }
    }
}
