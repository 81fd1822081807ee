/*
 * Runs the game's main menu: a four-way menu picked by holding the gamepad stick or D-pad toward
 * one of four labels, while the shared background avatar plays a matching animation. LoadContent
 * loads assets, lays out the labels around the title-safe area, reads saved options and registers
 * timers. Those timers fetch the player's current and target highscores and show a one-time
 * sharing warning. Timers only advance when Update calls timers.Update, so every timer callback
 * runs from Update after LoadContent. HandleInput acts on the selection, Update watches trial and
 * save-device state, and Draw renders the scores, labels and purchase prompt.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Globalization;
using System.IO;
using Utility;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Extensions;
using EasyStorage;


namespace AvatarFind
{
    /// <summary>
    /// The main menu screen is the first thing displayed when the game starts up.
    /// </summary>
    class MainMenuScreen : GameScreen
    {
	/// <summary>
	/// Scale applied to all four menu labels, both when centring Play and Exit in LoadContent and
	/// when drawing them.
	/// </summary>
	const float scale = 1.5f;
	private SoundEffect menuMove;
	private SoundEffect menuSelect;
	/// <summary>
	/// None means no direction is held; HandleInput sets it whenever the stick and D-pad are
	/// neutral.
	/// </summary>
	private enum CurrentSelection { None, Play, Highscores, Extras, Exit }
	CurrentSelection currentSelection = CurrentSelection.None;

	TimerCollection timers = new TimerCollection();
	/// <summary>
	/// Set by UpdateScores; Draw shows "--" for either score while it equals -1.
	/// </summary>
	int targetScore;
	/// <summary>
	/// Unscaled width of targetScore's text, remeasured on each UpdateScores so Draw can
	/// right-align the number.
	/// </summary>
	Vector2 targetScoreSize;
	Vector2 targetScoreSizeString;
	int currentScore;
	Texture2D savingIcon;
	/// <summary>
	/// Stays false until the first score timer fires, which keeps Draw showing the spinning icons
	/// or dashes.
	/// </summary>
	bool foundScores = false;

	/// <summary>
	/// Indexed 0 Play, 1 Highscores, 2 Exit, 3 Extras, matching the Draw calls.
	/// </summary>
	Vector2[] menuPositions = new Vector2[4];

	TextGlyphs textGlyphX = new TextGlyphs();
	
	     /// <summary>
	/// Constructor sets the transition time.
	/// </summary>
	public MainMenuScreen()
        {
		TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

	/// <summary>
	/// This gets called when the screen is loaded
	/// </summary>
	public override void LoadContent()
	{
		savingIcon = ScreenManager.Game.Content.Load<Texture2D>("Textures/savingIcon");
		menuMove = ScreenManager.Game.Content.Load<SoundEffect>("Sounds/MenuUp");
		menuSelect = ScreenManager.Game.Content.Load<SoundEffect>("Sounds/MenuSelect");

		Rectangle safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;
		if(Guide.IsTrialMode == true)
			timers.Create(0.25f, true, (Timer timer) => { Engine.wasTrialMode = Guide.IsTrialMode; });
		textGlyphX.LoadContent(ScreenManager.Game.Content, ScreenManager.Game.GraphicsDevice);
		textGlyphX.Color = Color.Black;
		textGlyphX.Text = "[X] Purchase?";
		textGlyphX.Position = new Vector2(150, 500);
		textGlyphX.ButtonScale = 0.75f;

		Vector2 playTextSize = ScreenManager.Font.MeasureString("Play");
		
		// Centres the scaled label horizontally: with a centre X of 640 and a "Play" width of 40,
		// the scaled width is 60, so X = 640 - 30 = 610.
		menuPositions[0] = new Vector2(safeArea.Center.X - ((playTextSize.X * scale) / 2), safeArea.Y + 50);

		Vector2 highscoreTextSize = ScreenManager.Font.MeasureString("Highscores");

		// Offsets by the unscaled text width plus 200 from the right edge, at the vertical centre.
		menuPositions[1] = new Vector2(safeArea.Right - highscoreTextSize.X - 200, safeArea.Center.Y);

		Vector2 exitTextSize = ScreenManager.Font.MeasureString("Exit");

		// Places Exit 85 pixels above the bottom of the safe area, centred like Play.
		menuPositions[2] = new Vector2(safeArea.Center.X - ((exitTextSize.X * scale) / 2), safeArea.Bottom - 35 - 50);

		menuPositions[3] = new Vector2(safeArea.Left + 200, safeArea.Center.Y);

		BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.MainMenu;

		LoadOptions();

		// Score fetching is scheduled only for an online, non-guest player; for others foundScores
		// stays false and Draw shows dashes.
		if (LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).OnlineEnabledAndNotGuest())
		{
			// First fetch after 1.5 seconds, which also flips foundScores so Draw switches from
			// the loading icons to numbers.
			timers.Create(1.5f, false, (Timer timer) =>
			{
				UpdateScores();
				foundScores = true;
			});
			timers.Create(20, true, (Timer timer) =>
			{
				UpdateScores();
			});
		}

		targetScoreSizeString = this.ScreenManager.Font.MeasureString("Target highscore");

		// The static flag limits the warning to the first MainMenuScreen that qualifies, since
		// later instances see it already set.
		if (!hasShowedPriviledgesWarning && LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).OnlineEnabledAndNotGuest() == false)
		{
			timers.Create(0.25f, false, (Timer timer) => {
				string message = "";
				if (Guide.IsTrialMode == true)
				{
					message = TextHelper.WrapText(ScreenManager.Font, "Highscore sharing is disabled during trial mode. Purchase the full game to get access.", 800);
				}
				else
				{
					message = TextHelper.WrapText(ScreenManager.Font, "Our spidey sense knows you don't have a Gold membership or priviledges to share highscores. Sign into a Gold profile with priviledges to compete with the world!", 800);
				}
				ScreenManager.AddScreen(new MessageBoxScreen(message, false, ""), null);

				// Set inside the callback, so a screen removed before 0.25 seconds pass leaves the
				// warning still pending for the next instance.
				hasShowedPriviledgesWarning = true;
			});
		}
	}
	/// <summary>
	/// Reads three lines in a fixed order: sfx volume, music volume, then the tutorial flag.
	/// </summary>
	private void LoadOptions()
	{
		try
		{
			if (Engine.SaveDevice != null && Engine.SaveDevice.IsReady && Engine.SaveDevice.FileExists(Engine.containerName, Engine.storage_options))
			{
				Engine.SaveDevice.Load(Engine.containerName, Engine.storage_options, (Stream stream) =>
				{
					using (StreamReader r = new StreamReader(stream))
					{
						// Invariant culture makes "0.5" parse the same whatever the console's
						// locale.
						OptionsMenuScreen.sfxVolume = float.Parse(r.ReadLine(), CultureInfo.InvariantCulture);
						OptionsMenuScreen.musicVolume = float.Parse(r.ReadLine(), CultureInfo.InvariantCulture);
						OptionsMenuScreen.showTutorial = bool.Parse(r.ReadLine());
					}
					
				});
			}
		}
		catch{}
	}
	public static bool hasShowedPriviledgesWarning = false;
	/// <summary>
	/// Responds to user input, changing the selected entry and accepting
	/// the menu.
	/// </summary>
	public override void HandleInput(InputState input)
        {
		// Converted to int to index CurrentGamePadStates for the same player checked for A and X.
		int playerNumber = (int)LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One);
		PlayerIndex playerIndex;
		bool aPressed = input.IsNewButtonPress(Buttons.A, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex);
		// A is checked before the direction code below, so it acts on the selection from the
		// previous call; the player must hold a direction while pressing A.
		if (aPressed)
		{
			switch (currentSelection)
			{
				case CurrentSelection.Play:
					menuSelect.Play();
					BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.None;
					Avatar.isMenu = false;
					// Clears the menu background and avatar menu state before the loading screen
					// swaps in gameplay.
					LoadingScreen.Load(ScreenManager, true, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), new GameplayScreen());
					break;
				case CurrentSelection.Highscores:
					BackgroundScreen.currentScreen = BackgroundScreen.CurrentScreen.None;
					menuSelect.Play();
					ScreenManager.AddScreen(new HighscoreScreen(), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));

					break;
				case CurrentSelection.Exit:
					MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen("Please don't leave...", true, "exit");
					
					// The game only exits if the player accepts this box.
					confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;
					
					ScreenManager.AddScreen(confirmExitMessageBox, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
					
					break;
				case CurrentSelection.Extras:
					menuSelect.Play();
					ScreenManager.AddScreen(new ExtrasScreen(currentScore, targetScore), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
					break;
			}
		}
		else if (input.IsNewButtonPress(Buttons.X, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One), out playerIndex) && Guide.IsTrialMode)
		{
			if (LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).CanBuyGame())
			{
				string message = "With the full version you can...\n" +
						"-Compete for highscores against friends... and the WORLD!\n" +
						"-Play past round 25.\n" +
						"-Gain access to 2 additional mini-games!";
				ScreenManager.AddScreen(new MessageBoxScreen(message, true, "buy"), playerIndex);
			}
			else
				ScreenManager.AddScreen(new MessageBoxScreen("You must sign in to a valid\nprofile to buy this game.", true, "cantBuy"), playerIndex);
		}

		GamePadThumbSticks sticks = input.CurrentGamePadStates[playerNumber].ThumbSticks;
		// Directions are tested in order up, down, left, right, so a diagonal stick resolves to up
		// or down first.
		if (sticks.Left.Y >= 0.5f 
			|| input.CurrentGamePadStates[playerNumber].IsButtonDown(Buttons.DPadUp))
		{
			BackgroundScreen.avatar.loopAnimation = false;
			// A new clip starts only while blendedAnimation has no TargetAnimation, so holding a
			// direction does not restart the one already blending in.
			if (BackgroundScreen.blendedAnimation.TargetAnimation == null)
				BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[0]);
			// The move sound plays only on a change of selection, not every frame the direction is
			// held.
			if (currentSelection != CurrentSelection.Play)
				menuMove.Play();
			currentSelection = CurrentSelection.Play;
		}
		else if (input.CurrentGamePadStates[playerNumber].ThumbSticks.Left.Y <= -0.5f 
			|| input.CurrentGamePadStates[playerNumber].IsButtonDown(Buttons.DPadDown))
		{
			BackgroundScreen.avatar.loopAnimation = false;
			if (BackgroundScreen.blendedAnimation.TargetAnimation == null)
				BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[1]);
			if (currentSelection != CurrentSelection.Exit)
				menuMove.Play();
			currentSelection = CurrentSelection.Exit;
		}
		else if (input.CurrentGamePadStates[playerNumber].ThumbSticks.Left.X <= -0.5f
			 || input.CurrentGamePadStates[playerNumber].IsButtonDown(Buttons.DPadLeft))
		{
			BackgroundScreen.avatar.loopAnimation = false;
			if (BackgroundScreen.blendedAnimation.TargetAnimation == null)
				BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[2]);
			if (currentSelection != CurrentSelection.Extras)
				menuMove.Play();
			currentSelection = CurrentSelection.Extras;
		}
		else if (input.CurrentGamePadStates[playerNumber].ThumbSticks.Left.X >= 0.5f
			|| input.CurrentGamePadStates[playerNumber].IsButtonDown(Buttons.DPadRight))
		{
			// In trial mode or with highscores disabled, pushing right does nothing, so the
			// previous selection is kept.
			if (!Guide.IsTrialMode && Engine.highscoresEnabled == true)
			{
				BackgroundScreen.avatar.loopAnimation = false;
				if (BackgroundScreen.blendedAnimation.TargetAnimation == null)
					BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[3]);
				if (currentSelection != CurrentSelection.Highscores)
					menuMove.Play();
				currentSelection = CurrentSelection.Highscores;
			}
		}
		else
		{
			// Neutral input plays animations[4] and clears the selection, so releasing the stick
			// deselects everything.
			BackgroundScreen.avatar.loopAnimation = false;
			if (BackgroundScreen.blendedAnimation.TargetAnimation == null)
				BackgroundScreen.blendedAnimation.Play(BackgroundScreen.animations[4]);
			currentSelection = CurrentSelection.None;
		}
        }

        /// <summary>
        /// Event handler for when the exit confirmation is accepted.
        /// </summary>
        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            // Exit happens inside the delegate passed to stop, not directly in this handler.
            Engine.mSyncManager.stop(new SpynDoctor.AfterStopDelegate(() => { ScreenManager.Game.Exit(); }), true);
        }


	public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
	{
		timers.Update(gameTime);

		// Checked every frame, so losing the save device greys out Highscores and blocks selecting
		// it to the right.
		if (Engine.SaveDevice == null && Engine.highscoresEnabled == true)
			Engine.highscoresEnabled = false;
		// True once the game has been bought since the trial timer last copied the flag.
		if (Guide.IsTrialMode == false && Engine.wasTrialMode == true)
			ScreenManager.AddScreen(new MessageBoxScreen("Resetting game to Press Start Screen...", true, "purchasedFromMenu"), LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One));
	   
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
		SpriteBatch sb = ScreenManager.SpriteBatch;

		// Fades the menu during the 0.5-second transition set in the constructor.
		Color color = Color.White * TransitionAlpha;

		sb.Begin();

		Rectangle safeArea = ScreenManager.GraphicsDevice.Viewport.TitleSafeArea;

		if (foundScores == false)
		{
			if (Engine.NoProfile == false && LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).OnlineEnabledAndNotGuest())
			{
				// Rotates at 2 radians per second around the texture centre; the right-hand icon
				// turns the opposite way.
				sb.Draw(savingIcon, new Vector2(safeArea.Left + savingIcon.Width, safeArea.Y + 50 + (savingIcon.Height / 2)), null, Color.White, (float)gameTime.TotalGameTime.TotalSeconds * 2, new Vector2(savingIcon.Width / 2, savingIcon.Height / 2), 1, SpriteEffects.None, 0);
				sb.Draw(savingIcon, new Vector2(safeArea.Right - savingIcon.Width, safeArea.Y + 50 + (savingIcon.Height / 2)), null, Color.White, -(float)gameTime.TotalGameTime.TotalSeconds * 2, new Vector2(savingIcon.Width / 2, savingIcon.Height / 2), 1, SpriteEffects.None, 0);
			}
			else
			{
				sb.DrawString(ScreenManager.Font, "--", new Vector2(safeArea.X + 10, safeArea.Y + 50), Color.Red);
				sb.DrawString(ScreenManager.Font, "--", new Vector2(safeArea.Right - ScreenManager.Font.MeasureString("--").X - 10, safeArea.Y + 50), Color.Red);
			}
		}

		else
		{

			// A missing save device shows dashes even when scores were fetched.
			if (currentScore != -1 && Engine.SaveDevice != null)
			{
				sb.DrawString(ScreenManager.Font, currentScore.ToString(), new Vector2(safeArea.X + 10, safeArea.Y + 50), Color.Lime, 0.0f, Vector2.Zero, 1.25f, SpriteEffects.None, 0.0f);
			}
			else
			{
				sb.DrawString(ScreenManager.Font, "--", new Vector2(safeArea.X + 10, safeArea.Y + 50), Color.Red);
			}
			if (targetScore != -1 && Engine.SaveDevice != null)
			{
				// Measured unscaled, so the width is multiplied by 1.25: a 40-pixel number becomes
				// 50, placing it at Right - 60. It turns lime when it equals the current score.
				sb.DrawString(ScreenManager.Font, targetScore.ToString(), new Vector2(safeArea.Right - (targetScoreSize.X * 1.25f) - 10, safeArea.Y + 50), (currentScore == targetScore ? Color.Lime : Color.Red), 0.0f, Vector2.Zero, 1.25f, SpriteEffects.None, 0.0f);
			}
			else
			{
				sb.DrawString(ScreenManager.Font, "--", new Vector2(safeArea.Right - ScreenManager.Font.MeasureString("--").X - 10, safeArea.Y + 50), Color.Red);
			}

		}

		sb.DrawString(ScreenManager.Font, "Play", menuPositions[0], currentSelection == CurrentSelection.Play ? Color.Yellow : Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

		// Greyed and never highlighted while highscores are disabled, matching HandleInput's
		// refusal to select it.
		if (Engine.highscoresEnabled == false)
			sb.DrawString(ScreenManager.Font, "Highscores", menuPositions[1], Color.Gray, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
		else
			sb.DrawString(ScreenManager.Font, "Highscores", menuPositions[1], currentSelection == CurrentSelection.Highscores ? Color.Yellow : Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);

		sb.DrawString(ScreenManager.Font, "Exit", menuPositions[2], currentSelection == CurrentSelection.Exit ? Color.Yellow : Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
		sb.DrawString(ScreenManager.Font, "Extras", menuPositions[3], currentSelection == CurrentSelection.Extras ? Color.Yellow : Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
		sb.DrawString(ScreenManager.Font, "Current highscore", new Vector2(safeArea.X + 10, safeArea.Y + 10), Color.White);
		sb.DrawString(ScreenManager.Font, "Target highscore", new Vector2(safeArea.Right - targetScoreSizeString.X - 10, safeArea.Y + 10), Color.White);
		
		// The purchase glyph appears only in trial mode, matching the X handling in HandleInput.
		if (Guide.IsTrialMode == true)
			textGlyphX.Draw(sb);
		sb.DrawString(ScreenManager.Font, "Trial " + Guide.IsTrialMode, new Vector2(200), Color.Blue);
		sb.DrawString(ScreenManager.Font, "WasTrial " + Engine.wasTrialMode, new Vector2(300), Color.Blue);
		sb.End();
        }

	void UpdateScores()
	{
		// Without a save device or score data both scores fall back to 0, which Draw shows as
		// numbers rather than dashes.
		if (Engine.SaveDevice != null && Engine.mScores != null)
		{
			currentScore = Engine.mScores.currentScoreForGamertag(0, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).Gamertag());
			targetScore = Engine.mScores.targetScoreForGamertag(0, LogicalGamer.GetPlayerIndex(LogicalGamerIndex.One).Gamertag());
		}
		else
		{
			currentScore = 0;
			targetScore = 0;
		}
		// Remeasured here because the target number's width changes with each fetch.
		targetScoreSize = this.ScreenManager.Font.MeasureString(targetScore.ToString());
	}
	

    }
}
