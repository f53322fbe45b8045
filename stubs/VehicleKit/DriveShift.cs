// Stand-in for the vehicle kit's gear lever (global namespace), written from how src/ uses it: a
// grabbable that holds its current gate node and the text that shows the gear.
using FistVR;
using UnityEngine.UI;

public class DriveShift : FVRInteractiveObject
{
    public int currentNode;
    public Text gearText;
}
