using UnityEngine;
using FistVR;

namespace GarlaTro.Rifle
{
        /// <summary>
        /// Rolling block whose breech opens without throwing out the round. The round's proxy
        /// slides rearward with the block, and only a spent case falls free when the chamber is
        /// tipped.
        /// </summary>
        public class RollingBlockModded : RollingBlock
        {
            [Tooltip("Optional. Its forward is the direction the round extracts along. Empty = the chamber's rearward axis.")]
            public Transform ExtractAxis;

            [Header("Extraction")]
            [Tooltip("How far (m) the round slides rearward out of the chamber when the breech opens.")]
            public float ExtractDistance = 0.01f;

            [Header("Tipping (spent cases only)")]
            public bool GravityEject = true;
            [Tooltip("How far (degrees) the chamber's rear must point below horizontal before a spent case slides out.")]
            public float GravityEjectMinTilt = 30f;
            [Tooltip("Extra distance (m) beyond the case's own length before it is released. The case length is measured from its mesh.")]
            public float GravityEjectClearance = 0.005f;

            // True while the chambered round is drawn out of the chamber by the open breech.
            bool m_extracted;

            // Extra metres the case has dropped past `ExtractDistance` while the breech is open with the
            // chamber tilted spent-end-down. Travels back to zero when the breech closes.
            float m_extra;

            // The case's own rearward slide velocity (m/s). It stays at zero until the chamber is tipped
            // past `GravityEjectMinTilt`, then accumulates from there.
            float m_slideSpeed;

            // How far the block has swung open (0 = block closed, 1 = block open).
            float BlockProgress()
            {
                // With no swing range the angle carries no information, so the breech state alone
                // gives 0 or 1.
                if (Mathf.Approximately(BreachBlockRots.x, BreachBlockRots.y))
                    return m_state == RollingBlockState.RBI_BreachOpen ? 1f : 0f;
                return Mathf.Clamp01(Mathf.InverseLerp(BreachBlockRots.x, BreachBlockRots.y, m_curBreachRot));
            }

            // Direction the case slides out of the chamber in world space -- away from the breech face.
            Vector3 ExtractDir()
            {
                if (ExtractAxis != null) return ExtractAxis.forward;
                return -Chamber.transform.forward;
            }

            // --- extraction edge: manual breech open ---
            public override void UpdateInteraction(FVRViveHand hand)
            {
                if (hand != null && m_state == RollingBlockState.RBI_Idle)
                {
                    bool wantsOpen;
                    // Streamlined mode opens on the AX button. Otherwise it opens on a touchpad
                    // press in the lower half, centre included (y <= 0).
                    if (hand.IsInStreamlinedMode) wantsOpen = hand.Input.AXButtonDown;
                    else wantsOpen = hand.Input.TouchpadDown && hand.Input.TouchpadAxes.y <= 0;

                    if (wantsOpen) OpenBreachModded();
                }
                // The base interaction still runs every frame, whether or not the breech was
                // opened here.
                base.UpdateInteraction(hand);
            }

            // Opens the breech without ejecting the chambered round.
            void OpenBreachModded()
            {
                m_tarBreachRot = BreachBlockRots.y;
                PlayAudioEvent(FirearmAudioEventType.BreachOpen);
                m_state = RollingBlockState.RBI_BreachOpen;
                Chamber.IsAccessible = true;

                // Start evaluating extraction from this moment. A round is only extracted while the
                // breech is open; closing it puts the round back. (With no loaded round this is
                // false immediately, so nothing happens on an empty gun.)
                m_extracted = Chamber.IsFull;
                m_extra = 0f;
                m_slideSpeed = 0f;
            }

        // --- per-frame: drive the round and report the open state to gas-out ---
        public override void FVRUpdate()
        {
            base.FVRUpdate();
            UpdateExtraction();
            // Gas-out sees the breech as open only when it does not hold a spent case.
            IsBreachOpenForGasOut = (m_state == RollingBlockState.RBI_BreachOpen)
                                    && !(Chamber != null && Chamber.IsFull && Chamber.IsSpent);
        }

