/*
 * Exercises Fiat131EasyDrive's optional H3MP sync. When the tracked item belongs to another
 * player, the car turns kinematic with its wheels off and follows decoded Fiat131NetworkState
 * bytes; the controlling peer instead encodes its own state into the item's data. Seat poses and
 * inventory travel as custom packets under PoseID and InventoryID: Custom builds incoming ones and
 * Drain reads outgoing ones back from the send lists. Every test but the last calls Session before
 * building the car, and each ends by checking that no exception reached EngineLoop.
 */
using System.Collections.Generic;
using System.Linq;
using FistVR;
using H3MP;
using H3MP.Networking;
using H3MP.Scripts;
using H3MP.Tracking;
using UnityEngine;
using Xunit;

namespace PrineRen.Tests
{
    /// <summary>
    /// The multiplayer parts through the H3MP stand-in. This process is one peer (the local player,
    /// ID 1); other players are only IDs on tracked items and the packets delivered from them.
    /// </summary>
    public class MultiplayerTests : SceneTest
    {
        /// <summary>
        /// Identifiers the custom packets are sent and matched under. A packet with any other
        /// identifier is ignored, even when it carries a valid pose.
        /// </summary>
        const string PoseID = "PrineRen.Fiat131.SeatPose.v1", InventoryID = "PrineRen.Fiat131.Inventory.v1";

        /// <summary>The rally car as its prefab holds it: FSO125P parts, Fiat131EasyDrive with sync on, its steering wheel.</summary>
        static Fiat131EasyDrive Car(bool simulate131 = false)
        {
            var car = Make("Fiat 131");
            var body = car.AddComponent<Rigidbody>();
            car.AddComponent<BoxCollider>();
            var fso = car.AddComponent<FSO125P>();
            // Uses reflection to fill every public GameObject, Behaviour or WheelCollider field of
            // FSO125P with a fresh child object or component. This gives the car every part its
            // code reads without naming each one.
            foreach (var f in typeof(FSO125P).GetFields())
            {
                if (f.FieldType == typeof(GameObject)) f.SetValue(fso, Make(f.Name, car.transform));
                else if (typeof(Behaviour).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(WheelCollider))
                    f.SetValue(fso, Make(f.Name, car.transform).AddComponent(f.FieldType));
            }
            var corners = new[] { new Vector3(.7f, 0, 1.3f), new Vector3(-.7f, 0, 1.3f), new Vector3(.7f, 0, -1.3f), new Vector3(-.7f, 0, -1.3f) };
            var geos = new[] { fso.WheelGeoRF, fso.WheelGeoLF, fso.WheelGeoRR, fso.WheelGeoLR };
            var cols = new[] { fso.WheelColRF, fso.WheelColLF, fso.WheelColRR, fso.WheelColLR };
            // Wheel meshes and colliders share the same four corners, 1.4 apart sideways and 2.6
            // lengthwise. They are listed in the order right front, left front, right rear, left
            // rear.
            for (int i = 0; i < 4; i++) { geos[i].transform.localPosition = cols[i].transform.localPosition = corners[i]; }
            fso.Right.transform.localPosition = new Vector3(.2f, 0, 0);
            // The car starts with the handbrake on, which the first encoded state reports.
            fso.isHandBrakeOn = true;
            var drive = car.AddComponent<Fiat131EasyDrive>();
            // The one body listed here is the one the tests later find kinematic when remote and
            // dynamic when local.
            drive.optionalH3MP = true; drive.simulate131 = simulate131; drive.networkDynamicBodies = new[] { body };
            drive.steering = fso.SteeringwheelInt.gameObject.AddComponent<Fiat131SteeringInput>();
            return drive;
        }

        /// <summary>
        /// Marks a session as running by giving Mod a manager object, and makes this process player
        /// 1. Setting managerObject back to null ends the session.
        /// </summary>
        static void Session() { Mod.managerObject = Make("H3MP manager"); GameManager.ID = 1; }

        static TrackedItem Track(Fiat131EasyDrive car, int controller)
        {
            var tracked = car.gameObject.AddComponent<TrackedItem>();
            // Tracked ID 5 is the vehicle number that pose packets name. Controller 1 means this
            // peer drives; any other ID makes the car remote.
            tracked.itemData = new TrackedItemData { trackedID = 5, controller = controller };
            return tracked;
        }

