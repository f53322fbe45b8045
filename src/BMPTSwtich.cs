using UnityEngine;
using UnityEngine.Windows.Speech;
using FistVR;
using PrineRen;
using System.Collections.Generic;
using System.Linq;

namespace PrineRen

{
	public class BMPTSwtich : MonoBehaviour
	{
		
		KeywordRecognizer phraseRecognizer;

        public SpawnID spid;
		public GameObject BMPTMesh;

        Dictionary<string, System.Action> phraseActions = new Dictionary<string, System.Action>();
			
		
		void Start ()
		{
			
            // The recognizer returns these exact strings, and they are used as keys in phraseActions.
            // KeywordRecognizer works only on Windows.
            phraseActions.Add("Switch. BMPT.", IsBMPT);
            phraseActions.Add("Switch. Tank.", IsntBMPT);

            phraseRecognizer = new KeywordRecognizer(phraseActions.Keys.ToArray());            

            phraseRecognizer.OnPhraseRecognized += Keyword_OnPhraseRecognized;
            
            phraseRecognizer.Start();
		    
		}

        private void Keyword_OnPhraseRecognized(PhraseRecognizedEventArgs args)
        {
            Debug.Log(args.text);
            // A phrase with no handler in phraseActions would throw here. Every phrase passed to the
            // recognizer comes from phraseActions.Keys.
            phraseActions[args.text].Invoke();
        }
		public bool isBMPT = false;

        public void IsntBMPT()
		{
            isBMPT = false;
        }

        public void IsBMPT()
		{
			isBMPT = true;
        }
        
		/// <summary>
		/// Visibility is enforced every physics step. BMPTMesh and spid.t are always shown opposite
		/// to each other, following isBMPT.
		/// </summary>
		void FixedUpdate ()
		{
			if(isBMPT)
			{
				if(BMPTMesh != null)
				{
					BMPTMesh.SetActive(true);
				}
				if(spid.t != null)   
				{
					spid.t.SetActive(false);	
				}
				
				
			}
			else if(!isBMPT)
			{
				if(BMPTMesh != null)
				{
					BMPTMesh.SetActive(false);
				}
				if(spid.t != null)   
				{
					spid.t.SetActive(true);	
				}
				
			}
		}

		/// <summary>
		/// The recognizer is stopped and released with the switch, as the crew's are.
		/// </summary>
		private void OnDestroy()
		{
			phraseRecognizer.Stop();
			phraseRecognizer.OnPhraseRecognized -= Keyword_OnPhraseRecognized;
			phraseRecognizer.Dispose();
		}
	}
}
