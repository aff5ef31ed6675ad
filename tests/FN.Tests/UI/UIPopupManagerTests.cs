/*
 * Takes one alert popup through request, open, right-button close and a second request. Labels set
 * before opening read back uppercased, and the message's <br> becomes a newline. Once closed, the
 * same alert comes back from Request with its window and an empty message.
 */
using DORDANOR.Art.UI;
using UnityEngine;
using Xunit;

public class UIPopupManagerTests : PlayerTest
{
	[Fact]
	public void AnAlertShowsItsLabelsClosesOnTheRightButtonAndIsReused()
	{
		UIPopupAlert alert = (UIPopupAlert)UIPopupManager.Instance.Request("Alert");
		UIPopupWindow window = alert.window;
		bool clicked = false;
		alert.message = "Sensor<br>lost";
		window.headerLabel = "Warning";
		window.rightButtonLabel = "Ok";
		window.onRightButtonClick.AddListener(() => clicked = true);

		UIPopupManager.Instance.Open(alert);
		Assert.True(EngineLoop.RunUntil(() => UIPopupManager.Instance.activePopups.Contains(alert), 2f));

		Assert.True(alert.gameObject.activeInHierarchy);
		Assert.Same(window.body, alert.transform.parent);
		Assert.Equal("WARNING", window.headerLabel);
		Assert.Equal("OK", window.rightButtonLabel);
		Assert.Equal("Sensor\nlost", alert.message);

		// Invoking the button's onClick runs the listener added before Open.
		window.rightButton.onClick.Invoke();

		Assert.True(clicked);
		Assert.True(EngineLoop.RunUntil(() => !window.gameObject.activeSelf, 2f));
		Assert.Empty(UIPopupManager.Instance.activePopups);
		Assert.False(alert.gameObject.activeSelf);

		UIPopupContent again = UIPopupManager.Instance.Request("Alert");

		Assert.Same(alert, again);
		Assert.Same(window, again.window);
		Assert.Equal("", alert.message);
	}
}
