// Stand-in for the vehicle kit's steering wheel of the FSO125P car (global namespace), written from
// how src/ uses it: a grabbable that holds its turn angle (rotAmt) and steer value (CurSteer).
using FistVR;

public class FIATSteeringWheel : FVRInteractiveObject
{
    public float rotAmt;
    public float CurSteer;
}
