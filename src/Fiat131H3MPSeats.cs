/*
 * Finds the H3MP assembly at runtime and binds its networking types, fields and methods by
 * reflection, so this code runs with or without that mod installed. Each frame the companion
 * sender calls SendLocalPose, which broadcasts the local player's seat and head/hand pose relative
 * to the vehicle at most every 0.05 s, and the quick-belt item IDs at most every 0.5 s. Incoming
 * packets arrive through Receive and are stored per player in remote and inventories; the host
 * relays each accepted packet to the other clients. Update then points each seated remote player's
 * head and hands at proxy transforms placed in the vehicle's space, and Release restores the
 * originals when a pose goes stale, becomes invalid or the connection drops. Ensure must run
 * before anything else, and the static queries read the stored state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FistVR;
using UnityEngine;
namespace PrineRen{[DefaultExecutionOrder(-10000)]public sealed class Fiat131H3MPSeats:MonoBehaviour{const string MessageID="PrineRen.Fiat131.SeatPose.v1";const string InventoryMessageID="PrineRen.Fiat131.Inventory.v1";
/// <summary>
/// Latest item IDs reported by one remote player. The sequence orders messages, and the receive
/// time expires the list after 2 s in IsInventoryItem.
/// </summary>
sealed class Inventory{public int sequence;public float received;public HashSet<int>ids=new HashSet<int>();}
/// <summary>
/// Per-remote-player state: the last pose, the body whose head and hands fields are overridden, the
/// original values to restore, and a proxy object with three target children. The local arrays hold
/// the smoothed head and hand pose in vehicle space.
/// </summary>
sealed class RemoteSeat{public Fiat131SeatPose pose;public float received;public Component body;public FieldInfo headField,handsField;public Transform oldHead;public Transform[]oldHands;public Transform[]targets;public GameObject proxy;public Vector3[]localPositions;public Quaternion[]localRotations;}
/// <summary>
/// If the TrackedItem type is absent, these stay null and SendInventory does nothing.
/// </summary>
Type inventoryTrackedType;FieldInfo inventoryDataField,inventoryIDField;float nextInventory;int inventorySequence;readonly Dictionary<int,Inventory>inventories=new Dictionary<int,Inventory>();
/// <summary>
/// unavailable is set after a failed bind and stops Ensure from ever trying again.
/// </summary>
static Fiat131H3MPSeats singleton;static bool unavailable;FieldInfo manager,id,host,players,scene,instance;ConstructorInfo packetConstructor;MethodInfo writeString,writeInt,writeBytes,readInt,readBytes,unread,clientTCP,serverTCP;EventInfo receiveEvent;Delegate receiver;
/// <summary>
/// lastVehicle is -1 while the local player is not seated. SendLocalPose uses it to send exactly
/// one leave pose after the player stands up.
/// </summary>
int sequence;float nextSend;bool wasConnected,warned;int lastVehicle=-1;readonly Dictionary<int,RemoteSeat>remote=new Dictionary<int,RemoteSeat>();

/// <summary>
/// A list counts only while it is under 2 s old: one received at t=10.0 matches up to just before
/// t=12.0.
/// </summary>
public static bool IsInventoryItem(int player,int trackedID){Inventory playerInventory;return singleton!=null&&singleton.Connected&&singleton.inventories.TryGetValue(player,out playerInventory)&&Time.unscaledTime-playerInventory.received<2f&&playerInventory.ids.Contains(trackedID);}

/// <summary>
/// Uses the same 1.5 s staleness limit as UpdateRemote, so this agrees with whether the pose is
/// being applied.
/// </summary>
public static bool IsPlayerSeatedIn(int player,int vehicle){if(singleton==null||!singleton.Connected||vehicle<0)return false;RemoteSeat seat;return singleton.remote.TryGetValue(player,out seat)&&seat.pose.vehicle==vehicle&&Time.unscaledTime-seat.received<=1.5f;}

public static void Ensure(){
 // When H3MP is not loaded, Ensure returns without setting unavailable, so a later call looks for
 // it again.
 if(singleton!=null||unavailable)return;
 // The sender is added only after Bind succeeds. DontDestroyOnLoad keeps the sync alive across
 // scene loads.
 try{Assembly h3mpAssembly=null;foreach(Assembly x in AppDomain.CurrentDomain.GetAssemblies())if(x.GetName().Name=="H3MP"){h3mpAssembly=x;break;}if(h3mpAssembly==null)return;var syncObject=new GameObject("FIAT131 optional passenger sync");singleton=syncObject.AddComponent<Fiat131H3MPSeats>();singleton.Bind(h3mpAssembly);syncObject.AddComponent<Fiat131SeatPoseSender>().owner=singleton;UnityEngine.Object.DontDestroyOnLoad(syncObject);}
 catch(Exception ex){unavailable=true;if(singleton!=null)UnityEngine.Object.Destroy(singleton.gameObject);Debug.LogWarning("[FIAT131 H3MP] Passenger sync unavailable: "+ex.GetType().Name);}
}

void Bind(Assembly h3mpAssembly){
 // GetType with true throws on a missing type. ThreadManager is tried under two namespaces, then
 // by simple name. If it is still not found, the GetField below throws and Ensure marks sync
 // unavailable.
 var mod=h3mpAssembly.GetType("H3MP.Mod",true);var gm=h3mpAssembly.GetType("H3MP.GameManager",true);var thread=h3mpAssembly.GetType("H3MP.Networking.ThreadManager")??h3mpAssembly.GetType("H3MP.ThreadManager");if(thread==null)foreach(Type x in h3mpAssembly.GetTypes())if(x.Name=="ThreadManager"){thread=x;break;}
 var packet=h3mpAssembly.GetType("H3MP.Networking.Packet",true);var clientSend=h3mpAssembly.GetType("H3MP.Networking.ClientSend",true);var serverSend=h3mpAssembly.GetType("H3MP.Networking.ServerSend",true);
 manager=mod.GetField("managerObject");id=gm.GetField("ID");players=gm.GetField("players");scene=gm.GetField("scene");instance=gm.GetField("instance");host=thread.GetField("host");
 // Overloads are resolved by exact parameter types, so a changed signature yields null here and
 // fails the check below.
 packetConstructor=packet.GetConstructor(new Type[]{typeof(int)});writeString=packet.GetMethod("Write",new Type[]{typeof(string)});writeInt=packet.GetMethod("Write",new Type[]{typeof(int)});writeBytes=packet.GetMethod("Write",new Type[]{typeof(byte[])});readInt=packet.GetMethod("ReadInt",new Type[]{typeof(bool)});readBytes=packet.GetMethod("ReadBytes",new Type[]{typeof(int),typeof(bool)});unread=packet.GetMethod("UnreadLength");clientTCP=clientSend.GetMethod("SendTCPData",new Type[]{packet,typeof(bool)});serverTCP=serverSend.GetMethod("SendTCPDataToClients",new Type[]{packet,typeof(List<int>),typeof(int),typeof(bool)});
 // One missing member aborts the whole bind and leaves no half-bound instance.
 if(manager==null||id==null||players==null||scene==null||instance==null||host==null||packetConstructor==null||writeString==null||writeInt==null||writeBytes==null||readInt==null||readBytes==null||unread==null||clientTCP==null||serverTCP==null)throw new MissingMemberException();
 // Inventory support is optional. It is enabled only when TrackedItem exists.
 inventoryTrackedType=h3mpAssembly.GetType("H3MP.Tracking.TrackedItem");if(inventoryTrackedType!=null){inventoryDataField=inventoryTrackedType.GetField("itemData");inventoryIDField=h3mpAssembly.GetType("H3MP.Tracking.TrackedItemData").GetField("trackedID");}
 // Receive is non-public, and its parameters must match the event's delegate type. The handler is
 // removed in OnDestroy.
 receiveEvent=mod.GetEvent("GenericCustomPacketReceived");receiver=Delegate.CreateDelegate(receiveEvent.EventHandlerType,this,GetType().GetMethod("Receive",BindingFlags.Instance|BindingFlags.NonPublic));receiveEvent.AddEventHandler(null,receiver);
}
/// <summary>
/// Connected means the mod's managerObject currently holds a live GameObject.
/// </summary>
bool Connected=>manager!=null&&manager.GetValue(null) as GameObject!=null;
bool IsHost=>(bool)host.GetValue(null);int LocalID=>(int)id.GetValue(null);
void Warn(Exception e){if(!warned){warned=true;Debug.LogWarning("[FIAT131 H3MP] Passenger sync: "+e.GetType().Name);}}

/// <summary>
/// The disconnect cleanup runs once, on the transition, and lastVehicle is reset so no leave pose
/// goes out on reconnect. Any exception also drops all remote overrides.
/// </summary>
void Update(){try{if(!Connected){if(wasConnected)Clear();wasConnected=false;lastVehicle=-1;return;}wasConnected=true;UpdateRemote();}catch(Exception e){Warn(e);Clear();}}

public void SendLocalPose(){
 // This caps pose traffic at 20 per second. Inventory rides the same call with its own 0.5 s
 // timer.
 if(!Connected)return;try{if(Time.unscaledTime<nextSend)return;nextSend=Time.unscaledTime+0.05f;SendInventory();Fiat131SeatPose pose=Capture();
 // When not seated, a pose with vehicle -1 is sent only if the last pose was seated. Storing -1
 // afterward stops it repeating.
 if(pose==null){if(lastVehicle<0)return;pose=new Fiat131SeatPose{player=LocalID,vehicle=-1,sequence=++sequence};}
 Send(pose,-1);lastVehicle=pose.vehicle;}catch(Exception e){Warn(e);}
}

Fiat131SeatPose Capture(){
 // A missing or dead body sends nothing, or a single leave pose.
 if(GM.CurrentPlayerBody==null||GM.CurrentPlayerBody.GetPlayerHealth()<=0f)return null;
 // Takes the first occupied seat inside a networked vehicle. The seat index is its position among
 // the vehicle's AircraftSeat children, inactive ones included, and only indices 0–15 are sent.
 // Receivers use the same ordering to find the seat.
 foreach(var entry in AircraftSeat.currentSeat){var seat=entry.Value;if(seat==null||!seat.is_inseat||seat.hand==null||seat.hand.MovementManager==null)continue;var bridge=seat.GetComponentInParent<Fiat131H3MPBridge>();if(bridge==null||bridge.NetworkTrackedID<0)continue;var seats=bridge.GetComponentsInChildren<AircraftSeat>(true);int idx=Array.IndexOf(seats,seat);if(idx<0||idx>15)continue;
  // Slot 0 is the seat's movement anchor, and slots 1–3 are the head, left hand and right hand.
  var pose=new Fiat131SeatPose{player=LocalID,vehicle=bridge.NetworkTrackedID,sequence=++sequence,seat=(byte)idx};var roots=new[]{seat.hand.MovementManager.transform,GM.CurrentPlayerBody.Head,GM.CurrentPlayerBody.LeftHand,GM.CurrentPlayerBody.RightHand};
  // Poses are stored in the vehicle's local space, so each receiver re-anchors them to its own
  // copy of the vehicle. A missing transform abandons capture instead of trying the next seat.
  for(int i=0;i<4;i++){if(roots[i]==null)return null;pose.positions[i]=bridge.transform.InverseTransformPoint(roots[i].position);pose.rotations[i]=Quaternion.Inverse(bridge.transform.rotation)*roots[i].rotation;}
  return pose;}
 return null;
}

/// <summary>
/// exclude is the client skipped when the host relays; -1 when sending local data.
/// </summary>
void Send(Fiat131SeatPose pose,int exclude){SendBytes(pose.Encode(),MessageID,exclude);}

void SendBytes(byte[]bytes,string identifier,int exclude){
 // The packet holds the identifier string, the payload length, then the bytes. The finally
 // disposes it even if a send throws.
 object packet=packetConstructor.Invoke(new object[]{-1});try{writeString.Invoke(packet,new object[]{identifier});writeInt.Invoke(packet,new object[]{bytes.Length});writeBytes.Invoke(packet,new object[]{bytes});
 // As host, sends to every player ID above zero; as client, sends to the server only.
 if(IsHost){var recipients=new List<int>();foreach(System.Collections.DictionaryEntry player in (System.Collections.IDictionary)players.GetValue(null))if((int)player.Key>0)recipients.Add((int)player.Key);serverTCP.Invoke(null,new object[]{packet,recipients,exclude,false});}
 else clientTCP.Invoke(null,new object[]{packet,false});}finally{((IDisposable)packet).Dispose();}
}

void Receive(int sender,string identifier,object packet){
 if(!Connected)return;
 if(identifier==InventoryMessageID){ReceiveInventory(sender,packet);return;}
 if(identifier!=MessageID)return;
 // The declared length must be one of the two accepted pose sizes and equal the unread remainder,
 // otherwise the packet is dropped silently.
 try{int length=(int)readInt.Invoke(packet,new object[]{true});if((length!=17&&length!=129)||(int)unread.Invoke(packet,null)!=length)return;byte[]bytes=(byte[])readBytes.Invoke(packet,new object[]{length,true});Fiat131SeatPose pose;if(!Fiat131SeatPose.Decode(bytes,out pose))return;var current=(System.Collections.IDictionary)players.GetValue(null);
 // The host rejects poses that claim another player's ID or come from unknown senders. Everyone
 // ignores their own pose coming back.
 if(IsHost)if(pose.player!=sender||!current.Contains(sender))return;if(pose.player==LocalID)return;
 // An older or equal sequence is dropped unless the stored pose is at least 3 s old. That lets a
 // sender whose counter restarted take over again.
 RemoteSeat old;if(remote.TryGetValue(pose.player,out old)&&!Fiat131SeatPose.Newer(pose.sequence,old.pose.sequence)&&Time.unscaledTime-old.received<3f)return;
 // Changing or leaving the vehicle releases the body, so UpdateRemote rebinds from the fresh pose.
 // The host then relays to all but the sender.
 bool changed=old==null||pose.vehicle!=old.pose.vehicle;if(old==null){old=new RemoteSeat();remote.Add(pose.player,old);}if(changed||pose.vehicle<0)Release(old);old.pose=pose;old.received=Time.unscaledTime;if(IsHost)Send(pose,sender);}
 catch(Exception e){Warn(e);}
}

void AddInventorySlot(FistVR.FVRQuickBeltSlot slot,List<int>ids){
 // Keeps at most 512 IDs and skips duplicates and negative IDs.
 if(slot==null||slot.CurObject==null||ids.Count>=512)return;Component trackedComponent=slot.CurObject.GetComponent(inventoryTrackedType);if(trackedComponent==null)return;var data=inventoryDataField.GetValue(trackedComponent);if(data==null)return;int itemID=(int)inventoryIDField.GetValue(data);if(itemID>=0&&!ids.Contains(itemID))ids.Add(itemID);
}
void SendInventory(){
 // The payload is player ID, sequence, count, then the IDs, 4 bytes each in BitConverter order:
 // three items give 12+3*4=24 bytes. With no body, an empty 12-byte list is still sent.
 if(Time.unscaledTime<nextInventory||inventoryTrackedType==null||inventoryDataField==null||inventoryIDField==null)return;nextInventory=Time.unscaledTime+0.5f;var ids=new List<int>();if(GM.CurrentPlayerBody!=null){foreach(FistVR.FVRQuickBeltSlot slot in GM.CurrentPlayerBody.QBSlots_Internal)AddInventorySlot(slot,ids);foreach(FistVR.FVRQuickBeltSlot slot in GM.CurrentPlayerBody.QBSlots_Added)AddInventorySlot(slot,ids);}byte[]bytes=new byte[12+ids.Count*4];BitConverter.GetBytes(LocalID).CopyTo(bytes,0);BitConverter.GetBytes(++inventorySequence).CopyTo(bytes,4);BitConverter.GetBytes(ids.Count).CopyTo(bytes,8);for(int i=0;i<ids.Count;i++)BitConverter.GetBytes(ids[i]).CopyTo(bytes,12+i*4);SendBytes(bytes,InventoryMessageID,-1);
}
void ReceiveInventory(int sender,object packet){
 // Accepts 12 to 2060 bytes, and the count must match the length exactly. One negative ID discards
 // the whole message. The host relays the raw bytes unchanged.
 try{int length=(int)readInt.Invoke(packet,new object[]{true});if(length<12||length>12+512*4||(int)unread.Invoke(packet,null)!=length)return;byte[]bytes=(byte[])readBytes.Invoke(packet,new object[]{length,true});int player=BitConverter.ToInt32(bytes,0),seq=BitConverter.ToInt32(bytes,4),count=BitConverter.ToInt32(bytes,8);var current=(System.Collections.IDictionary)players.GetValue(null);if(player<0||count<0||count>512||length!=12+count*4||player==LocalID||!current.Contains(player))return;if(IsHost&&player!=sender)return;Inventory old;if(inventories.TryGetValue(player,out old)&&!Fiat131SeatPose.Newer(seq,old.sequence)&&Time.unscaledTime-old.received<3f)return;Inventory next=new Inventory{sequence=seq,received=Time.unscaledTime};for(int i=0;i<count;i++){int itemID=BitConverter.ToInt32(bytes,12+i*4);if(itemID<0)return;next.ids.Add(itemID);}inventories[player]=next;if(IsHost)SendBytes(bytes,InventoryMessageID,sender);
 }catch(Exception e){Warn(e);}
}

void UpdateRemote(){
 var current=(System.Collections.IDictionary)players.GetValue(null);List<int> remove=new List<int>();
 // Players who left are collected and removed after the loop, because the dictionary cannot change
 // while it is enumerated. Stale, unseated or other-scene poses are released but kept.
 foreach(var pair in remote){RemoteSeat remoteSeat=pair.Value;if(!current.Contains(pair.Key)){Release(remoteSeat);remove.Add(pair.Key);continue;}var playerManager=current[pair.Key] as Component;if(playerManager==null||remoteSeat.pose.vehicle<0||Time.unscaledTime-remoteSeat.received>1.5f){Release(remoteSeat);continue;}Type managerType=playerManager.GetType();if(!Equals(managerType.GetField("scene").GetValue(playerManager),scene.GetValue(null))||!Equals(managerType.GetField("instance").GetValue(playerManager),instance.GetValue(null))){Release(remoteSeat);continue;}
  // An anchor more than 3 m from the seat's SitPos means the pose and the local vehicle disagree,
  // so the override is dropped.
  Fiat131H3MPBridge bridge=Fiat131H3MPBridge.FindTracked(remoteSeat.pose.vehicle);if(bridge==null){Release(remoteSeat);continue;}AircraftSeat[] seats=bridge.GetComponentsInChildren<AircraftSeat>(true);if(remoteSeat.pose.seat>=seats.Length){Release(remoteSeat);continue;}Vector3 anchorPosition=bridge.transform.TransformPoint(remoteSeat.pose.positions[0]);if(seats[remoteSeat.pose.seat].SitPos==null||Vector3.Distance(anchorPosition,seats[remoteSeat.pose.seat].SitPos.transform.position)>3f){Release(remoteSeat);continue;}
  // The physical body is reached through the player manager's playerBody, then physicalPlayerBody.
  object playerBody=managerType.GetField("playerBody").GetValue(playerManager);if(playerBody==null){Release(remoteSeat);continue;}Component body=playerBody.GetType().GetField("physicalPlayerBody").GetValue(playerBody) as Component;if(body==null){Release(remoteSeat);continue;}
  // On a new body, the original head and hands are saved, and three targets are built under this
  // object. Smoothing starts from the received pose, so there is no initial sweep.
  if(remoteSeat.body!=body){Release(remoteSeat);remoteSeat.body=body;remoteSeat.headField=body.GetType().GetField("headToFollow");remoteSeat.handsField=body.GetType().GetField("handsToFollow");if(remoteSeat.headField==null||remoteSeat.handsField==null){Release(remoteSeat);continue;}remoteSeat.oldHead=remoteSeat.headField.GetValue(body) as Transform;remoteSeat.oldHands=remoteSeat.handsField.GetValue(body) as Transform[];remoteSeat.proxy=new GameObject("FIAT131 remote seated pose "+pair.Key);remoteSeat.proxy.transform.SetParent(transform,false);remoteSeat.localPositions=new Vector3[3];remoteSeat.localRotations=new Quaternion[3];for(int i=0;i<3;i++){remoteSeat.localPositions[i]=remoteSeat.pose.positions[i+1];remoteSeat.localRotations[i]=remoteSeat.pose.rotations[i+1];}remoteSeat.targets=new Transform[3];for(int i=0;i<3;i++){Transform target=new GameObject("pose "+i).transform;target.SetParent(remoteSeat.proxy.transform,false);remoteSeat.targets[i]=target;}}
  // Frame-rate independent smoothing with a 0.06 s time constant: at 60 fps the step is
  // 1-e^(-0.0167/0.06), about 0.24.
  for(int i=0;i<3;i++){float blend=1f-Mathf.Exp(-Time.unscaledDeltaTime/0.06f);remoteSeat.localPositions[i]=Vector3.Lerp(remoteSeat.localPositions[i],remoteSeat.pose.positions[i+1],blend);remoteSeat.localRotations[i]=Quaternion.Slerp(remoteSeat.localRotations[i],remoteSeat.pose.rotations[i+1],blend);remoteSeat.targets[i].position=bridge.transform.TransformPoint(remoteSeat.localPositions[i]);remoteSeat.targets[i].rotation=bridge.transform.rotation*remoteSeat.localRotations[i];}
  // A new hands array is assigned each frame, which is why Release compares its elements rather
  // than the reference.
  remoteSeat.headField.SetValue(body,remoteSeat.targets[0]);remoteSeat.handsField.SetValue(body,new[]{remoteSeat.targets[1],remoteSeat.targets[2]});}
 foreach(int player in remove)remote.Remove(player);
}
/// <summary>
/// Restores a field only if it still holds this seat's targets, so a value set by other code is
/// left alone. Nulling body makes the next UpdateRemote rebind.
/// </summary>
void Release(RemoteSeat remoteSeat){if(remoteSeat.body!=null&&remoteSeat.targets!=null){if(ReferenceEquals(remoteSeat.headField.GetValue(remoteSeat.body),remoteSeat.targets[0]))remoteSeat.headField.SetValue(remoteSeat.body,remoteSeat.oldHead);var hands=remoteSeat.handsField.GetValue(remoteSeat.body)as Transform[];if(hands!=null&&hands.Length==2&&hands[0]==remoteSeat.targets[1]&&hands[1]==remoteSeat.targets[2])remoteSeat.handsField.SetValue(remoteSeat.body,remoteSeat.oldHands);}if(remoteSeat.proxy!=null)Destroy(remoteSeat.proxy);remoteSeat.proxy=null;remoteSeat.targets=null;remoteSeat.body=null;}
/// <summary>
/// Resetting nextInventory makes the next session send inventory immediately.
/// </summary>
void Clear(){foreach(RemoteSeat seat in remote.Values)Release(seat);remote.Clear();inventories.Clear();nextInventory=0f;}
void OnDestroy(){Clear();if(receiveEvent!=null&&receiver!=null)receiveEvent.RemoveEventHandler(null,receiver);if(singleton==this)singleton=null;}
}
/// <summary>
/// Runs late, in LateUpdate, so the captured head and hand transforms reflect the frame's final
/// positions.
/// </summary>
[DefaultExecutionOrder(11000)]public sealed class Fiat131SeatPoseSender:MonoBehaviour{public Fiat131H3MPSeats owner;void LateUpdate(){if(owner!=null)owner.SendLocalPose();}}
}
