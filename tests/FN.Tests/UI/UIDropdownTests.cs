/*
 * Tests a dropdown instantiated from a resource prefab. Listeners record each selection change as
 * joined indexes and joined item texts. The test then adds items, opens the entry list and toggles
 * an entry. Finally it selects by index and unselects by text, checking both change sequences and
 * the final toggle states.
 */
using System.Collections.Generic;
using System.Linq;
using DORDANOR.UI;
using DORDANOR.Utilities.ObjectPooling;
using UnityEngine;
using Xunit;

public class UIDropdownTests : PlayerTest
{
	[Fact]
	public void AddsSelectsAndUnselectsItemsAndReportsTheSelection()
	{
		// Instantiated as a copy, so changes to it leave the resource prefab untouched.
		UIDropdown dropdown = Object.Instantiate((UIDropdown)Resources.Load("UI/TwoOfThreeDropdown", typeof(UIDropdown)));
		var indexes = new List<string>();
		var items = new List<string>();
		dropdown.OnSelectedIndexesChanged.AddListener(selected => indexes.Add(string.Join(",", selected)));
		dropdown.OnSelectedItemsChanged.AddListener(selected => items.Add(string.Join(",", selected.Select(item => item.Text))));

		dropdown.AddItem("Prone", false);
		dropdown.AddItem("Kneeling", false);
		dropdown.AddItem("Standing", true);
		dropdown.Open();
		List<UIDropdownEntry> entries = dropdown.DropdownEntrySelector.DropdownEntries;

		Assert.True(dropdown.DropdownEntrySelector.IsOpen);
		// The entries shown are taken from an object pool.
		Assert.NotNull(ObjectPoolManager.Instance.GetObjectPoolFromGameObject(entries[0].gameObject));
		Assert.Equal(new[] { "Prone", "Kneeling", "Standing" }, entries.Select(entry => entry.Text));
		Assert.Equal(new[] { false, false, true }, entries.Select(entry => entry.Toggle.isOn));

		entries[0].Toggle.isOn = true;
		// Toggling an entry on also closes the entry list.
		Assert.False(dropdown.DropdownEntrySelector.IsOpen);

		dropdown.SelectItem(1);
		dropdown.UnselectItem("Prone");

		// Trace: adding selected "Standing" gives 2, toggling "Prone" gives 2,0, selecting index 1
		// gives 0,1 (index 2 is no longer selected), and unselecting "Prone" leaves 1.
		Assert.Equal(new[] { "2", "2,0", "0,1", "1" }, indexes);
		Assert.Equal(new[] { "Standing", "Standing,Prone", "Prone,Kneeling", "Kneeling" }, items);
		Assert.Equal(new[] { false, true, false }, entries.Select(entry => entry.Toggle.isOn));
	}
}
