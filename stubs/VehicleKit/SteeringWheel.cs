// Stand-in for the vehicle kit's steering wheel (global namespace), written from how src/ uses it:
// a grabbable that holds its turn angle (rotAmt) and the steer value made from it (lerp).
using FistVR;

public class SteeringWheel : FVRInteractiveObject
{
    public float rotAmt;
    public float lerp;
}
