// Stand-in for the MobileNative phone bridge: each call prints what it would hand the phone.
using System;

public static class MobileNative
{
	public static void ScheduleNotification(long delay, string title, string message, int coinsBonus)
	{
		Console.Out.WriteLine("Notification scheduled in " + delay + ": \"" + title + "\" \"" + message + "\" bonus " + coinsBonus);
	}

	public static void HideLoading()
	{
		Console.Out.WriteLine("Loading indicator hidden");
	}

	public static void ShareImageBytes(byte[] bytes, string message)
	{
		Console.Out.WriteLine("Share image: " + (bytes == null ? 0 : bytes.Length) + " bytes, \"" + message + "\"");
	}
}
