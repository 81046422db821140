using System.IO;
using UnityEngine;

namespace BrataRen.CrossPromo {

	// a promoted game: its app id and the address of its video
	public struct CrossPromoData {
		public string appID;
		public string videoUrl;
	}

	public enum CrossPromoType {
		VIDEO,
		IMAGE
	}

	public static class CrossPromoUtils {

		// where the video of an app is kept
		public static string GetVideoPath(string appID){
			return Path.Combine(Application.persistentDataPath, appID + ".mp4");
		}

		public static bool IsVideoExist(string appID){
			return File.Exists(GetVideoPath(appID));
		}

		// an image of the app is bundled in Resources/CrossPromo
		public static bool IsImageResourceExist(string appID){
			return Resources.Load<Sprite>("CrossPromo/" + appID) != null;
		}
	}
}
