/*
 * Aims a mounted machine gun from a hand in its trigger volume and recentres the mount when
 * ammunition runs out. While the chamber is full, OnTriggerStay moves the proxy object to the
 * touching collider, clamps its local x and y to 0..1 and maps them to yaw and pitch of 0 to 40
 * degrees. Update recentres the mount and hides the proxy rounds when there is no magazine. It
 * does the same when the chamber and magazine are both empty, and then also unlinks the box and
 * belt.
 */
using UnityEngine;
using FistVR;
using BepInEx;
using BepInEx.Configuration;


namespace PrineRen
{
    public class MGMount2 : MonoBehaviour
    {
        public GameObject mgSpace;
        public GameObject mgX;
        public GameObject mgY;
        public GameObject mgObj;
        public GameObject proxyrounds;

        private float mgMoveX;
        private float mgMoveY;
        public FistVR.ClosedBoltWeapon gun;


        private void OnTriggerStay(Collider other)
        {
            if (gun.Chamber.IsFull)
            {
                mgObj.transform.position = other.gameObject.transform.position;

                mgMoveX = mgObj.transform.localPosition.x;
                mgMoveY = mgObj.transform.localPosition.y;

                if (mgMoveX > 1)
                {
                    mgMoveX = 1.0f;
                }
                if (mgMoveX < 0)
                {
                    mgMoveX = 0;
                }

                if (mgMoveY > 1)
                {
                    mgMoveY = 1.0f;
                }
                if (mgMoveY < 0)
                {
                    mgMoveY = 0;
                }

                // Yaw is inverted: x 0 gives 40 degrees, x 1 gives 0, and x 0.5 gives 20, the
                // centre Update resets to.
                mgX.transform.localEulerAngles = new Vector3(0, ((1 - mgMoveX) * 40), 0);

                mgY.transform.localEulerAngles = new Vector3( (mgMoveY * 40), 0, 0);
            }
        }


        void Update()
        {
            if (gun.Magazine != null)
            {
                if (gun.Chamber.IsFull==false && gun.Magazine.m_numRounds <= 0)
                {
                    mgMoveX = 0.5f;
                    mgX.transform.localEulerAngles = new Vector3(0, 20, 0);
                    mgMoveY = 0;
                    mgY.transform.localEulerAngles = new Vector3(0, 0, 0);

                    proxyrounds.SetActive(false);

                    gun.ConnectedToBox = false;
                    gun.HasBelt = false;
                    // Removes one round per frame while any remain on the belt.
                    if(gun.BeltDD.m_roundsOnBelt > 0)
                    {
                        gun.BeltDD.RemoveRound(true);
                    }
                }
                if (gun.Magazine.m_numRounds > 0)
                {
                    proxyrounds.SetActive(true);
                }
            }
            if (gun.Magazine == null)
            {
                mgMoveX = 0.5f;
                mgX.transform.localEulerAngles = new Vector3(0, 20, 0);
                mgMoveY = 0;
                mgY.transform.localEulerAngles = new Vector3(0, 0, 0);
                proxyrounds.SetActive(false);
            }
        }
    }
}
