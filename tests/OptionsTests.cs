/*
 * Drives the game through Play as a user would, pressing buttons by object name, and checks panel
 * states, texts, renderer flags, mesh names, volumes and the captured log. The tests cover the
 * rules panel in the lite and the full edition, settings that carry into a game and into a later
 * run, and the info panels with the links they open. Each test begins a new run through
 * Play.ToSetup, Boot or FullEdition, which reset the controller, the engine and the static
 * settings.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Rules, settings that last, info panels.</summary>
public class OptionsTests
{
	/// <summary>
	/// Gives the name of the mesh on the piece's MeshFilter; the quality toggles are checked
	/// through it, as rook4 or rook1.
	/// </summary>
	static string Mesh(string piece)
	{
		return Play.Get<MeshFilter>(piece).mesh.name;
	}

	[Fact]
	public void RulesChangeGameAndTurnLengthWithinWhatTheEditionAllows()
	{
		Play.ToSetup();
		Play.Do("press EditRules");
		Assert.True(Play.Shown("rulesPanel"));
		Assert.True(Play.Get<UIRadioBtn>("cbTurns5").Value);
		Assert.True(Play.Get<UIRadioBtn>("cbTurnLen3").Value);
		Play.Do("press cbTurns3");
		// In the lite edition this press leaves the game length at 5.
		Assert.Equal(5, Globals.gameLength);
		Play.Do("press RulesDone");
		Assert.False(Play.Shown("rulesPanel"));

		// The full choice, from behind the lite check.
		Play.Boot();
		// This is set after Boot because Boot restores the statics of Globals to their first
		// captured values, which would undo an earlier change.
		Globals.liteIsEnabled = 0;
		Play.PastIntro();
		Play.Do("press EditRules");
		Assert.True(Play.Get<UIRadioBtn>("cbTurns3").Value);
		Play.Do("press cbTurns1");
		Assert.Equal("90 turn game, 75 second turns to start", Play.Text("theGameDesc3"));
		Assert.True(Play.Find("theGameDesc3").renderer.enabled);
		Play.Do("press cbTurnLen0");
		Assert.Equal("90 turn game, Unlimited length turns", Play.Text("theGameDesc3"));
		Assert.False(Play.Get<UIRadioBtn>("cbTurnLen3").Value);
		// Reset brings back 40 turns and 75-second turns, hides the description and closes the
		// panel.
		Play.Do("press RulesReset");
		Assert.Equal("40 turn game, 75 second turns to start", Play.Text("theGameDesc3"));
		Assert.False(Play.Find("theGameDesc3").renderer.enabled);
		Assert.False(Play.Shown("rulesPanel"));

		Play.Do("press EditRules");
		Play.Do("press cbTurns1");
		Play.Do("press RulesDone");
		Play.StartLocalGame();
		// The 90-turn choice reaches the game as the total in the turn count.
		Assert.Equal("Turn 1/90", Play.Text("turnText"));
	}

	[Fact]
	public void SettingsChangeWhatTheyNameAndLastIntoTheGameAndTheNextRun()
	{
		// The same folder goes to the second ToSetup below, so the later run reads what this one
		// saved.
		string data = Directory.CreateTempSubdirectory("game").FullName;
		Play.ToSetup(data);
		Play.Seats(1, 0, 1, 0);
		Play.Do("press Settings");
		Play.Do("press TogglePieceQuality");
		Assert.Equal("rook4", Mesh("Piece101"));
		Play.Do("press ToggleEnvEffects");
		Assert.Equal(0, Globals.envEffects);
		Play.Do("slide musicVolSlider 0.2");
		// Slider 0.2 gives volume 0.05 and slider 0.4 later gives 0.1, a quarter of the slider
		// value, compared to three decimal places.
		Assert.Equal(0.05f, Play.Get<AudioSource>("Soundtrack").volume, 3);
		Play.Do("slide sfxVolSlider 0.3");
		// The tips follow the setting, Off on a first run.
		Assert.False(Play.Find("Arrow1").renderer.enabled);
		Play.Do("press ToggleGettingStarted");
		Assert.True(Play.Find("Arrow1").renderer.enabled);

		// Still in force in the game, where the tools panel's page 2 changes them again.
		Play.StartLocalGame();
		// Frames run until the game's piece shows the mesh that was chosen on the setup screen.
		Assert.True(Play.Until(() => Mesh("Piece141") == "rook4"));
		Assert.False(Play.Find("fire").particleEmitter.emit);
		Assert.Equal(0.3f, Globals.sfxVol, 3);
		Play.Do("press ToggleToolsPanel");
		Play.Do("press ShowPage2");
		Assert.EndsWith("Ultra", Play.Get<UIButton>("rendQualB").Text);
		Play.Do("press TogglePieceQuality");
		Assert.Equal("rook1", Mesh("Piece141"));
		Play.Do("press ToggleEnvEffects");
		Assert.True(Play.Find("fire").particleEmitter.emit);
		Play.Do("slide musicVolSlider 0.4");
		Assert.Equal(0.1f, Play.Get<AudioSource>("Soundtrack").volume, 3);

		// The next run of the program.
		Play.ToSetup(data);
		Assert.Equal("rook1", Mesh("Piece101"));
		Assert.Equal(0.1f, Play.Get<AudioSource>("Soundtrack").volume, 3);
		Assert.Equal(1, Globals.envEffects);
		Assert.True(Play.Until(() => Play.Find("Arrow1").renderer.enabled));
		Assert.True(Play.Shown("gettingStartedPanel"));
	}

	[Fact]
	public void InfoPanelsComeAndGoAndOpenTheirLinks()
	{
		Play.ToSetup();
		Play.Do("press About");
		Assert.True(Play.Shown("aboutPanel"));
		Assert.True(Play.Find("CreditsLine1").renderer.enabled);
		Play.Do("press ShowStory1");
		Assert.True(Play.Find("StoryLine1").renderer.enabled);
		Assert.False(Play.Find("CreditsLine1").renderer.enabled);
		Play.Do("press ShowStory2");
		Assert.True(Play.Find("StoryLine2").renderer.enabled);
		Assert.False(Play.Find("StoryLine1").renderer.enabled);

		Play.Do("press Feedback");
		Assert.True(Play.Shown("feedbackPanel"));
		Assert.False(Play.Shown("aboutPanel"));
		Play.Do("press HowToPlay");
		Assert.False(Play.Shown("feedbackPanel"));
		Play.Do("press GoToTwitter");
		// Play.Log holds what Debug.Log wrote during this run.
		Assert.Contains("OpenURL http://game.example/howtoplay", Play.Log);
		Assert.Contains("OpenURL http://www.twitter.com/SampleGame", Play.Log);
		Play.Do("press TellAFriend");
		Play.Do("press RateAndReview");
		Assert.Contains("OpenURL http://game.example/links/tellafriend", Play.Log);
		Assert.Contains("OpenURL http://game.example/links/appstoreratelite", Play.Log);

		Play.Do("press Upgrade");
		Play.Do("press GettingStarted");
		Assert.True(Play.Shown("upgradePanel"));
		Assert.True(Play.Shown("gettingStartedPanel"));
		Play.Do("press Settings");
		Assert.True(Play.Shown("settingsPanel"));
		Assert.False(Play.Shown("upgradePanel"));
		Assert.False(Play.Shown("gettingStartedPanel"));
		Play.Do("press SettingsDone");
		Assert.False(Play.Shown("settingsPanel"));

		// The full edition rates the full app.
		Play.FullEdition(null);
		Play.Do("press RateAndReview");
		// The trailing newline keeps the lite link, which begins with this one, from matching, and
		// carriage returns are dropped so the check holds with either line ending.
		Assert.Contains("OpenURL http://game.example/links/appstorerate\n", Play.Log.Replace("\r", ""));
	}
}
