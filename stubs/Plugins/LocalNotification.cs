// Stand-in for the phone notifications add-on: it keeps each notification sent and prints it.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LocalNotification
{
    public class Notification
    {
        public int id;
        public long delayMs;
        public string title, message, action;
    }

    public static readonly List<Notification> Sent = new List<Notification>();

    public static void RegisterForNotifications() { }

    /// <summary>
    /// Schedules nothing, unlike the add-on; colour, sound, vibration, lights and icon are ignored.
    /// </summary>
    public static void SendNotification(int id, long delayMs, string title, string message, Color32 bgColor, string action,
        bool sound, bool vibrate, bool lights, string bigIcon)
    {
        Sent.Add(new Notification { id = id, delayMs = delayMs, title = title, message = message, action = action });
        Console.WriteLine("notification " + id + ": " + title + " - " + message + " -> " + action);
    }
}
