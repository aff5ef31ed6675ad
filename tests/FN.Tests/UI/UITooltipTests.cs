/*
 * Hovers a tooltip with a simulated mouse pointer and follows the entry made on enter. The entry
 * stays transparent for the first frames, then fades in with the text. It is removed at once on
 * exit and deactivated soon after.
 */
using DORDANOR.EventHandlers;
using DORDANOR.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class UITooltipTests : PlayerTest
{
	[Fact]
	public void ShowsItsTextWhileTheMouseRestsOnItAndHidesWhenItLeaves()
	{
		UITooltip tooltip = SceneBuilder.CreateRoot("Hint", typeof(UITooltip)).GetComponent<UITooltip>();
		tooltip.Text = "Shot 3";
		PointerEventHandler handler = tooltip.GetComponentInChildren<PointerEventHandler>();
		// pointerId -1 is Unity's left mouse button; this same event object is the key into
		// ActiveTooltips.
		PointerEventData mouse = new PointerEventData(EventSystem.current) { pointerId = -1, position = new Vector2(400f, 300f) };

		handler.OnPointerEnter(mouse);
		UITooltipEntry entry = tooltip.ActiveTooltips[mouse];
		EngineLoop.RunFrames(2);
		Assert.Equal(0f, entry.GetComponent<CanvasGroup>().alpha);

		Assert.True(EngineLoop.RunUntil(() => entry.GetComponent<CanvasGroup>().alpha == 1f, 3f));
		Assert.Equal("Shot 3", entry.Text);

		handler.OnPointerExit(mouse);

		Assert.Empty(tooltip.ActiveTooltips);
		Assert.True(EngineLoop.RunUntil(() => !entry.gameObject.activeSelf, 2f));
		Assert.DoesNotContain(entry, UITooltipManager.Instance.ActiveTooltips);
	}
}
