/*
 * Connects a drivable vehicle to the H3MP multiplayer mod entirely through reflection, so it
 * builds and runs whether or not that mod is loaded. Poll runs at most once per frame: it finds
 * the mod's types, checks that a session exists, and installs WriteState and ReadState as the
 * tracked item's update callbacks. It then decides ownership by comparing the item's controller
 * with the local ID, and asks for control when the local player starts driving. On peers that
 * don't own the vehicle, received poses go into a motion interpolator, and Update and LateUpdate
 * copy its result onto the transform. Unbind puts back the saved callbacks when the binding
 * changes or the component is destroyed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace PrineRen
{
    /// <summary>
    /// A negative execution order makes Unity run this component's Update and LateUpdate before
    /// components with the default order of zero.
    /// </summary>
    [DefaultExecutionOrder(-11000)]
    public sealed class Fiat131H3MPBridge : MonoBehaviour
    {
        private Fiat131EasyDrive drive;
        private Type trackedType;
        private FieldInfo managerField, idField, itemField, bytesField;
        private FieldInfo objectField, writeField, readField, activeControlField;
        private PropertyInfo controllerProperty;
        private MethodInfo takeControl;
        private Component tracked;
        private object item;
        /// <summary>
        /// remote means this peer is not the controller; session means the H3MP manager object
        /// existed at the last poll; failed stays set once true and turns the adapter off; wasHeld
        /// is the local interaction state from the previous poll.
        /// </summary>
        private bool remote, session, failed, warned, wasHeld;
        /// <summary>
        /// All four are unscaled-time seconds: probeAt throttles discovery, receivedAt marks the
        /// last decoded state, leaseUntil keeps the occupied flag alive for a while after driving,
        /// and requestAt throttles control requests.
        /// </summary>
        private float probeAt, receivedAt, leaseUntil, requestAt;
        private object previousObject;
        /// <summary>
        /// The previous delegates and previousObject hold what the tracked item had before binding,
        /// so Unbind can put them back.
        /// </summary>
        private Delegate writer, reader, previousWriter, previousReader;
        private Fiat131NetworkState latest;
        private readonly Fiat131RemoteMotion motion = new Fiat131RemoteMotion();
        private FieldInfo positionField, rotationField, parentField;
        /// <summary>
        /// polledFrame limits Poll to once per frame; renderedFrame lets LateUpdate reapply only a
        /// pose computed in the same frame.
        /// </summary>
        private int renderedFrame = -1, polledFrame = -1;
        private float nextGapWarning;
        private Vector3 renderedPosition;
        private Quaternion renderedRotation;

        /// <summary>
        /// Registry used by FindTracked; Initialize adds entries and OnDestroy removes them.
        /// </summary>
        private static readonly List<Fiat131H3MPBridge> live = new List<Fiat131H3MPBridge>();
        public int NetworkTrackedID
        {
            // Reads the item's trackedID field by reflection on each call; unbound bridges report
            // -1.
            get { return item == null ? -1 : (int)item.GetType().GetField("trackedID").GetValue(item); }
        }
        /// <summary>
        /// Linear search that returns the first match; a search for -1 can return any unbound
        /// bridge.
        /// </summary>
        public static Fiat131H3MPBridge FindTracked(int id)
        {
            foreach (Fiat131H3MPBridge bridge in live)
                if (bridge != null && bridge.NetworkTrackedID == id) return bridge;
            return null;
        }
        /// <summary>
        /// Polls first so the flag reflects this frame's ownership.
        /// </summary>
        public bool Remote { get { Poll(); return remote; } }

        /// <summary>
        /// Must be called before Poll can do anything, because Poll returns early while drive is
        /// null.
        /// </summary>
        public void Initialize(Fiat131EasyDrive owner)
        {
            drive = owner;
            if (!live.Contains(this)) live.Add(this);
        }
        private void Warn(string message)
        {
            // Only the first warning per bridge is logged; later messages are dropped.
            if (warned) return;
            warned = true;
            Debug.LogWarning("[FIAT131 H3MP] " + message, this);
        }
        private bool Discover()
        {
            // If no assembly is named H3MP, this returns false without setting failed, so Poll
            // retries one second later.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (a.GetName().Name != "H3MP") continue;
                Type mod = a.GetType("H3MP.Mod"), game = a.GetType("H3MP.GameManager"),
                     data = a.GetType("H3MP.Tracking.TrackedItemData");
                trackedType = a.GetType("H3MP.Tracking.TrackedItem");
                if (mod == null || game == null || trackedType == null || data == null)
                {
                    failed = true; Warn("Unsupported H3MP types."); return false;
                }
                managerField = mod.GetField("managerObject");
                idField = game.GetField("ID");
                itemField = trackedType.GetField("itemData");
                objectField = trackedType.GetField("dataObject");
                writeField = trackedType.GetField("updateFunc");
                readField = trackedType.GetField("updateGivenFunc");
                positionField = data.GetField("position"); rotationField = data.GetField("rotation");
                parentField = data.GetField("parent");
                bytesField = data.GetField("data");
                controllerProperty = data.GetProperty("controller");
                // underActiveControl and the pose fields are optional: they are left out of the
                // failed check and tested for null wherever they are used.
                activeControlField = data.GetField("underActiveControl");
                takeControl = data.GetMethod("TakeControlRecursive");
                failed = managerField == null || idField == null || itemField == null ||
                         objectField == null || writeField == null || readField == null ||
                         bytesField == null || controllerProperty == null || takeControl == null;
                if (failed) Warn("Unsupported H3MP API; multiplayer driving disabled for this vehicle.");
                return !failed;
            }
            return false;
        }
        public void Poll()
        {
            if (drive == null || !drive.NetworkReady || polledFrame == Time.frameCount) return;
            polledFrame = Time.frameCount;
            try
            {
                // While the mod has not been found, discovery runs at most once per second of
                // unscaled time.
                if (managerField == null && !failed && Time.unscaledTime >= probeAt)
                {
                    probeAt = Time.unscaledTime + 1f;
                    Discover();
                }
                // A null manager object means there is no session. When a session ends, the bridge
                // unbinds, returns authority with the disconnect flag, and forgets the last state.
                if (managerField == null || (managerField.GetValue(null) as GameObject) == null)
                {
                    if (session) { Unbind(); SetRemote(false, true); latest = null; }
                    session = false; return;
                }
                session = true; Fiat131H3MPSeats.Ensure();
                // If the adapter is disabled during a session, the vehicle is marked remote, so
                // this peer never claims authority.
                if (failed) { SetRemote(true, false); return; }
                Component foundTracked = GetComponent(trackedType);
                if (foundTracked == null) { Unbind(); SetRemote(true, false); return; }
                object candidate = itemField.GetValue(foundTracked);
                if (candidate == null) { SetRemote(true, false); return; }
                // Rebinds whenever the tracked component or its item data object has been
                // replaced.
                if (tracked != foundTracked || !ReferenceEquals(item, candidate))
                {
                    Unbind(); tracked = foundTracked; item = candidate;
                    previousWriter = writeField.GetValue(tracked) as Delegate;
                    previousReader = readField.GetValue(tracked) as Delegate;
                    previousObject = objectField.GetValue(tracked);
                    // If another adapter's callbacks are present, failed is set so the bridge
                    // never binds.
                    if (previousWriter != null || previousReader != null)
                    {
                        failed = true;
                        Warn("Another item-state adapter is already registered; refusing to overwrite it.");
                        SetRemote(true, false); return;
                    }
                    // CreateDelegate binds the private methods to this instance and throws if the
                    // field types don't match their signatures; the catch below handles that.
                    writer = Delegate.CreateDelegate(writeField.FieldType, this,
                        GetType().GetMethod("WriteState", BindingFlags.Instance | BindingFlags.NonPublic));
                    reader = Delegate.CreateDelegate(readField.FieldType, this,
                        GetType().GetMethod("ReadState", BindingFlags.Instance | BindingFlags.NonPublic));
                    objectField.SetValue(tracked, this); writeField.SetValue(tracked, writer); readField.SetValue(tracked, reader);
                    byte[] initial = bytesField.GetValue(item) as byte[];
                    // Applies any state already on the item, so a vehicle picked up mid-session
                    // starts from the existing state.
                    if (initial != null && initial.Length > 0) ReadState(initial);
                }
                bool mineNow = (int)controllerProperty.GetValue(item, null) == (int)idField.GetValue(null);
                bool drivingNow = drive.NetworkLocalInteraction;
                // While this peer both owns and drives the vehicle, the lease keeps being extended
                // to two seconds ahead.
                if (mineNow && drivingNow) leaseUntil = Time.unscaledTime + 2f;
                // A control request fires only on the poll where local interaction begins and at
                // most once per second. It also needs the last known state to show no occupant, or
                // to be more than three seconds old; for example, a state received 4 s ago is
                // stale even if it says occupied.
                if (!mineNow && drivingNow && !wasHeld && latest != null && Time.unscaledTime >= requestAt)
                    if (!latest.occupied || Time.unscaledTime - receivedAt > 3f)
                    {
                        requestAt = Time.unscaledTime + 1f;
                        // TakeControlRecursive gets a single null argument, and ownership is read
                        // again straight after because it may change at once.
                        takeControl.Invoke(item, new object[] { null });
                        mineNow = (int)controllerProperty.GetValue(item, null) == (int)idField.GetValue(null);
                        if (mineNow) leaseUntil = Time.unscaledTime + 2f;
                    }
                wasHeld = drivingNow;
                SetRemote(!mineNow, false);
                drive.NetworkPhysicsMode(!remote);
            }
            catch (Exception e)
            {
                // Any reflection or cast error turns the adapter off for good; during a session
                // the vehicle falls back to remote.
                failed = true;
                Warn("Adapter disabled: " + e.GetType().Name + ". Multiplayer physics paused.");
                if (session) SetRemote(true, false);
            }
        }
        private void SetRemote(bool value, bool disconnect)
        {
            // Does nothing unless the value changes or a disconnect is forced. Every change clears
            // the interpolator, so samples from the old role are never blended in.
            if (remote == value && !disconnect) return;
            motion.Reset(); remote = value;
            drive.NetworkAuthority(!remote, latest, disconnect);
        }
        /// <summary>
        /// Invoked through the item's update field. It returns false without touching the payload
        /// unless this peer is the controller.
        /// </summary>
        private bool WriteState()
        {
            if (drive == null || !drive.NetworkReady || item == null) return false;
            if ((int)controllerProperty.GetValue(item, null) != (int)idField.GetValue(null)) return false;
            // Occupied stays true during the lease, so a gap in interaction shorter than two
            // seconds still reports the vehicle as driven.
            latest = drive.NetworkCapture(Time.unscaledTime < leaseUntil || drive.NetworkLocalInteraction);
            if (activeControlField != null && latest.occupied) activeControlField.SetValue(item, true);
            bytesField.SetValue(item, latest.Encode());
            return true;
        }
        /// <summary>
        /// Called through the item's update field and by Poll with the initial bytes. Decoding
        /// checks the payload against the vehicle's layout and pose count.
        /// </summary>
        private bool ReadState(byte[] bytes)
        {
            Fiat131NetworkState incoming;
            if (drive == null || !drive.NetworkReady ||
                !Fiat131NetworkState.TryDecode(bytes, drive.NetworkLayout, drive.NetworkPoseCount, out incoming))
            {
                Warn("Vehicle state version/layout mismatch or invalid payload; use the same vehicle build on all peers.");
                return false;
            }
            float now = Time.unscaledTime;
            // Warns about late updates only for a remote vehicle moving faster than 2, and at most
            // once every five seconds; a state arriving 0.8 s after the last one at speed 5 logs
            // 0.80 s.
            if (remote && latest != null && latest.speed > 2f && now - receivedAt > 0.5f && now >= nextGapWarning)
            {
                nextGapWarning = now + 5f;
                Debug.LogWarning("[FIAT131 H3MP] Vehicle state gap: " +
                    (now - receivedAt).ToString("F2") + "s; check owner frame rate / connection.", this);
            }
            latest = incoming; receivedAt = now;
            // Interpolation samples come from the item's own position and rotation fields, not
            // from the payload, and only while the item has no parent and is controlled by another
            // peer.
            if (item != null && positionField != null && rotationField != null && parentField != null &&
                (int)parentField.GetValue(item) == -1 &&
                (int)controllerProperty.GetValue(item, null) != (int)idField.GetValue(null))
                motion.Push((Vector3)positionField.GetValue(item), (Quaternion)rotationField.GetValue(item),
                            incoming.velocity, now);
            bytesField.SetValue(item, bytes);
            // The owner ignores incoming states so its own simulation is not overwritten.
            if ((int)controllerProperty.GetValue(item, null) != (int)idField.GetValue(null))
                drive.NetworkReceive(incoming);
            return true;
        }
        private void Update()
        {
            Poll();
            if (!remote || !session || failed || item == null || !motion.Ready || parentField == null) return;
            // A parented item clears the interpolator and leaves the transform unchanged here.
            if ((int)parentField.GetValue(item) != -1) { motion.Reset(); return; }
            renderedPosition = motion.Position(Time.unscaledTime);
            renderedRotation = motion.Rotation(Time.unscaledTime);
            renderedFrame = Time.frameCount;
            ApplyRenderedPose();
        }
        private void ApplyRenderedPose()
        {
            transform.position = renderedPosition;
            transform.rotation = renderedRotation;
        }
        private void LateUpdate()
        {
            // Reapplies this frame's interpolated pose, replacing any change made to the transform
            // between Update and LateUpdate.
            if (remote && session && !failed && item != null && motion.Ready && renderedFrame == Time.frameCount &&
                parentField != null && (int)parentField.GetValue(item) == -1)
                ApplyRenderedPose();
        }
        private void Unbind()
        {
            if (tracked != null)
            {
                // Each field is restored only if it still holds this bridge's value, so anything
                // installed after binding is left alone.
                if (ReferenceEquals(writeField.GetValue(tracked), writer)) writeField.SetValue(tracked, previousWriter);
                if (ReferenceEquals(readField.GetValue(tracked), reader)) readField.SetValue(tracked, previousReader);
                if (ReferenceEquals(objectField.GetValue(tracked), this)) objectField.SetValue(tracked, previousObject);
            }
            // Clearing item makes NetworkTrackedID report -1 until the next bind.
            motion.Reset(); tracked = null; item = null; writer = previousWriter = null; reader = previousReader = null; previousObject = null;
        }
        private void OnDestroy()
        {
            live.Remove(this);
            Unbind();
        }
    }
}
