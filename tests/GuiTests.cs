using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GuiTests
{
	static string NewFolder()
	{
		return Path.Combine(Path.GetTempPath(), "iMagicka-gui-" + Guid.NewGuid().ToString("N"));
	}

	/// The shown window of the type (instances under the GUI root).
	static T Shown<T>() where T : Component
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// Clicks the widget at the path under the component's object, as a finger would, and lets a few frames run.
	static void Click(Component root, string path)
	{
		Transform widget = root.transform.Find(path);
		Assert.True(widget != null, "no widget " + path + " under " + root.name);
		UICamera.Click(widget.gameObject);
		Engine.Run(3);
	}

	static void ClickMenu(string button)
	{
		Click(Shown<MainMenuGui>(), button);
	}

	static string Text(Component root, string path)
	{
		return root.transform.Find(path).GetComponent<UILabel>().text;
	}

	// J5
	[Fact]
	public void OptionsChangeSettingsThatPersistAcrossRuns()
	{
		string folder = NewFolder();
		Boot.Start(folder);
		ClickMenu("Options");
		OptionsScreen options = Shown<OptionsScreen>();
		Assert.True(options);

		Click(options, "Music");
		Click(options, "Sound");
		Click(options, "Quality");
		Click(options, "Difficulty");

		GameSettings settings = Services.GameSettings;
		Assert.True(settings.MuteMusic);
		Assert.True(settings.MuteSound);
		Assert.Equal(GraphicsQuality.iPad1, settings.GraphicsQuality);
		Assert.Equal(DifficultySetting.Hard, settings.Difficulty);
		Assert.Equal(Services.TextFetcher.Fetch("Options_Music_Off"), Text(options, "Music/Label"));
		Assert.Equal(Services.TextFetcher.Fetch("Options_Graphic_iPad1"), Text(options, "Quality/Label"));
		Assert.Equal("English", Text(options, "Language/Label"));
		Assert.Equal("UKEnglish", options.transform.Find("Language/Flag").GetComponent<UISprite>().spriteName);

		Click(options, "Back");
		Assert.False(options.gameObject.activeSelf);

		Boot.Start(folder);
		settings = Services.GameSettings;
		Assert.True(settings.MuteMusic);
		Assert.True(settings.MuteSound);
		Assert.Equal(GraphicsQuality.iPad1, settings.GraphicsQuality);
		Assert.Equal(DifficultySetting.Hard, settings.Difficulty);
	}
}
