using System;
using FistVR;
using UnityEngine;

namespace PrineRen
{
    /// <summary>
    /// While the toggle is at 45 degrees or more, activates one random object from _BGMs, and picks
    /// another when its AudioSource stops.
    /// </summary>
    public class RandomMusic : MonoBehaviour

    {
        public GameObject toggle;
        bool playmusic;
        bool musicpicked=false;
        public void Awake()

        {

        }
        private void RandomPick()
        {
            if (playmusic)
            {
                if (!musicpicked)
                {
                    Rand = new System.Random();
                    int num = Rand.Next(_MaxNum);
                    // _MaxNum is an exclusive upper bound, so it must be from 1 to _BGMs.Length.
                    // The same object can be picked twice in a row.
                    _Selected = _BGMs[Rand.Next(_MaxNum)];
                    _Selected.SetActive(true);
                    musicpicked = true;
                }
            }
        }

        // Start is called before the first frame update
        void Start()

        {

        }



        public GameObject[] _BGMs;

        public GameObject _Selected ;

        public AudioSource _BGMnow;



        public System.Random Rand;





        public int _MaxNum;
        void Update()
        {

            // Update is called once per frame
            if (toggle.transform.localEulerAngles.x>=45)
            {
                playmusic = true;
                RandomPick();
                // _Selected must carry an AudioSource.
                _BGMnow = _Selected.GetComponent(typeof(AudioSource)) as AudioSource;
                if (_BGMnow.isPlaying && musicpicked)
                {
                }
                else if (!_BGMnow.isPlaying && musicpicked)

                {
                    _Selected.SetActive(false);

                    musicpicked = false;
                    RandomPick();
                }

            }
            // _Selected must already be set here, even if no pick has happened yet.
            if (toggle.transform.localEulerAngles.x < 45)
            {
                _Selected.SetActive(false);
                playmusic = false;
                musicpicked = false;
            }

        }
    }

}
