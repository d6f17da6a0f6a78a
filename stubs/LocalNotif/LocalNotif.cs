// Stand-in for the device's local notifications (global LocalNotif): scheduled notifications are kept in a list, nothing is shown.
using System;
using System.Collections.Generic;

public static class LocalNotif
{
	public sealed record Notification(int Id, string Title, string Text, DateTime FireTimeUtc);

	static readonly List<Notification> s_scheduled = new List<Notification>();

	public static IReadOnlyList<Notification> Scheduled
	{
		get { return s_scheduled; }
	}

	// A new notification with the id of a pending one replaces it.
	public static void SendNotification(int id, string title, string text, int delayMs)
	{
		CancelNotification(id);
		s_scheduled.Add(new Notification(id, title, text, DateTime.UtcNow.AddMilliseconds(delayMs)));
	}

	public static void CancelNotification(int id)
	{
		s_scheduled.RemoveAll(n => n.Id == id);
	}
}