        static byte[] State(Fiat131EasyDrive car, System.Action<Fiat131NetworkState> set = null)
        {
            // Builds a state the car accepts, with layout and pose count taken from the car and
            // every rotation set to identity. set then changes single fields before encoding, so
            // only deliberate changes cause a mismatch.
            var s = new Fiat131NetworkState { layout = car.NetworkLayout, gear = -2, positions = new Vector3[car.NetworkPoseCount],
                rotations = Enumerable.Repeat(Quaternion.identity, car.NetworkPoseCount).ToArray() };
            if (set != null) set(s);
            return s.Encode();
        }

        static WheelCollider[] Wheels(Fiat131EasyDrive car) { return car.GetComponentsInChildren<WheelCollider>(); }

        static Packet Custom(string identifier, int length, byte[] payload)
        {
            // Writes identifier, declared length and payload, in the same order Drain reads them
            // after its first int.
            var p = new Packet(-1); p.Write(identifier); p.Write(length); p.Write(payload);
            return p;
        }

        /// <summary>The custom packets sent since the last call, as identifier and payload.</summary>
        static List<KeyValuePair<string, byte[]>> Drain()
        {
            var list = new List<KeyValuePair<string, byte[]>>();
            foreach (var p in ClientSend.sent.Concat(ServerSend.sent.Select(d => d.packet)))
            {
                // Skips the leading int, then reads the identifier and a length-prefixed payload.
                // Both send lists are cleared afterwards, so the next call returns only newer
                // packets.
                p.ReadInt(true);
                string id = p.ReadString(true);
                list.Add(new KeyValuePair<string, byte[]>(id, p.ReadBytes(p.ReadInt(true), true)));
            }
            ClientSend.sent.Clear(); ServerSend.sent.Clear();
            return list;
        }

        static AircraftSeat Seat(Fiat131EasyDrive car)
        {
            var seat = Make<AircraftSeat>("Driver seat", car.transform);
            seat.transform.localPosition = new Vector3(.4f, .5f, .2f);
            seat.SitPos = Make("SitPos", seat.transform).transform;
            return seat;
        }

        static FVRViveHand SitDown(AircraftSeat seat)
        {
            var hand = Make<FVRViveHand>("Hand");
            hand.MovementManager = Make<FVRMovementManager>("Rig");
            hand.MovementManager.transform.position = seat.SitPos.position;
            // Seats the hand directly through the seat's fields and the static currentSeat map. It
            // also puts the rig at SitPos so the player stands where the seat is.
            seat.is_inseat = true; seat.hand = hand; AircraftSeat.currentSeat[hand] = seat;
            return hand;
        }

