/*
 * HookProbe records each UIComponent hook by name as it runs. The test creates a probe panel, then
 * closes it, opens it and deactivates it directly. It checks the exact order of hooks, the flags
 * each Opened and Closed hook received and the final state.
 */
using System.Collections.Generic;
using DORDANOR.UI;
using UnityEngine;
using Xunit;

/// <summary>A panel that notes its hooks in the order they run.</summary>
public class HookProbe : UIComponent
{
	public readonly List<string> hooks = new List<string>();

	protected override void OnInitialized() => hooks.Add("Initialized");
	protected override void OnBeforeActivating() => hooks.Add("BeforeActivating");
	protected override void OnBeforeOpening() => hooks.Add("BeforeOpening");
	protected override void OnOpened(bool calledFromOnEnable) => hooks.Add("Opened " + calledFromOnEnable);
	protected override void OnBeforeClosing() => hooks.Add("BeforeClosing");
	protected override void OnClosed(bool calledFromOnDisable) => hooks.Add("Closed " + calledFromOnDisable);
}

public class UIComponentTests : PlayerTest
{
	[Fact]
	public void OpensAndClosesWithItsHooksInOrder()
	{
		// Creating the root activates it, which gives the first two entries: "Initialized" and
		// then "Opened True" from its enable.
		HookProbe panel = SceneBuilder.CreateRoot("Panel", typeof(HookProbe)).GetComponent<HookProbe>();
		bool actionRan = false;

		// Closing gives "BeforeClosing" and "Closed False" and deactivates the object.
		panel.Close(false);
		Assert.False(panel.gameObject.activeSelf);
		Assert.Equal(UIComponent.State.Closed, panel.CurrentState);

		// Opening gives "BeforeActivating", "BeforeOpening" and "Opened False", and runs the given
		// action.
		panel.Open(false, () => actionRan = true, null, null, null, null, null);
		Assert.True(panel.IsOpen);
		Assert.True(actionRan);

		// Deactivating the object directly gives "Closed True" through its disable.
		panel.gameObject.SetActive(false);

		Assert.Equal(new[] { "Initialized", "Opened True", "BeforeClosing", "Closed False", "BeforeActivating", "BeforeOpening", "Opened False", "Closed True" }, panel.hooks);
		Assert.Equal(UIComponent.State.Closed, panel.CurrentState);
	}
}
