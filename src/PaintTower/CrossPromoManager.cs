/*
 * Keeps the list of cross-promotion entries and picks one to show. Awake loads the list from the
 * stored DB string, or from a bundled resource if nothing is stored. DownloadCrossPromoData
 * fetches fresh JSON and deletes cached videos for entries that are no longer listed. It then
 * stores the JSON, replaces the list and starts downloading any missing videos.
 * SetRandomCrossPromoData prefers an entry whose video is on disk and otherwise falls back to one
 * with an image resource. The class is not a MonoBehaviour, so every coroutine runs on the owner
 * that callers pass in.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections;
using System;
using BrataRen.Framework.Services;
using BrataRen.CrossPromo;
using System.IO;

namespace BrataRen.PaintTower{

	public class CrossPromoManager: IProvider{

		/// <summary>
		/// Replaced as a whole on load and on each save; every index used below refers to the
		/// current array.
		/// </summary>
		private CrossPromoData[] crossPromoDatas;
        private CrossPromoData currentCrossPromoData;
        private bool isPromoShown;

        static string crossPromoJsonURL = "https://cdn.example/cross-promo/pt/prod/android/crossPromo.json";
       
        #region IProvider
        public void Awake(){
			LoadCrossPromoData();
        }

		public void Start(){
            isPromoShown = false;
        }

        public void Destroy(){

		}
        #endregion
        private void LoadCrossPromoData(){
			//Check DB for crossPromoData
			string data = GameServices.DB.GetString("crosspromodata", string.Empty);	
			// A missing or empty stored value falls back to the JSON bundled with the build.
			if(string.IsNullOrEmpty(data)){
				data = Resources.Load<TextAsset>("GameData/crossPromoAndroid").text;
            }
            crossPromoDatas = JsonConvert.DeserializeObject<CrossPromoData[]>(data);

        }

		private void SaveCrossPromoData(MonoBehaviour owner, string data){
            List<CrossPromoData> crossPromoDataList = JsonConvert.DeserializeObject<List<CrossPromoData>>(data);
            // Runs before crossPromoDatas is replaced, because it needs the old list to find
            // entries missing from the new one; matching uses List.Contains, so it depends on how
            // CrossPromoData compares for equality.
            foreach (CrossPromoData cpData in crossPromoDatas)
            {               
                if(!crossPromoDataList.Contains(cpData)){
                    File.Delete(CrossPromoUtils.GetVideoPath(cpData.appID));
                }
            }
            
            //Save New crossPromo data to db
            GameServices.DB.SetString("crosspromodata", data, true);
            crossPromoDatas = JsonConvert.DeserializeObject<CrossPromoData[]>(data);
            // Video downloads start only after the new list is in place, so they follow the
            // entries just saved.
            owner.StartCoroutine(GameServices.CrossPromoManager.LoadCrossPromoVideos(owner));
        }

		public IEnumerator DownloadCrossPromoData(MonoBehaviour owner){
			WWW www = new WWW(crossPromoJsonURL);
			yield return www;
			// On a network error nothing is stored and the previously loaded list stays in use.
			if(www.error != null){
				Debug.LogError("CrossPromo: WWW error: "+www.error);
			}else{
				SaveCrossPromoData(owner, www.text);
			}
		}

        private IEnumerator LoadCrossPromoVideos(MonoBehaviour owner){
			// Each missing video is awaited before the next one starts, so downloads run one at a
			// time in list order.
			for (int i = 0; i < crossPromoDatas.Length; i++)
			{
                CrossPromoData cpData = crossPromoDatas[i];
                if(!CrossPromoUtils.IsVideoExist(cpData.appID)){
                    CoroutineWithData cd = new CoroutineWithData(owner, DownloadVideo(cpData.videoUrl, cpData.appID));
                    yield return cd.coroutine;
                    Debug.Log("Video Loaded for: " + i);
				}
			}
			yield return null;
        }

        public CrossPromoData GetCurrentCrossPromoData(){
            return currentCrossPromoData;
        }

        private void SetCurrentCrossPromoData(int index){
            currentCrossPromoData = crossPromoDatas[index];
        }

        //Sets random crosspromo data from crossPromoDatas
        public void SetRandomCrossPromoData(){
            bool isImageResourceExist = false;
            // Example with 3 entries: first rolls 1 with no video; second re-rolls 1, 1, then 2,
            // and entry 2 is used if its video exists. With one entry the loop is skipped and
            // second equals first.
            int first = UnityEngine.Random.Range(0, crossPromoDatas.Length);
			if(!CrossPromoUtils.IsVideoExist(crossPromoDatas[first].appID)){
                int second = first;
                while(first == second && crossPromoDatas.Length > 1){
                    second = UnityEngine.Random.Range(0, crossPromoDatas.Length);
                }
                if(!CrossPromoUtils.IsVideoExist(crossPromoDatas[second].appID)){
                    isImageResourceExist = true;
				}else{
					SetCurrentCrossPromoData(second);
				}
			}else{
				SetCurrentCrossPromoData(first);
			}

            // Reached only when neither pick has a video; the first entry with an image resource
            // wins, and if none has one the current entry is left unchanged.
            if(isImageResourceExist){
                for (int i = 0; i < crossPromoDatas.Length; i++)
                {
                    CrossPromoData cpData = crossPromoDatas[i];
					if(CrossPromoUtils.IsImageResourceExist(cpData.appID)){
                        SetCurrentCrossPromoData(i);
						break;
					}
                }
            }
        }

        public CrossPromoData[] GetCrossPromoDatas(){
            return crossPromoDatas;
        }

        public void SetCrossPromoShown(bool shown){
            isPromoShown = shown;
        }

        public bool IsCrossPromoShown(){
            return isPromoShown;
        }

		/// <summary>
		/// Yields false on error and true after the bytes are written to the video path for this
		/// id, so a wrapper coroutine can read the outcome.
		/// </summary>
		private IEnumerator DownloadVideo(string url, string id){
			WWW www = new WWW(url);
			yield return www;
			if (www.error != null){
				Debug.LogError("WWW error: "+www.error);
                yield return false;
			}else{
                File.WriteAllBytes(CrossPromoUtils.GetVideoPath(id), www.bytes);
				yield return true;
			}
        }
        
        

	}
}
