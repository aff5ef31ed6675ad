using System.Collections.Generic;
using System.Linq;
using DORDANOR.UI;
using UnityEngine;
using Xunit;

public class UIDropdownTests : PlayerTest
{
	[Fact]
	public void AddsSelectsAndUnselectsItemsAndReportsTheSelection()
	{
		UIDropdown dropdown = Object.Instantiate((UIDropdown)Resources.Load("UI/TwoOfThreeDropdown", typeof(UIDropdown)));
		var indexes = new List<string>();
		var items = new List<string>();
		dropdown.OnSelectedIndexesChanged.AddListener(selected => indexes.Add(string.Join(",", selected)));
		dropdown.OnSelectedItemsChanged.AddListener(selected => items.Add(string.Join(",", selected.Select(item => item.Text))));

		dropdown.AddItem("Prone", false);
		dropdown.AddItem("Kneeling", false);
		dropdown.AddItem("Standing", true);
		dropdown.SelectItem("Prone");
		dropdown.SelectItem(1);
		dropdown.UnselectItem("Prone");

		Assert.Equal(new[] { "2", "2,0", "0,1", "1" }, indexes);
		Assert.Equal(new[] { "Standing", "Standing,Prone", "Prone,Kneeling", "Kneeling" }, items);
		Assert.Equal(new[] { "Kneeling" }, dropdown.SelectedItems.Select(item => item.Text));
		Assert.False(dropdown.Items[2].IsSelected);
	}
}
