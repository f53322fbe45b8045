using FistVR;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Windows.Speech;
using System.Linq;



namespace PrineRen
{
    /// <summary>
    /// Voice phrases set isBMPT, and every physics step FixedUpdate shows BMPTMesh and hides the
    /// default turret spid.t, or the reverse.
    /// </summary>
    public class BMPTSwtich : MonoBehaviour
    {
        KeywordRecognizer keyword;
        Dictionary<string, Action> dic = new Dictionary<string, Action>();

        public SpawnID spid;

        private void Start()
        {
            dic.Add("Switch. BMPT.", IsBMPT);
            dic.Add("Switch. Tank.", IsntBMPT);

            // The recognizer takes its phrases from the dictionary keys, so a phrase must be added
            // to dic before this line to be heard.
            keyword = new KeywordRecognizer(dic.Keys.ToArray());
            keyword.OnPhraseRecognized += Keyword_OnPhraseRecognized;
            keyword.Start();
        }

        private void Keyword_OnPhraseRecognized(UnityEngine.Windows.Speech.PhraseRecognizedEventArgs args)
        {
            Debug.Log(args.text);
            // The recognized text is used directly as the dictionary key, so it must match a
            // phrase added in Start exactly.
            dic[args.text].Invoke();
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


        public GameObject BMPTMesh;
        private void FixedUpdate()
        {
            // if BMPT -> BMPT 메시만 활성화 및 기본 메시 비활성화
            if (isBMPT)
            {
                if (BMPTMesh != null)
                {
                    BMPTMesh.SetActive(true);
                }
                // spid.t stays null until SpawnID finds the spawned turret, so only BMPTMesh is
                // toggled before then.
                if (spid.t != null)
                {
                    spid.t.SetActive(false);
                }
            }
            // else -> BMPT 메시 비활성화 및 기본 모드로 돌아가기.
            else if (!isBMPT)
            {
                if (BMPTMesh != null)
                {
                    BMPTMesh.SetActive(false);
                }
                if (spid.t != null)
                {
                    spid.t.SetActive(true);
                }
            }
        }
    }
}
