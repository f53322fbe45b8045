// Stand-in for the vehicle kit's seat (global namespace), written from how src/ uses it: it holds
// whether the player sits in it, the hand that sat down, the sitting point and whether the player is
// turned into the seat; the static map holds the seats now taken. The scene's reset empties the map.
using System.Collections.Generic;
using FistVR;
using UnityEngine;

public class AircraftSeat : MonoBehaviour
{
    public static Dictionary<FVRViveHand, AircraftSeat> currentSeat = new Dictionary<FVRViveHand, AircraftSeat>();

    static AircraftSeat()
    {
        EngineLoop.Resetting += () => currentSeat.Clear();
    }

    public bool is_inseat;
    public bool isplayerrotated;
    public FVRViveHand hand;
    public Transform SitPos;
}
