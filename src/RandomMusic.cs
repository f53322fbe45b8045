/*
 * Plays random background music while a toggle is rotated to 45 degrees or more. It activates a
 * randomly chosen object from _BGMs, and once that object's AudioSource stops, it deactivates it
 * and picks again. Below 45 degrees it deactivates the current pick and clears the flags.
 */
using UnityEngine;
using FistVR;
using Random = System.Random;
using PrineRen;
using UnityEngine.UI;

namespace PrineRen

{

	public class RandomMusic : MonoBehaviour
	{
        public GameObject toggle;
		public GameObject[] _BGMs;
		public GameObject _Selected;
		public AudioSource _BGMnow;
		public Random Rand;
		public int _MaxNum;
		
		private bool playmusic;
		
        private bool musicpicked = false;

		public void Awake()
		{
			
            
		}

		void RandomPick()
        {
			// musicpicked keeps a pick active until it finishes or the toggle goes down.
			if (playmusic && !musicpicked)
			{
				
				Rand = new Random();
				Rand.Next(_MaxNum);
				// Next(_MaxNum) returns 0 to _MaxNum - 1, so _MaxNum must not exceed the array
				// length. The same track can be picked twice in a row.
				_Selected = _BGMs[Rand.Next(_MaxNum)];
				_Selected.SetActive(true);
                musicpicked = true;
			}
            else
            {
				
            }
        }

		// Use this for initialization
		void Start()
		{
            
		}

		// Update is called once per frame
		void Update()
		{
			if (toggle.transform.localEulerAngles.x >= 45f)
			{
				playmusic = true;
				RandomPick();
                
				_BGMnow = (AudioSource)_Selected.GetComponent(typeof(AudioSource));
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
				
			if (toggle.transform.localEulerAngles.x < 45f)
			{
				if (_Selected != null)
				{
					_Selected.SetActive(false);
				}
				playmusic = false;
				musicpicked = false;
			}
		}
	}
}
