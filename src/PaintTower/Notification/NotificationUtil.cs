using System;

namespace BrataRen.PaintTower.Notification {

	public static class NotificationUtil {

		// cancels the pending local notifications and schedules the come-back reminder again
		public static void ResetNotifications(){
			LocalNotifications.CancelAll();
			LocalNotifications.Schedule("Your tower is waiting for you. Come back and build it higher!", TimeSpan.FromDays(1));
		}
	}
}
