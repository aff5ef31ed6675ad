/*
 * Checks a notification shown with a 0.3 s duration: its <br> becomes a newline, it fades in to
 * full opacity, then closes itself, raising OnClosed, leaving ActiveNotifications and
 * deactivating.
 */
using DORDANOR.UI;
using UnityEngine;
using Xunit;

public class UINotificationManagerTests : PlayerTest
{
	[Fact]
	public void ANotificationWithADurationClosesItselfWhenItRunsOut()
	{
		UINotificationEntry entry = UINotificationManager.Instance.ShowNotification("Connection<br>lost", null, 0.3f);
		bool closed = false;
		entry.OnClosed += () => closed = true;

		Assert.Equal("Connection\nlost", entry.Message);
		Assert.Contains(entry, UINotificationManager.Instance.ActiveNotifications);
		Assert.True(EngineLoop.RunUntil(() => entry.GetComponent<CanvasGroup>().alpha == 1f, 2f));
		// Reaching full opacity comes before the 0.3 s run-out closes it.
		Assert.False(closed);

		Assert.True(EngineLoop.RunUntil(() => closed, 3f));
		Assert.DoesNotContain(entry, UINotificationManager.Instance.ActiveNotifications);
		Assert.False(entry.gameObject.activeSelf);
	}
}
