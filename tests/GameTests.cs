/*
 * Each test gives this instance's temporary file the PlayerPrefs values it chooses, builds a Host
 * over that file and drives it frame by frame, so all game state comes from that file and the
 * host's fixed scene. Start can run more than once in a test to model a restart, because the Host
 * clears the shared scene and reopens the same file. The helpers turn grid cells, stage numbers
 * and troop slots into GUI points. Dispose deletes the file and fails the test if any game call
 * threw. Tests are kept from running in parallel because the scene, GUI screen, PlayerPrefs, Input
 * and Time are static.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the game through the start's host, as a player does: taps, drags and waits
// at GUI points (y down). A troop on the bar is at (50 + 60s, 900), a drop on cell (x, z) at
// (110 + 60x, 720 - 60z), a troop standing on cell (x, z) at (110 + 60x, 690 - 60z).
public class GameTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own file name.
	/// </summary>
	readonly string prefs = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
	Host host;
	TitanDefenseGame game => host.Game;
	/// <summary>
	/// Unix seconds, for the "ls" last-save time: with ("ls", Now - 600), 600 s is 10 minutes, so
	/// food 50 becomes 60.
	/// </summary>
	static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

	public void Dispose ()
	{
		File.Delete(prefs);
		// A fault that Host.Run logged during the test fails it here, after the test body has run.
		Assert.Empty(host.Faults);
	}

	// A start of the program, with progress saved before it.
	void Start (params (string key, int value)[] saved)
	{
		// The file is opened before the values are set so that they land in this test's file; the
		// Host then reopens it and loads them.
		PlayerPrefs.Open(prefs);
		foreach (var (key, value) in saved) {
			PlayerPrefs.SetInt(key, value);
		}
		host = new Host(prefs);
		// One frame draws the title screen, so Shows can be checked right after Start.
		host.Frame();
	}

	void Play (int stage)
	{
		host.Tap(320, 520);
		// Stage buttons sit four to a row, 160 apart and 144 rows apart: stage 6 gives (6 - 1) % 4
		// = 1 and (6 - 1) / 4 = 1, so the tap is at (243, 384). The first tap opens stage select,
		// and the last closes the popup shown before the stage starts.
		host.Tap(83 + 160 * ((stage - 1) % 4), 240 + 144 * ((stage - 1) / 4));
		host.Tap(320, 480);
	}

	/// <summary>
	/// Place(1, 4, 5) drags from (110, 900) to (350, 420), which takes seven frames.
	/// </summary>
	void Place (int slot, int x, int z) => host.Drag(50 + 60 * slot, 900, 110 + 60 * x, 720 - 60 * z);

	// The $ that an action costs, less the $1 that comes every 50 frames.
	int Cost (Action action)
	{
		// Taking the income off both sides isolates the price: if a drag moves GameTimer from 48
		// to 55, (48 + 1) / 50 = 0 and (55 + 1) / 50 = 1, so the $1 that came in is not counted as
		// a cost.
		int before = game.Dollars - (game.GameTimer + 1) / 50;
		action();
		return before - (game.Dollars - (game.GameTimer + 1) / 50);
	}

	/// <summary>
	/// The host's ten bar troops stand at z = -3, so only placed troops pass the z test, and
	/// anything at x of -50 or less is left out.
	/// </summary>
	int TroopsOnField => GameObject.FindGameObjectsWithTag("swo").Count(o => o.transform.position.z >= 0f && o.transform.position.x > -50f);

	// Stage 1: infantry on cell (4, 5), then on every free cell of rows 1 and 3 as $ and cooldown allow.
	void DefendStageOne (Func<bool> done)
	{
		// The cap ends the loop if done never holds, instead of hanging the test.
		for (int frame = 0; frame < 20000 && !done(); frame++) {
			host.Frame();
			for (int z = 1; z <= 3; z += 2) {
				for (int x = 2; x <= 5; x++) {
					// TroopGrid rows are z + 2, so cell (4, 5) is [7, 4]. A troop is placed only
					// after wave 1, when slot 1's cooldown is over, $20 is there and the cell is
					// empty.
					if (game.WaveNumber > 1 && game.TroopCooldown[1] == 0 && game.Dollars >= 20 && game.TroopGrid[z + 2, x] == 0) {
						Place(1, x, z);
					}
				}
			}
		}
	}

	// Stage 18, where every troop is open, with the $ for these troops (slot, x, z) placed.
	void StageWithEveryTroop (params (int slot, int x, int z)[] troops)
	{
		Start(("lv18", 1));
		Play(18);
		// Set directly so that every placement below is affordable.
		game.Dollars = 2000;
		foreach (var (slot, x, z) in troops) {
			Place(slot, x, z);
		}
	}

	void Titan (int slot, int type, float x, float z)
	{
		// Enemy positions are kept at ten per cell, so Titan(20, 3, 1, 3.9f) puts slot 20 at
		// EnemyX 10, EnemyZ 39, with full hit points for type 3.
		game.EnemyTitans[slot] = (Transform)UnityEngine.Object.Instantiate(game.EnemyPrefabs[type], default, default);
		game.EnemyTitans[slot].name = "ene" + slot;
		game.EnemyType[slot] = type;
		game.EnemyHp[slot] = game.EnemyMaxHp[type];
		game.EnemyX[slot] = x * 10;
		game.EnemyZ[slot] = z * 10;
	}

	[Fact]
	public void StartLoadsSavedProgressAndShowsTheTitle ()
	{
		Start();
		Assert.Equal(100, game.Food);
		Assert.Equal(1, PlayerPrefs.GetInt("lv1"));
		// A second start in the same test: these values are added to the file the first start
		// saved.
		Start(("gp", 500), ("fd", 30), ("ls", Now), ("wl3", 4), ("lv5", 1));
		Assert.Equal((500, 30, 4, 5), (game.Gold, game.Food, game.TroopLevels[3], game.HighestLevel));
		Assert.True(host.Shows("Play") && host.Shows("Upgrade") && host.Shows("[SoundOnIcon]"));
	}

	[Fact]
	public void FoodGrowsByOneAMinuteSinceTheLastSaveUpTo100 ()
	{
		Start(("fd", 50), ("ls", Now - 600));
		Assert.Equal(60, game.Food);
		Start(("fd", 95), ("ls", Now - 3600));
		// 95 plus 60 minutes of growth is capped at 100.
		Assert.Equal(100, game.Food);
	}

	[Fact]
	public void SoundButtonSwitchesEverySourceAndKeepsIt ()
	{
		Start();
		host.Tap(32, 800);
		Assert.Equal((0f, 0f, 0f, 0f), (GameObject.Find("def").audio.volume, GameObject.Find("edgy").audio.volume, game.SoundEffectTen.volume, PlayerPrefs.GetFloat("se")));
		Assert.True(host.Shows("[SoundOffIcon]"));
		host.Tap(32, 800);
		Assert.Equal((0.5f, 0.5f, 0.5f), (GameObject.Find("def").audio.volume, GameObject.Find("edgy").audio.volume, PlayerPrefs.GetFloat("se")));
	}

	[Fact]
	public void StageSelectStartsOnlyOpenStagesForTheirFood ()
	{
		Start(("lv11", 1));
		host.Tap(320, 520);
		Assert.True(host.Shows("100         0") && host.Shows("-20") && host.Shows("-25") && host.Shows("[LockIcon]"));
		host.Tap(48, 48);
		Assert.Equal(0, game.CurrentLevel);
		host.Tap(320, 520);
		host.Tap(243, 240);
		Assert.Equal((-1, 100), (game.CurrentLevel, game.Food));
		host.Tap(83, 240);
		// Stage 1 takes 20 food, and the new amount is saved to "fd" at once.
		Assert.Equal((1, 80, 80), (game.CurrentLevel, game.Food, PlayerPrefs.GetInt("fd")));
		Assert.True(GameObject.Find("def").audio.isPlaying);
	}

	[Fact]
	public void NotEnoughFoodOffersFoodForGold ()
	{
		Start(("fd", 10), ("ls", Now));
		host.Tap(320, 520);
		host.Tap(83, 240);
		Assert.True(host.Shows(@"Not enough food\n\nGet food for 20 gold?"));
		host.Tap(320, 688);
		Assert.True(host.Shows("Buy 100 Gold"));
		host.Tap(320, 816);
		Assert.Equal((0, 1), (game.ShowPurchasePanel, game.ShowFoodPrompt));
		host.Tap(480, 352);
		Assert.Equal(0, game.ShowFoodPrompt);
		Start(("fd", 10), ("ls", Now), ("gp", 30));
		host.Tap(320, 520);
		host.Tap(83, 240);
		host.Tap(320, 688);
		host.Wait(5);
		Assert.Equal((30, 10, -1), (game.Food, game.Gold, game.CurrentLevel));
		Start();
		Assert.Equal((30, 10), (game.Food, game.Gold));
	}

	[Fact]
	public void StageStartsAfterThePopupWithTheTroopBarAndTheFirstWaveAtFrame200 ()
	{
		Start();
		host.Tap(320, 520);
		host.Tap(83, 240);
		Assert.True(host.Shows(@"Unlocked Troop\n\nInfantry"));
		host.Wait(300);
		Assert.Equal(1, game.GameTimer);
		host.Tap(320, 480);
		Assert.True(host.Shows("Stage 1") && host.Shows("Lv1") && host.Shows("$20") && !host.Shows("Tap to start"));
		// This brings GameTimer to 199, so the next single frame is frame 200, when the first wave
		// appears.
		host.Wait(199 - game.GameTimer);
		Assert.Equal(34, game.Dollars);
		Assert.Equal(0, game.EnemyType[1]);
		host.Frame();
		Assert.Equal(1, game.EnemyType[1]);
	}

	[Fact]
	public void PlacingATroopCostsItsPriceAndStartsItsCooldown ()
	{
		Start();
		Play(1);
		host.Wait(200);
		Assert.True(host.Shows(@"Drag\nto\nhere"));
		// Cell (3, 5) is refused and costs nothing, while (4, 5) takes the infantry's $20.
		Assert.Equal(0, Cost(() => Place(1, 3, 5)));
		Assert.Equal(0, game.TroopGrid[7, 3]);
		Assert.Equal(20, Cost(() => Place(1, 4, 5)));
		Assert.Equal(1, game.TroopGrid[7, 4]);
		// A placed troop's object is named "swo" followed by its cell as "x,z,".
		Assert.NotNull(GameObject.Find("swo4,5,"));
		Assert.True(game.TroopCooldown[1] > 0 && !host.Shows(@"Drag\nto\nhere"));
	}

	[Fact]
	public void RefusedDropsCostNothing ()
	{
		Start(("lv2", 1));
		Play(2);
		Assert.Equal(0, Cost(() => Place(1, 1, 4)));
		Assert.Equal(0, Cost(() => Place(1, 6, 4)));
		Assert.Equal(0, Cost(() => Place(1, 3, 11)));
		Assert.Equal(20, Cost(() => Place(1, 3, 4)));
		Assert.Equal(0, Cost(() => Place(1, 4, 4)));
		Assert.Equal(0, Cost(() => Place(2, 4, 4)));
		host.Wait(500);
		Assert.Equal(0, Cost(() => Place(1, 3, 4)));
		Assert.Equal((0, 1), (game.TroopGrid[6, 4], TroopsOnField));
	}

	[Fact]
	public void APlacedTroopMovesToAnotherFreeCell ()
	{
		Start(("lv2", 1));
		Play(2);
		Place(1, 3, 4);
		host.Wait(500);
		host.Drag(290, 450, 350, 480);
		Assert.Equal((0, 1, 1), (game.TroopGrid[6, 3], game.TroopGrid[6, 4], TroopsOnField));
		Assert.Null(GameObject.Find("swo3,4,"));
		Assert.NotNull(GameObject.Find("swo4,4,"));
		host.Drag(230, 330, 410, 360);
		Assert.Equal((0, 1), (game.TroopGrid[8, 5], TroopsOnField));
	}

	[Fact]
	public void TitansAndTroopsStrikeUntilTheTitanIsKilled ()
	{
		Start();
		Play(1);
		Place(1, 4, 5);
		int paid = 0;
		while (game.WaveNumber == 1) {
			// Recomputed on every frame, so after the loop it holds the value expected from the
			// last frame of wave 1 alone.
			paid = game.Dollars + ((game.GameTimer + 1) % 50 == 49 ? 1 : 0) + 25 + 30 / 5;
			host.Frame();
		}
		Assert.Equal(paid, game.Dollars);
		Assert.True(game.TroopHpGrid[7, 4] < 100);
		Assert.DoesNotContain(GameObject.FindGameObjectsWithTag("ene"), titan => titan.transform.position.x < 10f);
	}

	[Fact]
	public void TroopsStrikeWhatTheirWeaponsReach ()
	{
		StageWithEveryTroop((5, 1, 2), (1, 2, 2), (4, 3, 2), (6, 4, 2), (8, 5, 2));
		game.TroopLevels[6] = 5; // the Archer's arrows: 8 x 9 / 5
		Titan(20, 3, 1, 3.9f);
		Titan(21, 3, 2, 3.9f);
		Titan(22, 3, 3, 2.5f);
		Titan(23, 3, 4, 8f);
		Titan(24, 3, 6, 3f);
		host.Wait(30);
		Assert.Equal(new[] { 80, 100, 100, 86, 85 }, game.EnemyHp[20..25]);
		host.Wait(30);
		Assert.Equal((5f, 2f), (GameObject.Find("swo5,2,").transform.position.x, GameObject.Find("swo5,2,").transform.position.z));
	}

	[Fact]
	public void TitanWeaponsReachTheirCellsAndATroopBelowZeroIsRemoved ()
	{
		StageWithEveryTroop((1, 3, 5), (2, 3, 4), (3, 2, 6), (4, 5, 5), (5, 4, 6), (7, 6, 4));
		// A copy of the hit points before the titans' first strike, so Lost gives each cell's loss
		// from that one frame.
		int[,] before = (int[,])game.TroopHpGrid.Clone();
		Titan(20, 8, 3, 5.5f);
		Titan(21, 9, 5, 5.5f);
		host.Frame();
		int Lost (int x, int z) => before[z + 2, x] - game.TroopHpGrid[z + 2, x];
		Assert.Equal(new[] { 36, 36, 0, 24, 24, 24 }, new[] { Lost(3, 5), Lost(3, 4), Lost(2, 6), Lost(5, 5), Lost(4, 6), Lost(6, 4) });
		// 420 frames of strikes bring the troop on (5, 5) below zero, so its cell and object are
		// gone.
		host.Wait(420);
		Assert.Equal(0, game.TroopGrid[7, 5]);
		Assert.Null(GameObject.Find("swo5,5,"));
	}

	[Fact]
	public void EachWaveComes200FramesAfterTheLastAndTheFinalOneChangesTheMusic ()
	{
		Start();
		Play(1);
		Place(1, 4, 5);
		DefendStageOne(() => game.WaveNumber == 2);
		host.Wait(199 - game.GameTimer);
		Assert.Equal(0, game.EnemyType.Sum());
		host.Frame();
		Assert.Equal(2, game.EnemiesRemaining);
		DefendStageOne(() => game.WaveNumber == game.MaxWaves && game.EnemiesRemaining > 0);
		Assert.True(host.Shows("Final Wave!"));
		Assert.True(GameObject.Find("edgy").audio.isPlaying && !GameObject.Find("def").audio.isPlaying);
	}

	[Fact]
	public void StageClearPaysGoldAndOpensTheNextStage ()
	{
		Start();
		Play(1);
		Place(1, 4, 5);
		DefendStageOne(() => game.GameState == 2);
		host.Wait(10);
		// The gold is CastleHp * 100 / 1000: a full wall of 1000 pays 100.
		Assert.True(host.Shows(@"Stage Clear !!\n\nGold +" + game.CastleHp * 100 / 1000));
		Assert.Equal((game.CastleHp * 100 / 1000, 1), (game.Gold, PlayerPrefs.GetInt("lv2")));
		host.Tap(320, 624);
		Assert.Equal(2, game.UpgradeMode);
		game.UpgradeMode = 0;
		// Forced state shows the end screen without playing stage 20.
		game.CurrentLevel = 20;
		game.GameState = 2;
		host.Frame();
		Assert.True(host.Shows("Thank you for playing!"));
	}

	[Fact]
	public void GameOverClearsTheBoardAndTheNextStageStartsClean ()
	{
		Start(("lv2", 1));
		Play(2);
		host.Wait(200);
		// EnemyX 30 is column 3, so the troop goes into a column the first titan does not walk,
		// and the titan reaches the wall.
		int x = game.EnemyX[1] == 30f ? 4 : 3;
		Place(1, x, 9);
		while (game.CastleHp == 1000) {
			host.Frame();
		}
		Assert.True(game.ShakeAmount > 0f);
		while (game.GameState != -1) {
			host.Frame();
		}
		Assert.True(host.Shows("Game Over"));
		Assert.Equal((0, 0, 0), (game.TroopGrid[11, x], TroopsOnField, game.EnemyHp.Max()));
		host.Tap(320, 528);
		Assert.Equal(2, game.UpgradeMode);
		host.Tap(592, 72);
		Play(2);
		Assert.Equal((2, 0, 1000), (game.CurrentLevel, game.GameState, game.CastleHp));
		// A long run of the fresh stage, so that Dispose can check that no call threw.
		host.Wait(3000);
	}

	[Fact]
	public void UpgradeRaisesALevelForGoldOrOffersToBuyGold ()
	{
		Start(("gp", 1000), ("wl1", 3));
		host.Tap(320, 610);
		Assert.True(host.Shows(@"Infantry\nLevel 3 → 4") && host.Shows("  800  "));
		host.Tap(320, 890);
		// The 800 spent shows at 50 a frame, which takes 16 frames, so 20 frames let the shown
		// gold settle at 200.
		host.Wait(20);
		Assert.Equal((4, 4, 200, 200), (game.TroopLevels[1], PlayerPrefs.GetInt("wl1"), game.Gold, PlayerPrefs.GetInt("gp")));
		host.Tap(320, 572);
		Assert.True(host.Shows(@"Not enough gold\n\nBuy gold?"));
		host.Tap(320, 688);
		host.Tap(320, 816);
		host.Tap(480, 352);
		Assert.Equal((0, 0, 1), (game.ShowPurchasePanel, game.ShowGoldPrompt, game.TroopLevels[0]));
		host.Drag(320, 700, 320, 400);
		Assert.True(game.ScrollY < 50f);
		host.Tap(48, 48);
		Assert.Equal((0, 0), (game.UpgradeMode, game.CurrentLevel));
		host.Tap(320, 610);
		host.Tap(592, 48);
		Assert.Equal((0, -1), (game.UpgradeMode, game.CurrentLevel));
	}

	[Fact]
	public void BuyGoldHandsTheProductToTheStore ()
	{
		Start();
		host.Tap(320, 610);
		host.Tap(320, 890);
		host.Tap(320, 688);
		host.Tap(320, 336);
		host.Wait(5);
		Assert.Equal(0, game.Gold);
		Assert.True(host.Shows("Buy 520 Gold"));
		// From here Store.Buy writes "done" and the product id to "log", which the game reads as a
		// finished purchase.
		Store.AnswerPaid(true);
		host.Tap(320, 336);
		host.Wait(20);
		Assert.Equal((520, 520, 0), (game.Gold, PlayerPrefs.GetInt("gp"), game.ShowPurchasePanel));
	}

	[Fact]
	public void ProgressSurvivesARestart ()
	{
		Start(("gp", 1000));
		host.Tap(32, 800);
		host.Tap(320, 610);
		host.Tap(320, 890);
		host.Tap(592, 48);
		host.Tap(83, 240);
		Start();
		// 1000 less the 200 for infantry level 2, 100 food less 20 for stage 1, and sound still
		// off after the restart.
		Assert.Equal((800, 80, 2, 0f), (game.Gold, game.Food, game.TroopLevels[1], game.SoundVolume));
	}

	[Fact]
	public void ShownGoldMovesBy50AFrame ()
	{
		Start(("gp", 1000));
		host.Tap(320, 610);
		host.Tap(320, 890);
		int[] shown = Enumerable.Range(0, 4).Select(frame => { host.Frame(); return game.Gold; }).ToArray();
		// The 200 spent shows as 50 less each frame, then holds at 800.
		Assert.Equal(new[] { 900, 850, 800, 800 }, shown);
	}

	[Fact]
	public void BannerLoadedPrintsLoaded ()
	{
		TextWriter console = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetOut(printed);
		Start();
		Console.SetOut(console);
		Assert.Contains("Loaded!", printed.ToString());
	}

	[Fact]
	public void WaveDataGivesEachStageItsWavesOfTitans ()
	{
		Start();
		game.CurrentLevel = 1;
		game.BuildWaveSequence();
		// Each NextWaveToken call gives the next wave's code, so the second call returns wave 2.
		Assert.Equal((4, "1", "11"), (game.MaxWaves, game.NextWaveToken(), game.NextWaveToken()));
		game.CurrentLevel = 7;
		game.BuildWaveSequence();
		Assert.Equal((10, "4"), (game.MaxWaves, game.NextWaveToken()));
		game.CurrentLevel = 20;
		game.BuildWaveSequence();
		string[] waves = Enumerable.Range(0, 10).Select(wave => game.NextWaveToken()).ToArray();
		Assert.Equal(25, waves[9].Length);
		// Every character of stage 20's waves must be found at index 1 to 10 of EnemyTypeCodes.
		Assert.All(string.Concat(waves), code => Assert.InRange(game.EnemyTypeCodes.IndexOf(code), 1, 10));
	}

	[Fact]
	public void LevelsRaiseTroopHitPointsAndTheCityWall ()
	{
		Start(("wl0", 2), ("wl1", 3));
		Play(1);
		Place(1, 4, 5);
		// Other tests, at the default level 1, see a wall of 1000 and a new troop below 100 only
		// after being struck.
		Assert.Equal((1200, 140), (game.CastleHp, game.TroopHpGrid[7, 4]));
		Assert.True(host.Shows("Lv3"));
	}
}