        [Fact]
        public void CarControlledByAnotherPlayerGoesRemoteAndFollowsReceivedStatesATenthBehind()
        {
            Session();
            var car = Car();
            var tracked = Track(car, 2);
            Frames(2);
            // With player 2 in control, two frames are enough to make the body kinematic, disable
            // every WheelCollider and install updateGivenFunc.
            Assert.True(car.GetComponent<Rigidbody>().isKinematic);
            Assert.All(Wheels(car), w => Assert.False(w.enabled));
            Assert.NotNull(tracked.updateGivenFunc);

            for (int i = 0; i < 20; i++)
            {
                // Each frame the tracked position is set to ten times the unscaled time, matching
                // the 10 m/s velocity in the state, before the state bytes are passed in.
                tracked.itemData.position = new Vector3(Time.unscaledTime * 10f, 0, 0);
                Assert.True(tracked.updateGivenFunc(State(car, s => { s.rpm = 3000; s.speed = 10; s.velocity = new Vector3(10, 0, 0); })));
                Frames(1);
            }
            // The car is expected where the track was 0.1 s earlier. At an unscaled time of 2.0 s,
            // x = (2.0 - 0.1) × 10 = 19, checked to three decimals.
            Assert.Equal((Time.unscaledTime - .1f) * 10f, car.transform.position.x, 3);
            Assert.Equal(3000f, car.GetComponent<FSO125P>().currentRPM);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void WithControlLocalUpdateFuncWritesAStateThatDecodesWithTheCarsLayout()
        {
            Session();
            var car = Car();
            var tracked = Track(car, 1);
            Frames(2);
            Assert.False(car.GetComponent<Rigidbody>().isKinematic);
            Assert.All(Wheels(car), w => Assert.True(w.enabled));

            Fiat131NetworkState state;
            // While this peer controls the item, updateFunc returns true and writes the encoded
            // state into itemData.data.
            Assert.True(tracked.updateFunc());
            Assert.True(Fiat131NetworkState.TryDecode(tracked.itemData.data, car.NetworkLayout, car.NetworkPoseCount, out state));
            Assert.False(state.occupied);
            Assert.True(state.handbrake);

            // Grabbing the shift lever counts as occupying the car. From the next frame the state
            // says so and the item is under active control.
            car.GetComponent<FSO125P>().DriveShiftInt.BeginInteraction(Make<FVRViveHand>("Hand"));
            Frames(1);
            Assert.True(tracked.updateFunc());
            Assert.True(Fiat131NetworkState.TryDecode(tracked.itemData.data, car.NetworkLayout, car.NetworkPoseCount, out state));
            Assert.True(state.occupied);
            Assert.True(tracked.itemData.underActiveControl);

            // Once another player controls it, nothing is written over the item's data.
            tracked.itemData.controller = 2;
            byte[] before = tracked.itemData.data;
            Assert.False(tracked.updateFunc());
            Assert.Same(before, tracked.itemData.data);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void GrabbingTheCarTakesControlOnlyWhenItIsFree()
        {
            Session();
            var car = Car();
            var tracked = Track(car, 2);
            var lever = car.GetComponent<FSO125P>().DriveShiftInt;
            var hand = Make<FVRViveHand>("Hand");
            Frames(2);

            // While the remote state says the car is occupied, grabbing the lever leaves control
            // with player 2 and the body kinematic.
            tracked.updateGivenFunc(State(car, s => s.occupied = true));
            lever.BeginInteraction(hand);
            Frames(2);
            Assert.Equal(2, tracked.itemData.controller);
            Assert.True(car.GetComponent<Rigidbody>().isKinematic);

            lever.EndInteraction(hand);
            Frames(1);
            // Once a later state is unoccupied, the same grab moves control to player 1, restores
            // physics and carries over the received velocity of 3 along z. After one frame the
            // velocity is still between 2.8 and 3.
            tracked.updateGivenFunc(State(car, s => s.velocity = new Vector3(0, 0, 3)));
            lever.BeginInteraction(hand);
            Frames(1);
            Assert.Equal(1, tracked.itemData.controller);
            Assert.False(car.GetComponent<Rigidbody>().isKinematic);
            Assert.All(Wheels(car), w => Assert.True(w.enabled));
            Assert.InRange(car.GetComponent<Rigidbody>().velocity.z, 2.8f, 3f);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void SeatedPlayerSendsSeatPoseAndInventoryAndOneLeavePoseAfterStandingUp()
        {
            Session();
            var car = Car();
            Track(car, 1);
            var seat = Seat(car);
            var player = Make<FVRPlayerBody>("Player");
            player.Head = Make("Head").transform; player.LeftHand = Make("Left").transform; player.RightHand = Make("Right").transform;
            player.Head.position = seat.SitPos.position + new Vector3(0, .7f, 0);
            GM.CurrentPlayerBody = player;
            var slot = Make<FVRQuickBeltSlot>("Slot");
            slot.CurObject = Make<FVRPhysicalObject>("Magazine");
            slot.CurObject.gameObject.AddComponent<TrackedItem>().itemData = new TrackedItemData { trackedID = 9 };
            player.QBSlots_Internal.Add(slot);
            Frames(2);
            SitDown(seat);
            Frames(3);

            var sent = Drain();
            Fiat131SeatPose pose;
            // The last pose sent names player 1, vehicle 5 and seat 0, with positions in the car's
            // frame.
            Assert.True(Fiat131SeatPose.Decode(sent.Last(p => p.Key == PoseID).Value, out pose));
            Assert.Equal(1, pose.player); Assert.Equal(5, pose.vehicle); Assert.Equal(0, pose.seat);
            Assert.True(Vector3.Distance(car.transform.InverseTransformPoint(seat.SitPos.position), pose.positions[0]) < 1e-4f);
            // SitPos lies at the seat's (.4, .5, .2) in the car, and the head is 0.7 above it, so
            // the head in car space is (.4, 1.2, .2).
            Assert.True(Vector3.Distance(new Vector3(.4f, 1.2f, .2f), pose.positions[1]) < 1e-4f);
            byte[] inventory = sent.First(p => p.Key == InventoryID).Value;
            // The inventory payload is read as four little-endian 32-bit integers. The last one is
            // the quickbelt magazine's tracked ID 9.
            Assert.Equal(new[] { 1, 1, 1, 9 }, Enumerable.Range(0, 4).Select(i => System.BitConverter.ToInt32(inventory, i * 4)));

            // Standing up sends exactly one more pose, with vehicle -1, over the next ten frames.
            seat.is_inseat = false;
            Frames(10);
            var poses = Drain().Where(p => p.Key == PoseID).ToList();
            Assert.Single(poses);
            Assert.True(Fiat131SeatPose.Decode(poses[0].Value, out pose));
            Assert.Equal(-1, pose.vehicle);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void ReceivedPoseForACarHereMakesThatPlayersAvatarFollowTheSeatAndTheirItemIgnoreTheCar()
        {
            Session();
            // Player 2's manager gets the same scene and instance as the local game. Its rifle is
            // a tracked item under player 2's active control.
            GameManager.scene = "Rally"; GameManager.instance = 3;
            var avatar = Make<PlayerBody>("Avatar 2");
            var ownHead = Make("Avatar head").transform;
            avatar.headToFollow = ownHead;
            var manager = Make<PlayerManager>("Player 2");
            manager.scene = "Rally"; manager.instance = 3; manager.playerBody = new PlayerAvatar { physicalPlayerBody = avatar };
            GameManager.players[2] = manager;
            var rifle = Make<FVRPhysicalObject>("Rifle 2");
            var rifleCollider = rifle.gameObject.AddComponent<BoxCollider>();
            var rifleTracked = rifle.gameObject.AddComponent<TrackedItem>();
            rifleTracked.physicalItem = rifle;
            rifleTracked.itemData = new TrackedItemData { trackedID = 11, controller = 2, underActiveControl = true };
            var car = Car(simulate131: true);
            Track(car, 1);
            var seat = Seat(car);
            Frames(2);

            var pose = new Fiat131SeatPose { player = 2, vehicle = 5, sequence = 1, seat = 0 };
            pose.positions[0] = seat.transform.localPosition; pose.positions[1] = new Vector3(.4f, 1.2f, .2f);
            for (int i = 0; i < 4; i++) pose.rotations[i] = Quaternion.identity;
            byte[] bytes = pose.Encode();
            // The pose arrives from player 2 with its true length. One frame later the avatar's
            // head target is the car-space head point turned into world space, and two hand
            // targets are set.
            Mod.ReceiveCustomPacket(2, Custom(PoseID, bytes.Length, bytes));
            Frames(1);
            Assert.True(Vector3.Distance(car.transform.TransformPoint(new Vector3(.4f, 1.2f, .2f)), avatar.headToFollow.position) < 1e-4f);
            Assert.Equal(2, avatar.handsToFollow.Length);

            car.transform.position = new Vector3(20, 0, 5);
            Frames(1);
            // Moving the car to (20, 0, 5) moves the head target with it, to (20.4, 1.2, 5.2).
            Assert.True(Vector3.Distance(new Vector3(20.4f, 1.2f, 5.2f), avatar.headToFollow.position) < 1e-4f);
            // The item that player holds ignores the car's colliders while they sit in it.
            Frames(5);
            Assert.True(Physics.GetIgnoreCollision(car.GetComponent<BoxCollider>(), rifleCollider));

            // A pose not renewed within 1.5 s lets the avatar go back to its own targets.
            Frames(80);
            Assert.Same(ownHead, avatar.headToFollow);
            Assert.False(Physics.GetIgnoreCollision(car.GetComponent<BoxCollider>(), rifleCollider));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void MalformedPacketsAndStatesAreDroppedAndTheHostRelaysOnlyPlayersOwnPoses()
        {
            Session();
            var avatar = Make<PlayerBody>("Avatar 2");
            var manager = Make<PlayerManager>("Player 2");
            manager.playerBody = new PlayerAvatar { physicalPlayerBody = avatar };
            GameManager.players[2] = manager;
            var car = Car();
            var tracked = Track(car, 2);
            var seat = Seat(car);
            Frames(2);
            var pose = new Fiat131SeatPose { player = 2, vehicle = 5, sequence = 1, seat = 0 };
            pose.positions[0] = seat.transform.localPosition;
            for (int i = 0; i < 4; i++) pose.rotations[i] = Quaternion.identity;
            byte[] good = pose.Encode();

            Mod.ReceiveCustomPacket(2, Custom(PoseID, 17, good));                  // length field not the payload's
            // The declared length is more than the 100 bytes actually sent.
            Mod.ReceiveCustomPacket(2, Custom(PoseID, 129, good.Take(100).ToArray()));
            var bad = (byte[])good.Clone(); bad[16] = 16;                          // seat index out of range
            Mod.ReceiveCustomPacket(2, Custom(PoseID, 129, bad));
            // An unknown identifier is dropped even though the payload is a valid pose.
            Mod.ReceiveCustomPacket(2, Custom("Another mod's packet", 129, good));
            Frames(1);
            // None of the four packets reached the avatar, so it still has no head target.
            Assert.Null(avatar.headToFollow);

            // States with another layout, a NaN value or a missing byte leave the remote car as it was.
            Vector3 at = car.transform.position;
            // Each state is rejected with false. Even after the tracked position moves to x = 50,
            // neither the car's position nor its rpm changes.
            Assert.False(tracked.updateGivenFunc(State(car, s => s.layout++)));
            Assert.False(tracked.updateGivenFunc(State(car, s => s.rpm = float.NaN)));
            Assert.False(tracked.updateGivenFunc(State(car).Skip(1).ToArray()));
            tracked.itemData.position = new Vector3(50, 0, 0);
            Frames(5);
            Assert.Equal(at, car.transform.position);
            Assert.Equal(0f, car.GetComponent<FSO125P>().currentRPM);

            // As host: a pose about player 2 sent by client 3 is dropped; player 2's own is taken
            // and relayed to every client but 2.
            ThreadManager.host = true;
            GameManager.players[3] = Make<PlayerManager>("Player 3");
            Mod.ReceiveCustomPacket(3, Custom(PoseID, 129, good));
            Assert.Empty(ServerSend.sent);
            Mod.ReceiveCustomPacket(2, Custom(PoseID, 129, good));
            // The relay is a single ServerSend entry whose excluding field is the sender 2. Its
            // toClients holds both known player IDs.
            Assert.Equal(2, ServerSend.sent.Single().excluding);
            Assert.Equal(new[] { 2, 3 }, ServerSend.sent[0].toClients.OrderBy(x => x));
            Frames(1);
            Assert.NotNull(avatar.headToFollow);
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void SeatedPlayersHeldItemsIgnoreTheCarsCollidersOnlyWhileSeatedAndTheBodyWhileTheFilterRuns()
        {
            // Runs without a session: the player collision filter works on its own.
            var car = Car(simulate131: true);
            var carCollider = car.GetComponent<BoxCollider>();
            var seat = Seat(car);
            var player = Make<FVRPlayerBody>("Player");
            var torso = Make<CapsuleCollider>("Torso", player.transform);
            var hand = Make<FVRViveHand>("Left hand", player.transform);
            player.LeftHand = hand.transform;
            var gun = Make<FVRPhysicalObject>("Pistol");
            var gunCollider = gun.gameObject.AddComponent<BoxCollider>();
            gun.BeginInteraction(hand);
            GM.CurrentPlayerBody = player;
            Frames(2);
            // From the start the car ignores the player's torso collider but not the held
            // pistol's.
            Assert.True(Physics.GetIgnoreCollision(carCollider, torso));
            Assert.False(Physics.GetIgnoreCollision(carCollider, gunCollider));

            SitDown(seat);
            Frames(6);
            // Once the player is seated, the pistol is ignored too within six frames. Standing up
            // restores it, while the torso stays ignored.
            Assert.True(Physics.GetIgnoreCollision(carCollider, gunCollider));

            seat.is_inseat = false;
            Frames(6);
            Assert.False(Physics.GetIgnoreCollision(carCollider, gunCollider));
            Assert.True(Physics.GetIgnoreCollision(carCollider, torso));

            // Disabling the filter restores the torso collision at once, before any frame runs.
            car.GetComponent<Fiat131PlayerCollisionFilter>().enabled = false;
            Assert.False(Physics.GetIgnoreCollision(carCollider, torso));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void WithNoSessionNoneOfItRunsAndTheCarDrivesLocally()
        {
            var car = Car();
            var tracked = Track(car, 2);
            // Without a manager object the car stays a local physics car. No update function is
            // installed, no passenger sync object exists and nothing is sent.
            Frames(5);
            Assert.False(car.GetComponent<Rigidbody>().isKinematic);
            Assert.All(Wheels(car), w => Assert.True(w.enabled));
            Assert.Equal(1500f, car.GetComponent<FSO125P>().WheelColRR.brakeTorque);
            Assert.Null(tracked.updateFunc);
            Assert.Null(GameObject.Find("FIAT131 optional passenger sync"));
            Assert.Empty(ClientSend.sent);

            // A session that starts makes the car remote; when it ends the car drives locally again.
            Session();
            Frames(2);
            Assert.True(car.GetComponent<Rigidbody>().isKinematic);
            Assert.NotNull(tracked.updateFunc);
            // Clearing managerObject ends the session. Within two frames the car drives locally
            // again, its update function is removed and nothing is sent.
            Mod.managerObject = null;
            ClientSend.sent.Clear();
            Frames(2);
            Assert.False(car.GetComponent<Rigidbody>().isKinematic);
            Assert.All(Wheels(car), w => Assert.True(w.enabled));
            Assert.Equal(1500f, car.GetComponent<FSO125P>().WheelColRR.brakeTorque);
            Assert.Null(tracked.updateFunc);
            Assert.Empty(ClientSend.sent);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
