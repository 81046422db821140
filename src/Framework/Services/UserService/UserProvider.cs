using System;

namespace BrataRen.Framework.Services.UserService {

	public interface IUserService {
		string GetUserID();
	}

	/// <summary>
	/// Makes the user's id on the first launch and keeps it in the DB.
	/// </summary>
	public class UserProvider : IUserService, IProvider {

		private const string USER_ID = "userid";

		public void Awake(){
			if (!GameServices.DB.HasKey(USER_ID)) {
				GameServices.DB.SetString(USER_ID, Guid.NewGuid().ToString(), true);
			}
		}

		public void Start(){}

		public void Destroy(){}

		public string GetUserID(){
			return GameServices.DB.GetString(USER_ID, string.Empty);
		}
	}
}
