using Assets.Source.GameObjects;
using DORDANOR.UI;
using UnityEngine;

namespace DORDANOR.FN.UI
{
	/// <summary>
	/// Dropdown of the comment colours: one item per colour of Comment.Colors, in that order, shown
	/// as a coloured square.
	/// </summary>
	[RequireComponent(typeof(UIDropdown))]
	public class CommentColorCodeDropdown : MonoBehaviour
	{
		private UIDropdown dropdown;

		public UIDropdown Dropdown
		{
			get
			{
				if (dropdown == null)
				{
					dropdown = GetComponent<UIDropdown>();
				}
				return dropdown;
			}
		}

		/// <summary>
		/// The colour of the first selected item, or the default comment colour when none is.
		/// </summary>
		public Color SelectedColor
		{
			get
			{
				return Dropdown.SelectedIndexes.Count > 0 ? Comment.Colors[Dropdown.SelectedIndexes[0]] : Comment.DefaultColor;
			}
		}

		private void Awake()
		{
			for (int i = 0; i < Comment.Colors.Length; i++)
			{
				Color32 color = Comment.Colors[i];
				Dropdown.AddItem(string.Format("<color=#{0:X2}{1:X2}{2:X2}>\u25A0</color>", color.r, color.g, color.b), i == 0, false);
			}
		}
	}
}
