// Stand-in for the device's local notifications (not a real device): it keeps the list of the
// notifications scheduled and shows nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotifications
{
    public static readonly List<KeyValuePair<string, DateTime>> scheduled = new List<KeyValuePair<string, DateTime>>();

    public static void CancelAll()
    {
        scheduled.Clear();
    }

    public static void Schedule(string text, TimeSpan delay)
    {
        scheduled.Add(new KeyValuePair<string, DateTime>(text, DateTime.UtcNow + delay));
        Debug.Log("Notification scheduled in " + delay + ": " + text);
    }
}
