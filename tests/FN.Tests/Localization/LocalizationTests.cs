using DORDANOR.UI;
using I2.Loc;
using UnityEngine;
using Xunit;

public class LocalizationTests : PlayerTest
{
	[Fact]
	public void LanguageChangeTranslatesTermsAndRaisesOnLocalizeEvent()
	{
		int raised = 0;
		LocalizationManager.OnLocalizeCallback count = () => raised++;
		LocalizationManager.OnLocalizeEvent += count;
		try
		{
			Assert.Equal("English", LocalizationManager.CurrentLanguage);
			Assert.Equal("Yes", ScriptLocalization.ScriptAccess.YES);

			LocalizationManager.CurrentLanguage = "Spanish";
			Assert.Equal(1, raised);
			Assert.Equal("Sí", ScriptLocalization.ScriptAccess.YES);

			// A language the data does not hold changes nothing.
			LocalizationManager.CurrentLanguage = "German";
			Assert.Equal("Spanish", LocalizationManager.CurrentLanguage);
			Assert.Equal(1, raised);
		}
		finally
		{
			LocalizationManager.OnLocalizeEvent -= count;
			LocalizationManager.CurrentLanguage = "English";
		}
	}

	[Fact]
	public void LocalizeDropdownTranslatesItsItemAndFollowsTheLanguage()
	{
		UIDropdown dropdown = Object.Instantiate((UIDropdown)Resources.Load("Localization/BodyPositionDropdown", typeof(UIDropdown)));
		try
		{
			Assert.Equal("Kneeling", dropdown.Items[1].Text);
			Assert.Equal("ScriptAccess/PRONE", dropdown.Items[0].Text);

			LocalizationManager.CurrentLanguage = "French";
			Assert.Equal("À genoux", dropdown.Items[1].Text);
		}
		finally
		{
			LocalizationManager.CurrentLanguage = "English";
		}
	}

	[Fact]
	public void TitleCaseCapitalizesEveryWordButKeepsCapitals()
	{
		Assert.Equal("Discovering Ports", ScriptLocalization.ScriptAccess.DISCOVERING_PORTS.TitleCase());
		Assert.Equal("Download From FN Expert", ScriptLocalization.ScriptAccess.DOWNLOAD_FROM_FN_EXPERT.TitleCase());
	}
}
