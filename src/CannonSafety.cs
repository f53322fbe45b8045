using FistVR;
using UnityEngine;

namespace PrineRen
{
public class CannonSafety : MonoBehaviour
{
    public ClosedBoltWeapon gun;

	public FVRFireArmChamber chamber;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
	// Selector mode is 0 while a round is chambered and 1 when the chamber is empty. It is
	// reapplied every frame.
	if (chamber.IsFull)
	{
	    gun.m_fireSelectorMode = 0;
	}
	else if (!chamber.IsFull)
	{
	    gun.m_fireSelectorMode = 1;
	}
    }
}
}