        // Slides the round rearward by the block's open fraction (0..1) * ExtractDistance along
        // ExtractDir, and snaps it back when the breech closes.
        void UpdateExtraction()
        {
            // Without a proxy transform there is nothing to move.
            if (Chamber == null || Chamber.ProxyRound == null) return;

            bool open = m_state == RollingBlockState.RBI_BreachOpen;

            // Nothing loaded: drop any stale offset.
            if (!Chamber.IsFull)
            {
                m_extracted = false;
                m_extra = 0f;
                m_slideSpeed = 0f;
                return;
            }

            // This also catches a round loaded while the breech was already open, which
            // OpenBreachModded could not see.
            if (!m_extracted)
            {
                if (!open) return;       // loaded and closed -- nothing to do
                m_extracted = true;      // breech opened: the round goes back
                m_extra = 0f;
                m_slideSpeed = 0f;
            }

            // For example, with the block half open (0.5), ExtractDistance 0.01 and no extra drop,
            // the round sits 0.005 m back.
            float open01 = BlockProgress();
            Vector3 dir = ExtractDir().normalized;

            // Closing. Carry the round back in and reset it once the block is shut.
            if (!open)
            {
                m_slideSpeed = 0f;
                // Within 0.001 of the swing counts as shut.
                if (open01 <= 0.001f)
                {
                    ResetProxy();
                    m_extracted = false;
                    m_extra = 0f;
                }
                else ApplyProxy(dir, (ExtractDistance + m_extra) * open01);
                return;
            }

            // Open. While the chamber is tipped, gravity drags the case on out past the mouth.
            if (GravityEject && Chamber.IsSpent && open01 >= 0.95f)
            {
                // How much of gravity acts along the barrel axis. `sin(tilt)` is the threshold.
                float along = Vector3.Dot(dir, Physics.gravity);
                // The threshold is clamped to 1..89 degrees. With 30 degrees, sin is 0.5, and the
                // dot product below is the sine of the rear's angle below horizontal.
                float steep = Mathf.Sin(Mathf.Clamp(GravityEjectMinTilt, 1f, 89f) * Mathf.Deg2Rad);
                bool tipped = Vector3.Dot(dir, Physics.gravity.normalized) >= steep;

                // Held in place until tilted past the threshold, after which it falls.
                // Once sliding it keeps going until its speed drops to zero or it is released.
                if (tipped || m_slideSpeed > 0f)
                {
                    // Speed never goes negative. Tilting back up slows the case, then holds it
                    // where it stopped until tipped again.
                    m_slideSpeed = Mathf.Max(0f, m_slideSpeed + along * Time.deltaTime);
                    m_extra += m_slideSpeed * Time.deltaTime;
                    // For example, a 0.06 m case with 0.005 clearance is released once
                    // ExtractDistance plus the drop reaches 0.065 m.
                    if (ExtractDistance + m_extra >= ClearDistance())
                    {
                        ReleaseCase(dir);
                        // ApplyProxy is skipped here because the proxy has already been reset.
                        return;
                    }
                }
            }

            ApplyProxy(dir, (ExtractDistance + m_extra) * open01);
        }

        void ApplyProxy(Vector3 dir, float offset)
        {
            // Moves in world space along dir. Rotation is pinned to the chamber so the round never
            // turns while sliding.
            Chamber.ProxyRound.position = Chamber.transform.position + dir * offset;
            Chamber.ProxyRound.rotation = Chamber.transform.rotation;
        }

        void ResetProxy()
        {
            // Local zero is the seated position inside the chamber.
            Chamber.ProxyRound.localPosition = Vector3.zero;
            Chamber.ProxyRound.localEulerAngles = Vector3.zero;
        }

        // How far along the case must travel before it is clear of the mouth. Measured from the
        // case mesh's own longest axis.
        float ClearDistance()
        {
            // 5 cm is used when there is no mesh to measure.
            float length = 0.05f;
            if (Chamber.ProxyMesh != null && Chamber.ProxyMesh.sharedMesh != null)
            {
                Vector3 s = Chamber.ProxyMesh.sharedMesh.bounds.size;
                Vector3 sc = Chamber.ProxyRound.lossyScale;
                // Takes the longest scaled bound, whichever axis the mesh was modelled along.
                length = Mathf.Max(s.x * Mathf.Abs(sc.x), s.y * Mathf.Abs(sc.y), s.z * Mathf.Abs(sc.z));
            }
            return length + GravityEjectClearance;
        }

        // Hand the spent case to the chamber's own ejection at its current slide position and speed.
        void ReleaseCase(Vector3 dir)
        {
            Vector3 where = Chamber.transform.position + dir * (ExtractDistance + m_extra);
            Quaternion rot = Chamber.transform.rotation;
            Vector3 vel = dir * m_slideSpeed;

            // The case leaves from the point it was drawn to, moving at its slide speed along dir,
            // with no spin.
            Chamber.EjectRound(where, vel, Vector3.zero, where, rot, false);

            // Cleared so that a round loaded later starts seated, with no leftover drop or speed.
            ResetProxy();
            m_extracted = false;
            m_extra = 0f;
            m_slideSpeed = 0f;
            PlayAudioEvent(FirearmAudioEventType.MagazineOut);
        }
        }
}
