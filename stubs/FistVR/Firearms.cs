// Stand-in for the game's FistVR library, not the game: the firearm parts that src/GarlaTro uses,
// with the state the game would move set by the host. Sounds and ejections write one line to the
// console.
using UnityEngine;

namespace FistVR
{
    public enum FirearmAudioEventType { BoltSlideBack, BreachOpen, MagazineOut }

    public class BoltActionRifle : MonoBehaviour
    {
        // Where the player has the bolt handle, and how far back the bolt is (0 forward, 1 rear).
        public BoltActionRifle_Handle.BoltActionHandleState CurBoltHandleState;
        public float BoltLerp;
    }

    public class BoltActionRifle_Handle : MonoBehaviour
    {
        public enum BoltActionHandleState { Forward, Mid, Rear }
    }

    public class FVRFireArmMagazine : MonoBehaviour
    {
        public bool HideAllProxies;

        // The proxy rounds are the magazine's child objects: shown unless HideAllProxies.
        public void UpdateBulletDisplay()
        {
            foreach (var proxy in GetComponentsInChildren<Transform>(true))
                if (proxy != transform) proxy.gameObject.SetActive(!HideAllProxies);
        }
    }

    public class ClosedBoltWeapon : MonoBehaviour
    {
        public ClosedBolt Bolt;

        // Private, as the weapon keeps it; scripts read it by reflection.
#pragma warning disable 0414
        bool m_isHammerCocked;
#pragma warning restore 0414

        public void CockHammer(bool manual) { m_isHammerCocked = true; }

        public void PlayAudioEvent(FirearmAudioEventType type, float pitch = 1f) => Debug.Log($"{name}: sound {type}");
    }

    public class ClosedBolt : MonoBehaviour
    {
        public enum BoltPos { Forward, Rear }

        // The bolt's Z, moved by the hand, between its forward and rear stops.
        public float m_boltZ_current, m_boltZ_forward, m_boltZ_rear;
        public BoltPos CurPos;
    }

    public class RollingBlock : MonoBehaviour
    {
        public enum RollingBlockState { RBI_Idle, RBI_BreachOpen }

        public FVRFireArmChamber Chamber;
        // The block's angle closed (x) and open (y).
        public Vector2 BreachBlockRots;
        public float m_curBreachRot, m_tarBreachRot;
        public RollingBlockState m_state;
        public bool IsBreachOpenForGasOut;

        public void PlayAudioEvent(FirearmAudioEventType type, float pitch = 1f) => Debug.Log($"{name}: sound {type}");

        // The hand holding the weapon, each frame. The stand-in closes an open breech on a
        // touchpad press in the upper half.
        public virtual void UpdateInteraction(FVRViveHand hand)
        {
            if (hand == null || m_state != RollingBlockState.RBI_BreachOpen) return;
            if (!hand.Input.TouchpadDown || hand.Input.TouchpadAxes.y <= 0f) return;
            m_tarBreachRot = BreachBlockRots.x;
            m_state = RollingBlockState.RBI_Idle;
            Chamber.IsAccessible = false;
        }

        // Each frame: the block swings toward its target angle at 360 degrees a second.
        public virtual void FVRUpdate()
        {
            float step = 360f * Time.deltaTime;
            m_curBreachRot += Mathf.Clamp(m_tarBreachRot - m_curBreachRot, -step, step);
        }

        void Update() { FVRUpdate(); }
    }

    public class FVRFireArmChamber : MonoBehaviour
    {
        public bool IsAccessible, IsFull, IsSpent;
        public Transform ProxyRound;
        public MeshFilter ProxyMesh;

        // Throws the round out; the chamber is left empty. The last flag is the caller's and unused here.
        public void EjectRound(Vector3 position, Vector3 velocity, Vector3 angularVelocity, Vector3 origin, Quaternion rotation, bool option)
        {
            Debug.Log($"{name}: ejects a {(IsSpent ? "spent case" : "round")} at {position} moving {velocity}");
            IsFull = false;
            IsSpent = false;
        }
    }

    public class FVRViveHand
    {
        public bool IsInStreamlinedMode;
        public HandInput Input = new HandInput();
    }

    // What the hand's controller reports this frame.
    public class HandInput
    {
        public bool AXButtonDown, TouchpadDown;
        public Vector2 TouchpadAxes;
    }
}
