/*
 * Every 0.1 s of unscaled time, FixedUpdate rebuilds two collider sets and turns off physics
 * contact between them. The car set holds the car's own active non-trigger colliders. The player
 * set holds the local player body and the H3MP remote bodies found by reflection. It also takes in
 * carried items: items held while seated in this car, quickbelt items, and remote tracked items
 * that pass the Fiat131H3MPSeats checks. Every car/player pair it ignores is recorded in
 * `changed`, and a recorded pair gets its collision back once either side leaves the sets or
 * becomes inactive, or when the component is disabled.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FistVR;
using UnityEngine;

namespace PrineRen
{
    /// <summary>
    /// Keeps the car's colliders from colliding with the local and remote player bodies
    /// and with the items those players carry.
    /// </summary>
    public sealed class Fiat131PlayerCollisionFilter : MonoBehaviour
    {
        /// <summary>
        /// Equality and hashing use the instance IDs captured at construction, not the Collider
        /// references. A pair therefore stays findable in `changed` after its colliders are
        /// destroyed. Example hash: carID 2 and playerID 5 give (2*397)^5 = 794^5 = 799.
        /// </summary>
        private struct Pair : IEquatable<Pair>
        {
            public Collider car, player;
            private int carID, playerID;

            public Pair(Collider carCollider, Collider playerCollider)
            {
                car = carCollider;
                player = playerCollider;
                carID = carCollider.GetInstanceID();
                playerID = playerCollider.GetInstanceID();
            }

            public bool Equals(Pair p) => carID == p.carID && playerID == p.playerID;
            public override bool Equals(object o) => o is Pair && Equals((Pair)o);
            public override int GetHashCode() => unchecked(carID * 397 ^ playerID);
        }

        /// <summary>
        /// `values` is the collider snapshot for one root, `expires` is when it must be rebuilt,
        /// and `seen` is the last time anything asked for it, which drives pruning.
        /// </summary>
        private sealed class Cache
        {
            public Collider[] values;
            public float expires, seen;
        }

        /// <summary>
        /// All of these are compared against Time.unscaledTime, so pausing or slowing game time
        /// does not stretch the intervals.
        /// </summary>
        private float nextCachePrune, nextDiscovery;
        /// <summary>
        /// Static, so every filter instance shares one remote-body search; within 0.5 s the array
        /// found by one car serves the others.
        /// </summary>
        private static float nextRemoteBodies;
        private Type remoteBodyType;
        private float nextScan, nextTrackedScan;
        private Type trackedItemType;
        private FieldInfo itemDataField, activeField, physicalField, trackedIDField;
        private PropertyInfo controllerProperty;
        private bool warned;

        /// <summary>
        /// Pairs this filter has currently set to ignore collision; it is the only record used to
        /// restore them.
        /// </summary>
        private readonly HashSet<Pair> changed = new HashSet<Pair>();
        private readonly List<Pair> removed = new List<Pair>();
        private readonly HashSet<Collider> cars = new HashSet<Collider>();
        /// <summary>
        /// Per-scan guard so an item reached by several routes (a hand, a slot, H3MP tracking) is
        /// processed once.
        /// </summary>
        private readonly HashSet<FVRPhysicalObject> scannedItems = new HashSet<FVRPhysicalObject>();
        private readonly Dictionary<Component, Cache> colliderCache = new Dictionary<Component, Cache>();
        private readonly List<Component> staleCache = new List<Component>();
        private readonly HashSet<Collider> players = new HashSet<Collider>();
        private UnityEngine.Object[] trackedItems = new UnityEngine.Object[0];

        // Remote H3MP bodies are shared by all cars.
        private static UnityEngine.Object[] remoteBodies = new UnityEngine.Object[0];

        /// <summary>
        /// Lists non-trigger colliders under root, inactive ones included, and rebuilds each root's
        /// list at most once per second. With bodyOnly, colliders under an FVRPhysicalObject are
        /// left out, so items attached to a body are not counted as body parts. Callers filter with
        /// Active because the cached list can hold disabled colliders.
        /// </summary>
        private Collider[] Colliders(Component root, bool bodyOnly)
        {
            Cache cacheEntry;
            if (!colliderCache.TryGetValue(root, out cacheEntry)) { cacheEntry = new Cache(); colliderCache.Add(root, cacheEntry); }
            if (cacheEntry.values == null || Time.unscaledTime >= cacheEntry.expires)
            {
                var list = new List<Collider>();
                foreach (var x in root.GetComponentsInChildren<Collider>(true))
                    if (x != null && !x.isTrigger && (!bodyOnly || x.GetComponentInParent<FVRPhysicalObject>() == null)) list.Add(x);
                cacheEntry.values = list.ToArray();
                cacheEntry.expires = Time.unscaledTime + 1f;
            }
            // Refreshed even on a cache hit, so pruning drops only roots that no scan has asked
            // for in the last 2 s.
            cacheEntry.seen = Time.unscaledTime;
            return cacheEntry.values;
        }

        private static bool Active(Collider c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        private void AddItem(FVRPhysicalObject item)
        {
            // Skips items that are part of this car, and items already added in this scan
            // (HashSet.Add returns false on a duplicate).
            if (item == null || item.transform.IsChildOf(transform) || !scannedItems.Add(item)) return;
            // Item colliders that sit under the car are excluded as well, so the car never ignores
            // itself.
            foreach (var c in Colliders(item, false))
                if (Active(c) && !c.transform.IsChildOf(transform)) players.Add(c);
        }

        /// <summary>
        /// True when some occupied seat (is_inseat with a hand assigned) belongs to a
        /// Fiat131EasyDrive on this same GameObject.
        /// </summary>
        private bool LocalSeated()
        {
            foreach (var kv in AircraftSeat.currentSeat)
            {
                var s = kv.Value;
                if (s != null && s.is_inseat && s.hand != null)
                {
                    var owningDrive = s.GetComponentInParent<Fiat131EasyDrive>();
                    if (owningDrive != null && owningDrive.gameObject == gameObject) return true;
                }
            }
            return false;
        }

        private void AddCarriedItems()
        {
            var body = GM.CurrentPlayerBody;
            if (body != null)
            {
                // Held items count only while seated in this car; quickbelt items always count.
                bool seated = LocalSeated();
                var leftHand = body.LeftHand == null ? null : body.LeftHand.GetComponent<FVRViveHand>();
                var rightHand = body.RightHand == null ? null : body.RightHand.GetComponent<FVRViveHand>();
                if (seated && leftHand != null) AddItem(leftHand.CurrentInteractable as FVRPhysicalObject);
                if (seated && rightHand != null) AddItem(rightHand.CurrentInteractable as FVRPhysicalObject);
                foreach (var s in body.QBSlots_Internal) if (s != null) AddItem(s.CurObject);
                foreach (var s in body.QBSlots_Added) if (s != null) AddItem(s.CurObject);
            }

            // Items carried by remote players are found through H3MP by reflection.
            try
            {
                // The remote part runs only when this car has a Fiat131H3MPBridge; local items
                // have already been added above.
                var bridge = GetComponent<Fiat131H3MPBridge>();
                if (bridge == null) return;
                // The H3MP type and its member handles are looked up until found, with lookups
                // spaced by nextDiscovery.
                if (trackedItemType == null && Time.unscaledTime >= nextDiscovery)
                {
                    foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        if (a.GetName().Name != "H3MP") continue;
                        trackedItemType = a.GetType("H3MP.Tracking.TrackedItem");
                        if (trackedItemType == null) return;
                        itemDataField = trackedItemType.GetField("itemData");
                        physicalField = trackedItemType.GetField("physicalItem");
                        var dataType = a.GetType("H3MP.Tracking.TrackedItemData");
                        trackedIDField = dataType.GetField("trackedID");
                        activeField = dataType.GetField("underActiveControl");
                        controllerProperty = dataType.GetProperty("controller");
                        break;
                    }
                }
                // A failed lookup backs off one second before the next assembly scan.
                if (trackedItemType == null && Time.unscaledTime >= nextDiscovery) nextDiscovery = Time.unscaledTime + 1f;
                // If any member handle is missing, remote items are silently skipped.
                if (trackedItemType == null || itemDataField == null || physicalField == null ||
                    activeField == null || controllerProperty == null || trackedIDField == null) return;

                // Between refreshes the cached array is reused, so destroyed entries show up as
                // null and are skipped below.
                if (Time.unscaledTime >= nextTrackedScan)
                {
                    nextTrackedScan = Time.unscaledTime + 0.5f;
                    trackedItems = FindObjectsOfType(trackedItemType);
                }
                foreach (var trackedItem in trackedItems)
                {
                    if (trackedItem == null) continue;
                    var data = itemDataField.GetValue(trackedItem);
                    if (data == null || !(bool)activeField.GetValue(data)) continue;
                    int controller = (int)controllerProperty.GetValue(data, null);
                    // An item qualifies when it is in its controller's inventory by
                    // IsInventoryItem, or when its controller is seated in the vehicle with this
                    // bridge's NetworkTrackedID.
                    if (Fiat131H3MPSeats.IsInventoryItem(controller, (int)trackedIDField.GetValue(data)) ||
                        Fiat131H3MPSeats.IsPlayerSeatedIn(controller, bridge.NetworkTrackedID))
                        AddItem(physicalField.GetValue(trackedItem) as FVRPhysicalObject);
                }
            }
            catch (Exception e)
            {
                // Only the first exception's type name is logged; `warned` is never reset, so
                // later failures pass silently.
                if (!warned)
                {
                    warned = true;
                    Debug.LogWarning("[FIAT131] Remote carried collision filter: " + e.GetType().Name);
                }
            }
        }

        private void AddBody(Component body)
        {
            if (body == null) return;
            foreach (var c in Colliders(body, true))
                if (Active(c)) players.Add(c);
        }

        /// <summary>
        /// Zeroing nextScan forces a full scan on the first FixedUpdate after enabling.
        /// </summary>
        private void OnEnable()
        {
            nextScan = 0f;
        }

        private void FixedUpdate()
        {
            if (Time.unscaledTime < nextScan) return;
            nextScan = Time.unscaledTime + 0.1f;

            // The sets are rebuilt from scratch each scan; comparing them against `changed` below
            // is what detects departures.
            players.Clear();
            scannedItems.Clear();
            cars.Clear();
            AddBody(GM.CurrentPlayerBody);
            // This search shares nextDiscovery with the tracked-item lookup but does not push it
            // forward itself.
            if (remoteBodyType == null && Time.unscaledTime >= nextDiscovery)
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if (a.GetName().Name == "H3MP") { remoteBodyType = a.GetType("H3MP.Scripts.PlayerBody"); break; }
            if (remoteBodyType != null)
            {
                if (Time.unscaledTime >= nextRemoteBodies)
                {
                    nextRemoteBodies = Time.unscaledTime + 0.5f;
                    remoteBodies = FindObjectsOfType(remoteBodyType);
                }
                foreach (var b in remoteBodies)
                    if (b != null) AddBody(b as Component);
            }
            AddCarriedItems();
            foreach (var c in Colliders(this, false)) if (Active(c)) cars.Add(c);

            // Departed pairs are gathered into a list first because removing from `changed` while
            // enumerating it would throw.
            removed.Clear();
            foreach (var p in changed)
                if (!cars.Contains(p.car) || !players.Contains(p.player) || !Active(p.car) || !Active(p.player))
                    removed.Add(p);
            foreach (var p in removed)
            {
                // Destroyed colliders compare equal to null in Unity and are only dropped from the
                // record.
                if (p.car != null && p.player != null) Physics.IgnoreCollision(p.car, p.player, false);
                changed.Remove(p);
            }
            foreach (var car in cars)
            {
                foreach (var player in players)
                {
                    // Skips a collider that appears in both sets.
                    if (car == player) continue;
                    // HashSet.Add returns false for a pair already ignored, so IgnoreCollision
                    // runs once per new pair. Example: 6 car colliders and 20 player colliders
                    // give 120 checks per scan, but only new pairs reach the physics call.
                    if (changed.Add(new Pair(car, player))) Physics.IgnoreCollision(car, player, true);
                }
            }
            // Runs at most every 2 s. It drops destroyed roots and roots not requested within 2 s,
            // which bounds the cache to bodies and items still in play.
            if (Time.unscaledTime >= nextCachePrune)
            {
                // Drop dead roots and any root which has stopped passing through here.
                nextCachePrune = Time.unscaledTime + 2f;
                staleCache.Clear();
                foreach (var kv in colliderCache)
                    if (kv.Key == null || Time.unscaledTime - kv.Value.seen > 2f) staleCache.Add(kv.Key);
                foreach (var root in staleCache) colliderCache.Remove(root);
            }
        }

        /// <summary>
        /// Restores every ignored pair so a disabled filter leaves no lasting physics changes, then
        /// empties all per-scan state.
        /// </summary>
        private void OnDisable()
        {
            foreach (var p in changed)
                if (p.car != null && p.player != null) Physics.IgnoreCollision(p.car, p.player, false);
            changed.Clear();
            players.Clear();
            cars.Clear();
            colliderCache.Clear();
            scannedItems.Clear();
            removed.Clear();
            staleCache.Clear();
        }
    }
}
