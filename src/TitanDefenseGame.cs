/*
 * Runs a lane-defense game on one MonoBehaviour: titans walk toward a city wall along the z axis
 * while the player drags troops from a bottom bar onto a tile grid to block and attack them. Awake
 * restores saved gold, food, volume and troop levels from PlayerPrefs, then LoadStage and
 * BuildWaveSequence reset the board and encode every wave of the stage as a comma-separated
 * string. FixedUpdate is the simulation tick: it spawns waves when GameTimer reaches 200, moves
 * enemies, resolves enemy and troop attacks, moves arrows, and calls KillEnemy, which advances
 * waves and detects the stage win. Update handles mouse input for placing and moving troops. OnGUI
 * draws the HUD and every menu, and its buttons drive CurrentLevel, UpgradeMode and GameState,
 * which the other methods branch on.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class TitanDefenseGame : MonoBehaviour 
{
	/// <summary>
	/// Troop, enemy and effect templates are assigned in the inspector, and the methods below clone
	/// or move them rather than build objects themselves.
	/// </summary>
	public Transform SpawnPoint;
	public Transform FirePrefab;
	public Transform ExplosionEffect;
	public Transform DraggedTroop;
	public Transform GridTilePrefab;
	public Transform CursorMarker;
	public Transform FloorPointEight;
	public Transform FloorPointTwelve;
	public Transform WallBackTransform;
	public Transform WallRightTransform;
	public Transform WallLeftTransform;
	public Transform TutorialArrowOne;
	public Transform TutorialArrowTwo;
	public Transform ArrowPrefab;
	public Transform CubePrefab;
	public Transform EmptyTransform;
	public Texture LockIcon;
	public Texture TroopFrameImage;
	public Texture TitleImage;
	public Texture BackgroundImage;
	public Texture ArrowImage;
	public Texture FireballImage;
	public Texture WaveIconImage;
	public Texture CooldownOverlay;
	public Texture GoldIcon;
	public Texture SilverIcon;
	public Texture DollarIcon;
	public Texture FoodIcon;
	public Texture CancelIcon;
	public Texture WallImage;
	public Texture StageSelectBackground;
	public Texture TroopPortraitFrame;
	public Texture SoundOnIcon;
	public Texture SoundOffIcon;
	public Texture NextArrowIcon;
	public Texture PreviousArrowIcon;
	public Texture TopBarImage;
	public Texture FrameImage;
	public Texture HealthBarFill;
	public Texture HealthBarFrame;
	public Texture ImageFour;
	public Texture WaveProgressIcon;
	public Texture WaveMarkerIcon;
	public Texture TopPanelImage;
	public Texture OverlayImage;
	/// <summary>
	/// EnemyTitans holds the spawned instance for each enemy slot from 1 up, while EnemyPrefabs
	/// holds the scene templates found by name in Awake, indexed by enemy type code.
	/// </summary>
	public Transform[] EnemyTitans;
	public Transform[] EnemyPrefabs;
	public Transform[] TroopPrefabs;
	public Texture[] StatusImages;
	public Texture[] TroopPortraits;
	public AudioSource BackgroundMusic;
	public AudioSource BattleMusic;
	public AudioSource SoundEffectOne;
	public AudioSource SoundEffectTwo;
	public AudioSource SoundEffectThree;
	public AudioSource SoundEffectFour;
	public AudioSource SoundEffectFive;
	public AudioSource SoundEffectSix;
	public AudioSource SoundEffectSeven;
	public AudioSource SoundEffectEight;
	public AudioSource SoundEffectNine;
	public AudioSource SoundEffectTen;
	public ParticleSystem HitParticles;
	/// <summary>
	/// Per-type stat tables are filled in Main. Enemy tables are indexed by enemy type code 1 to 10
	/// with 0 unused, and troop tables by troop type, where 0 is the city wall.
	/// </summary>
	public int[] EnemyMaxHp;
	public int[] EnemyAttackDamage;
	public int[] EnemyRange;
	public int[] EnemyAttackCooldown;
	public int[] TroopHp;
	public int[] TroopAttack;
	public int[] TroopCost;
	public int[] LevelFlags;
	public int[] TroopRange;
	/// <summary>
	/// Name tables line up with the stat tables: enemy names start with an empty entry so index 1
	/// is the first titan type, and troop names start with the city wall at index 0.
	/// </summary>
	public Array JapaneseEnemyNames = new Array(new object[]{string.Empty, "小さな巨人", "速い巨人", "固い巨人", "ダブル巨人", "大きな巨人", "走る巨人", "ハンマー巨人", "槍巨人", "鉄球巨人", "大きな巨人"});
	public Array EnglishEnemyNames = new Array(new object[]{string.Empty, "Small Titan", "Speed Titan", "Heavy Titan", "Double Titan", "Large Titan", "Running Titan", "Hammer Titan", "Spear Titan", "Swing Titan", "Huge Titan"});
	public Array JapaneseTroopNames = new Array(new object[]{"城壁", "歩兵", "近衛兵", "剣兵", "壁", "槍兵", "弓兵", "一等兵", "機動兵", string.Empty, string.Empty});
	public Array EnglishTroopNames = new Array(new object[]{"City Wall", "Infantry", "Guardsman", "Swordsman", "Wall", "Spear", "Archer", "Soldier", "Mobile Soldier", string.Empty, string.Empty});
	public Array EnglishTroopDescriptions = new Array(new object[]{"High\nNone\nNone", "Low\nLow\n1 tile", "Medium\nLow\n1 tile", "Low\nMeduim\n1 tile", "Medium\nNone\nNone", "Low\nLow\n1 tile", "Low\nLow\n1 tile", "Low\nLow\n1 tile", "Low\nLow\n1 tile", string.Empty, string.Empty});
	public Array JapaneseTroopDescriptions = new Array(new object[]{"城壁\n巨人に攻撃され防御が0になるとゲームオーバーだ\nアップグレードすると防御を高めることができるぞ", "最初の部隊\n能力が全て低いため\n数多く配置せよ", "固い体を持ち\n防御力の高い部隊", "剣を持ち\n攻撃力の高い部隊", "配置すると一定の間\n巨人の攻撃を\n防ぐ事ができる", "長い槍を持ち\n２マス先の巨人まで\n攻撃ができる", "弓を持ち遠距離の\n巨人を攻撃できる", "攻撃、防御共に高い兵士", "起動装置により自分の周り\n３x３マスの敵を攻撃できる", string.Empty, string.Empty});
	/// <summary>
	/// StageTroopUnlocks[level] is the highest troop slot usable in that stage, and it also gates
	/// the slot buttons in Update and OnGUI.
	/// </summary>
	public int[] StageTroopUnlocks;
	public int[] StageEnemyCounts;
	/// <summary>
	/// Per-slot enemy state. Slots start at 1, and a slot counts as alive only while both EnemyType
	/// and EnemyHp are above zero.
	/// </summary>
	public int[] EnemyHp = new int[50];
	public int[] EnemyType;
	public int[] TroopNumbers = new int[100];
	public int[] TroopX = new int[100];
	public int[] TroopY = new int[100];
	public int[] TroopCurrentHp = new int[100];
	/// <summary>
	/// TroopLevels and the other per-troop arrays are indexed by troop type and saved under the
	/// "wl" keys for types 0 to 9.
	/// </summary>
	public int[] TroopLevels = new int[20];
	public int[] TroopExperience = new int[20];
	public int CurrentLevel;
	public int HighestLevel;
	/// <summary>
	/// CastleHp starts each stage at ScaleByLevel(1000, TroopLevels[0]), so upgrading the city wall
	/// raises its maximum.
	/// </summary>
	public int CastleHp;
	/// <summary>
	/// Gold is the displayed amount and PendingGold is the target. FixedUpdate moves Gold toward
	/// PendingGold in steps of 50, and SaveProgress stores PendingGold.
	/// </summary>
	public int Gold;
	public int PendingGold;
	public int StoredPoints;
	/// <summary>
	/// Food is spent to enter a stage, and it regains one point per real minute up to 100.
	/// </summary>
	public int Food;
	public int FoodCost;
	/// <summary>
	/// Dollars is the in-stage currency for placing troops. It is reset to 30 by LoadStage, grows
	/// every 50 ticks, and is rewarded for each kill.
	/// </summary>
	public int Dollars;
	/// <summary>
	/// Arrow arrays are sized for 400 entries. FixedUpdate writes only entry 0 when firing and
	/// clears an entry by index when an arrow hits.
	/// </summary>
	public int[] ArrowActive;
	public float[] ArrowX;
	public float[] ArrowZ;
	public float[] SpeedX;
	public float[] SpeedZ;
	/// <summary>
	/// Enemy coordinates are stored in tenths of a tile: EnemyZ 105 is world z 10.5, and dividing
	/// by 10 gives the tile column or row.
	/// </summary>
	public float[] EnemyX;
	public float[] EnemyZ;
	public int StartX;
	public int StartZ;
	public int FrameTick;
	/// <summary>
	/// Direction is set from StartX and StartZ in LoadStage. With StartZ 12 it ends at 0.
	/// </summary>
	public int Direction;
	/// <summary>
	/// GameTimer counts FixedUpdate ticks during a stage. A wave spawns when it reaches 200, and
	/// KillEnemy resets it to 0 between waves.
	/// </summary>
	public int GameTimer;
	public int GridWidth;
	public int GridDepth;
	/// <summary>
	/// GameState is 0 while playing, -1 after the wall falls, and 2 after the last wave is cleared.
	/// </summary>
	public int ActionFlag;
	public int GameState;
	/// <summary>
	/// CurrentLevel is the stage number 1 to 20, or a screen selector: 0 is the title, -1 is stage
	/// select, and -2 is the rules screen.
	/// </summary>
	public int GameMode;
	public int IsDragging;
	public int SelectedTroopType;
	public int ScreenWidth;
	public int ScreenHeight;
	/// <summary>
	/// RowOffset converts a world z into a grid row. A troop at world z 5 lives in TroopGrid[7, x]
	/// when RowOffset is 2.
	/// </summary>
	public int RowOffset;
	public int EnemiesRemaining;
	public int WaveNumber;
	public float WaveProgress;
	public int MaxWaves;
	public int HasArrowHit;
	public int DebugMode;
	public int PayFlag;
	/// <summary>
	/// UpgradeMode above 0 shows the upgrade screen and blocks troop drops in Update.
	/// </summary>
	public int UpgradeMode;
	public int UseJapanese;
	public int ShowGoldPrompt;
	public int ShowFoodPrompt;
	public int ShowPurchasePanel;
	/// <summary>
	/// TimeStamp and LastSaveTime are Unix seconds, used for the food regeneration clock.
	/// </summary>
	public int TimeStamp;
	public int LastSaveTime;
	public float SoundVolume;
	public float TouchX;
	public float TouchZ;
	public float MessageY;
	/// <summary>
	/// BaseScrollY plus ScrollY sets the vertical offset of the upgrade list, and FixedUpdate keeps
	/// that sum clamped.
	/// </summary>
	public float BaseScrollY;
	public float ScrollY;
	public float ScrollVelocity;
	public float ShakeAmount;
	/// <summary>
	/// WaveData holds the whole wave string from BuildWaveSequence, and RemainingWaveData is the
	/// unread tail consumed by NextWaveCount and NextWaveToken.
	/// </summary>
	public string RemainingWaveData;
	public string WaveData;
	public string MessageText;
	/// <summary>
	/// Each character of a wave token is looked up here with IndexOf, and its position is the enemy
	/// type code.
	/// </summary>
	public string EnemyTypeCodes;
	public string PopupMessage;
	public RaycastHit HitInfo;
	public RaycastHit MouseHit;
	public Vector3 lastMousePosition;
	/// <summary>
	/// All grids are indexed [row, column], where row is world z plus RowOffset and column is world
	/// x. TroopGrid holds the troop type in a cell, or 0 if it is empty.
	/// </summary>
	public int[,] TroopGrid = new int[30, 30];
	public int[,] TroopGridState = new int[30, 30];
	public int[,] TroopHpGrid = new int[30, 30];
	/// <summary>
	/// AttackCooldownGrid counts down each FixedUpdate, and a troop may attack only when its cell
	/// reaches 0.
	/// </summary>
	public int[,] AttackCooldownGrid = new int[30, 30];
	/// <summary>
	/// TroopCooldown is the deploy cooldown per troop type. It is set to cost plus 300 ticks on
	/// placement, and the slot button refuses while it is above 0.
	/// </summary>
	public int[] TroopCooldown = new int[20];
	public int[] NextCooldowns = new int[20];
	public GUISkin skin;
	public GUISkin skin2;
	public GUISkin skin3;
	/// <summary>
	/// The product order matches the purchase buttons in OnGUI, where button n buys ProductIds[n -
	/// 1].
	/// </summary>
	public string[] ProductIds = new string[]{"com.coremedia.titan.g100", "com.coremedia.titan.g520", "com.coremedia.titan.g1100", "com.coremedia.titan.g3500", "com.coremedia.titan.g6000"};
	
	public virtual void Awake ()
	{
		// Arrays are sized here, so anything that indexes them must run after Awake. Enemy slot
		// arrays have 31 entries, and the position arrays have 50.
		EnemyTypeCodes = "0123456789abcdefghijklmnopqrstuvexyz";
		EnemyTitans = new Transform[31];
		EnemyPrefabs = new Transform[31];
		TroopPortraits = new Texture[11];
		EnemyType = new int[31];
		EnemyAttackCooldown = new int[31];
		TroopPrefabs = new Transform[20];
		LevelFlags = new int[20];
		StatusImages = new Texture[10];
		EnemyX = new float[50];
		EnemyZ = new float[50];
		ArrowActive = new int[400];
		ArrowX = new float[400];
		ArrowZ = new float[400];
		SpeedX = new float[400];
		SpeedZ = new float[400];
		UseJapanese = 0;
		DebugMode = 0;
		// Stage 1 is marked unlocked on every launch, so the HighestLevel scan below always finds
		// at least 1.
		PlayerPrefs.SetInt("lv1", 1);
		SoundVolume = PlayerPrefs.GetFloat("se", 0.5f);
		// Each saved value falls back to the field's current value when its key is absent.
		Gold = PlayerPrefs.GetInt("gp", Gold);
		StoredPoints = PlayerPrefs.GetInt("sp", StoredPoints);
		Food = PlayerPrefs.GetInt("fd", Food);
		Dollars = PlayerPrefs.GetInt("dol", Dollars);
		// PendingGold starts equal to Gold so FixedUpdate does not animate the balance at startup.
		PendingGold = Gold;
		ApplySoundVolume();
		// Seconds since the Unix epoch, truncated to int, act as the clock for food regeneration.
		DateTime epoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		TimeStamp = (int)((DateTime.UtcNow - epoch).TotalSeconds);
		LastSaveTime = PlayerPrefs.GetInt("ls", 0);
		// A first launch, with no "ls" key, starts at full food. Otherwise one food is added per
		// whole minute away: 150 seconds gives +2, capped at 100 below.
		if (LastSaveTime == 0) {
			Food = 100;
		} else {
			Food = Food + ((TimeStamp - LastSaveTime) / 60);
		}
		if (Food > 100) {
			Food = 100;
		}
		// The timestamp is saved at once so the minutes counted here are not counted again by
		// FixedUpdate or on the next launch.
		LastSaveTime = TimeStamp;
		PlayerPrefs.SetInt("ls", LastSaveTime);
		PlayerPrefs.SetInt("fd", Food);
		CurrentLevel = 0;
		Direction = 2;
		FrameTick = 0;
		int index = 0;
		// The scene must contain objects named swo0 to swo9 and ene1 to ene10. GameObject.Find
		// returns null for a missing name, and reading .transform on it throws.
		while (index <= 9) {
			TroopPrefabs[index] = GameObject.Find("swo" + index).transform;
			TroopLevels[index] = PlayerPrefs.GetInt("wl" + index, 1);
			TroopPortraits[index] = (Texture)Resources.Load("s" + index);
			++index;
		}
		index = 1;
		while (index <= 10) {
			EnemyPrefabs[index] = GameObject.Find("ene" + index).transform;
			++index;
		}
		index = 1;
		// HighestLevel becomes the largest stage from 1 to 20 whose "lv" flag is set, not a count
		// of unlocked stages.
		while (index <= 20) {
			if (PlayerPrefs.GetInt("lv" + index) > 0) {
				HighestLevel = index;
			}
			++index;
		}
		GameTimer = 0;
		LoadStage();
		BuildWaveSequence();
		// Time.deltaTime in Awake is below one second, so the int cast gives 0 and the clamp
		// leaves FrameTick at 2. A later LoadStage from stage select sets it to 1.
		FrameTick = (int)Time.deltaTime;
		if (FrameTick < 2) {
			FrameTick = 2;
		}
	}
	
	/// <summary>
	/// Callback that only writes a log line.
	/// </summary>
	public virtual void OnBannerLoaded ()
	{
		Debug.Log("Loaded!\n");
	}
	
	/// <summary>
	/// Resets the board between stages. Only objects with x below 10 are removed, and troops also
	/// need z of 0 or more, so objects placed elsewhere survive.
	/// </summary>
	public virtual void ClearBoard ()
	{
		GameObject[] objects = GameObject.FindGameObjectsWithTag("swo");
		int index = 0;
		while (index < objects.Length) {
			if (objects[index].transform.position.x < 10f) {
				if (objects[index].transform.position.z >= 0) {
					Destroy(objects[index]);
				}
			}
			index++;
		}
		objects = GameObject.FindGameObjectsWithTag("fire");
		index = 0;
		while (index < objects.Length) {
			// Only instantiated copies, whose names contain "Clone", are destroyed, so any
			// template in the scene is kept.
			if (objects[index].name.IndexOf("Clone") >= 0) {
				Destroy(objects[index]);
			}
			index++;
		}
		int row;
		int column;
		row = 0;
		// Clears rows 0 to 12 and columns 0 to 6 of TroopGrid. TroopHpGrid and AttackCooldownGrid
		// are left as they were.
		while (row <= 12) {
			column = 0;
			while (column <= 6) {
				TroopGrid[row, column] = 0;
				++column;
			}
			++row;
		}
		objects = GameObject.FindGameObjectsWithTag("ene");
		index = 0;
		while (index < objects.Length) {
			if (objects[index].transform.position.x < 10f) {
				Destroy(objects[index]);
			}
			index++;
		}
		int enemy;
		enemy = 1;
		// Clears enemy slots 1 to 29, so FixedUpdate skips them until SpawnWaveEnemies fills them
		// again.
		while (enemy < 30) {
			EnemyType[enemy] = 0;
			EnemyHp[enemy] = 0;
			++enemy;
		}
	}
	
	/// <summary>
	/// Lays a checkerboard of highlight tiles over rows 0 to 10, one tile wherever column plus row
	/// is even. Stages 1 to 10 use columns 2 to 5 and later stages use columns 1 to 6, matching
	/// where Update accepts drops.
	/// </summary>
	public virtual void SpawnGridTiles ()
	{
		int row;
		row = 0;
		while (row <= 10) {
			int column;
			if (CurrentLevel <= 10) {
				column = 2;
				while (column <= 5) {
					if ((column + row) % 2 == 0) {
						Instantiate(GridTilePrefab, new Vector3(column, 0.1f, row), transform.rotation);
					}
					++column;
				}
			} else {
				column = 1;
				while (column <= 6) {
					if ((column + row) % 2 == 0) {
						Instantiate(GridTilePrefab, new Vector3(column, 0.1f, row), transform.rotation);
					}
					++column;
				}
			}
			++row;
		}
	}
	
	/// <summary>
	/// Removes the highlight tiles made by SpawnGridTiles when a drag ends.
	/// </summary>
	public virtual void ClearGridTiles ()
	{
		GameObject[] tiles = GameObject.FindGameObjectsWithTag("squ");
		int index;
		index = 0;
		while (index < tiles.Length) {
			if (tiles[index].name.IndexOf("Clone") >= 0) {
				Destroy(tiles[index]);
			}
			++index;
		}
	}
	
	/// <summary>
	/// Saves the volume first, then gives every music and effect source the same volume.
	/// </summary>
	public virtual void ApplySoundVolume ()
	{
		PlayerPrefs.SetFloat("se", SoundVolume);
		BackgroundMusic.volume = BattleMusic.volume = SoundEffectOne.volume = SoundEffectTwo.volume = SoundEffectThree.volume = SoundEffectFour.volume = SoundEffectFive.volume = SoundEffectSix.volume = SoundEffectSeven.volume = SoundEffectEight.volume = SoundEffectNine.volume = SoundEffectTen.volume = SoundVolume;
	}
	
	/// <summary>
	/// Spawns the next wave from RemainingWaveData. The token's length is the enemy count, and each
	/// character picks an enemy type.
	/// </summary>
	public virtual void SpawnWaveEnemies ()
	{
		int enemyCode = 0;
		// Reads the next wave token, for example "311" spawns types 3, 1 and 1 into slots 1, 2 and
		// 3.
		string wave = NextWaveToken();
		EnemiesRemaining = wave.Length;
		print("s2:" + wave);
		// WaveNumber is already advanced by KillEnemy, so this is true when the last wave spawns.
		if (WaveNumber == MaxWaves) {
			MessageText = "Final Wave!";
			MessageY = 1.1f;
			GameObject.Find("def").audio.Stop();
			GameObject.Find("edgy").audio.Play();
		}
		int slot;
		for (slot = 1; slot <= EnemiesRemaining; slot++) {
			// The character's position in EnemyTypeCodes is the enemy type: "3" gives 3 and "a"
			// gives 10.
			enemyCode = EnemyTypeCodes.IndexOf(wave.Substring(slot - 1, 1));
			print("ee" + slot + ":" + enemyCode);
			EnemyTitans[slot] = (Transform)Instantiate(EnemyPrefabs[enemyCode], EnemyPrefabs[enemyCode].transform.position, EnemyPrefabs[enemyCode].transform.rotation);
			// Clones are named "ene" plus their slot, which KillEnemy uses to find and destroy
			// them.
			EnemyTitans[slot].name = "ene" + slot;
			EnemyType[slot] = enemyCode;
			EnemyHp[slot] = EnemyMaxHp[enemyCode];
			if (CurrentLevel <= 10) {
				// Random.Range with ints excludes the upper bound. With GridWidth 4 the column is
				// 2 to 5, stored in tenths as 20 to 50, and with GridWidth 6 it is 1 to 6.
				EnemyX[slot] = UnityEngine.Random.Range(2, GridWidth + 2) * 10;
			} else {
				EnemyX[slot] = UnityEngine.Random.Range(1, GridWidth + 1) * 10;
			}
			// In the tutorial wave the enemy is forced to column 4, the column the hint asks the
			// player to block.
			if (CurrentLevel == 1 && WaveNumber == 1) {
				EnemyX[slot] = 40f;
			}
			// Staggers the enemies half a tile apart: slot 1 starts at 105, slot 2 at 110 and slot
			// 3 at 115, which is world z 10.5, 11 and 11.5.
			EnemyZ[slot] = (10 + slot / 2f) * 10;
			print("set" + slot + ":" + EnemyHp[slot] + " " + EnemyMaxHp[enemyCode]);
		}
	}

	/// <summary>
	/// Builds the stage's wave string: a wave count, then ten comma-terminated tokens of type
	/// characters. It also sets the castle HP, shows or hides the troop slots, and picks the intro
	/// popup.
	/// </summary>
	public virtual void BuildWaveSequence ()
	{
		int enemyCode = 0;
		int enemyCount = 0;
		// GridWidth is set after LoadStage writes 8, so this value is the one SpawnWaveEnemies and
		// EnemyAttackCell read.
		if (CurrentLevel <= 10) {
			GridWidth = 4;
		} else {
			GridWidth = 6;
		}
		// The first token is the number of waves to play. Ten tokens are always generated, but
		// NextWaveCount makes stage 1 stop after 4 and stage 2 after 7.
		WaveData = "10,";
		if (CurrentLevel == 1) {
			WaveData = "4,";
		}
		if (CurrentLevel == 2) {
			WaveData = "7,";
		}
		int wave;
		for (wave = 1; wave <= 10; wave++) {
			WaveNumber = wave;
			// Enemies per wave go 1, 2, 2, 3, 3 and so on up to 6 at wave 10. From stage 5 on,
			// wave 10 has 5 plus the stage number, so stage 20 gets 25.
			enemyCount = wave / 2 + 1;
			if (CurrentLevel >= 5 && wave == 10) {
				enemyCount = 5 + CurrentLevel;
			}
			if (enemyCount > 30) {
				enemyCount = 30;
			}
			int slot;
			for (slot = 1; slot <= enemyCount; slot++) {
				// WaveNumber equals wave here, so the formula mixes twice the wave number with the
				// slot. For stage 1, wave 1, slot 1: 6 times 9 is 54, mod 7 is 5, plus 1 minus 6
				// is 0, which the next rule raises to 1.
				if (CurrentLevel % 2 == 1) {
					enemyCode = (WaveNumber + 4 + wave) * (WaveNumber + 6 + wave + slot) % 7 + (CurrentLevel + 1) / 2 - 6;
				} else {
					enemyCode = (WaveNumber + 5 + wave) * (WaveNumber + 7 + wave + slot) % 7 + (CurrentLevel + 1) / 2 - 6;
				}
				// The first two enemies of each wave up to stage 6 are always type 1, and results
				// of 1 or below are raised to 1.
				if (CurrentLevel <= 6 && slot <= 2 || enemyCode <= 1) {
					enemyCode = 1;
				}
				// Type 5 cannot appear in the first five waves and is replaced by type 3.
				if (wave <= 5 && enemyCode == 5) {
					enemyCode = 3;
				}
				WaveData = WaveData + EnemyTypeCodes.Substring(enemyCode, 1);
			}
			WaveData = WaveData + ",";
		}
		// Stages 3, 5, 6 and 7 replace the generated string with a fixed one, each with 10 waves.
		if (CurrentLevel == 3) {
			WaveData = "10,2,11,11,111,111,1111,1111,11111,11211,111211,";
		}
		if (CurrentLevel == 5) {
			WaveData = "10,3,11,13,311,311,3111,3112,31111,11311,111312,";
		}
		if (CurrentLevel == 6) {
			WaveData = "10,3,13,33,331,311,3331,3112,33311,3333,11121311112,";
		}
		if (CurrentLevel == 7) {
			WaveData = "10,4,23,21,311,111,1311,1213,32111,23411,211413121141,";
		}
		print(WaveNumber + ":" + WaveData);
		RemainingWaveData = WaveData;
		WaveNumber = 1;
		// Consumes the count token, so the next NextWaveToken call returns the first wave.
		MaxWaves = NextWaveCount();
		CastleHp = ScaleByLevel(1000, TroopLevels[0]);
		if (CurrentLevel > 0) {
			wave = 1;
			// Moves bar slots 1 to 8 to z -3 if unlocked for this stage, or to z -30 to hide them.
			while (wave <= 8) {
				int offset = wave > StageTroopUnlocks[CurrentLevel] ? -30 : -3;
				Vector3 position = GameObject.Find("swo" + wave).transform.position;
				position.z = offset;
				GameObject.Find("swo" + wave).transform.position = position;
				++wave;
			}
		}
		// Odd stages from 1 to 19 set a new-titan popup. A new troop unlock checked below
		// overrides it.
		if (CurrentLevel == 1) {
			PopupMessage = ((UseJapanese != 0) ? "新たな巨人\n\n「小さな巨人」\n\n最初に登場する巨人だ\nこのステージでは\n操作方法をマスターしよう" : ("New Titan\n\n'" + EnglishEnemyNames[1] + "'"));
		}
		if (CurrentLevel == 3) {
			PopupMessage = ((UseJapanese != 0) ? "新たな巨人\n\n「速い巨人」\n\nスピードが速い！\n直ちに部隊を配備せよ" : ("New Titan\n\n'" + EnglishEnemyNames[2] + "'"));
		}
		if (CurrentLevel == 5) {
			PopupMessage = ((UseJapanese != 0) ? "新たな巨人\n\n「固い巨人」\n\n高い防御力を持つ" : ("New Titan\n\n'" + EnglishEnemyNames[3] + "'"));
		}
		if (CurrentLevel == 7) {
			PopupMessage = ((UseJapanese != 0) ? "新たな巨人\n\n「ダブル巨人」\n\n攻撃スピードが速い！\n２回攻撃に気をつけろ！" : ("New Titan\n\n'" + EnglishEnemyNames[4] + "'"));
		}
		if (CurrentLevel == 9) {
			PopupMessage = ((UseJapanese != 0) ? "新たな巨人\n\n「大きな巨人」\n\n高い攻撃力と体力を持つ\n" : ("New Titan\n\n'" + EnglishEnemyNames[5] + "'"));
		}
		if (CurrentLevel == 11) {
			PopupMessage = ((UseJapanese != 0) ? "新たな巨人\n\n「走る巨人」\n\n速い巨人を上回るスピードで\n襲ってくる！\nこの面から横６列になるぞ" : ("New Titan\n\n'" + EnglishEnemyNames[6] + "'"));
		}
		if (CurrentLevel == 13) {
			PopupMessage = ((UseJapanese != 0) ? "新たな巨人\n\n「ハンマー巨人」\n\n強靭なハンマーで\n猛烈なダメージを喰らうぞ！\n" : ("New Titan\n\n'" + EnglishEnemyNames[7] + "'"));
		}
		if (CurrentLevel == 15) {
			PopupMessage = ((UseJapanese != 0) ? "新たな巨人\n\n「槍巨人」\n\n槍を持つ巨人\n２マス先の部隊まで\nダメージを与える" : ("New Titan\n\n'" + EnglishEnemyNames[8] + "'"));
		}
		if (CurrentLevel == 17) {
			PopupMessage = ((UseJapanese != 0) ? "新たな巨人\n\n「鉄球巨人」\n\n範囲攻撃の鉄球で襲ってくる！\n3x3マス分ダメージを与えるぞ" : ("New Titan\n\n'" + EnglishEnemyNames[9] + "'"));
		}
		if (CurrentLevel == 19) {
			PopupMessage = ((UseJapanese != 0) ? "新たな巨人\n\n「超巨人」\n\n前半最強の巨人\n総員配備して撃退せよ" : ("New Titan\n\n'" + EnglishEnemyNames[10] + "'"));
		}
		// A troop popup appears only when this stage's unlock differs from the previous stage's,
		// for example stage 4 unlocks slot 3.
		if (CurrentLevel > 0 && StageTroopUnlocks[CurrentLevel] != StageTroopUnlocks[CurrentLevel - 1]) {
			PopupMessage = ((UseJapanese != 0) ? ("新部隊解放\n\n「" + JapaneseTroopNames[StageTroopUnlocks[CurrentLevel]] + "」\n\n" + JapaneseTroopDescriptions[StageTroopUnlocks[CurrentLevel]]) : ("Unlocked Troop\n\n" + EnglishTroopNames[StageTroopUnlocks[CurrentLevel]]));
		}
	}

	/// <summary>
	/// Writes gold, food, dollars and troop levels. PendingGold is saved instead of Gold, so a
	/// purchase or reward is stored at its final value while the display is still counting.
	/// </summary>
	public virtual void SaveProgress ()
	{
		PlayerPrefs.SetInt("gp", PendingGold);
		PlayerPrefs.SetInt("sp", StoredPoints);
		PlayerPrefs.SetInt("fd", Food);
		PlayerPrefs.SetInt("dol", Dollars);

		int index;
		for (index = 0; index <= 9; ++index) {
			PlayerPrefs.SetInt("wl" + index, TroopLevels[index]);
		}
	}
	
	/// <summary>
	/// Resets state for the stage in CurrentLevel, clears the board and rebuilds the waves. OnGUI
	/// sets CurrentLevel before calling it.
	/// </summary>
	public virtual void LoadStage ()
	{
		int index;
		for (index = 0; index < 10; ++index) {
			TroopCooldown[index] = 0;
		}
		ClearBoard();
		WaveProgress = 0f;
		// GridDepth 12 makes the check below false, so RowOffset is always 2 and the back wall is
		// not moved.
		GridWidth = 8;
		GridDepth = 12;
		if (GridDepth == 8) {
			RowOffset = 0;
			Vector3 wallPosition = WallBackTransform.position;
			wallPosition.z = 7.5f;
			WallBackTransform.position = wallPosition;
		} else {
			RowOffset = 2;
		}
		StartX = 4;
		StartZ = 12;
		// Every stage starts with 30 dollars, or 3000 when DebugMode is 2.
		Dollars = 30;
		if (DebugMode == 2) {
			Dollars = 3000;
		}
		FrameTick = 0;
		GameState = 0;
		ActionFlag = 0;
		if (StartX < 0) {
			Direction = 3;
		}
		if (StartZ < 0) {
			Direction = 2;
		}
		if (StartZ > 6) {
			Direction = 0;
		}
		if (StartX > 6) {
			Direction = 1;
		}
		if (CurrentLevel > 0) {
			MessageText = "Stage " + CurrentLevel;
			MessageY = 1.1f;
		}
		// The tutorial arrows are moved to z 99, out of view, on every stage after the first.
		if (CurrentLevel > 1) {
			Vector3 firstArrowPosition = TutorialArrowOne.transform.position;
			firstArrowPosition.z = 99f;
			TutorialArrowOne.transform.position = firstArrowPosition;
			Vector3 secondArrowPosition = TutorialArrowTwo.transform.position;
			secondArrowPosition.z = 99f;
			TutorialArrowTwo.transform.position = secondArrowPosition;
		}
		FrameTick = 1;
		BuildWaveSequence();
	}

	/// <summary>
	/// Returns the slot of the nearest live enemy within maxDistance tiles of tile (tileX, tileZ),
	/// or -1 if there is none. Enemy positions are divided by 10 to convert tenths to tiles.
	/// </summary>
	public virtual int FindTarget (int tileX, int tileZ, float maxDistance)
	{
		int nearestEnemy = 0;
		float nearestDistance = 9999f;
		float distance = 0f;
		int enemy;
		for (enemy = 1; enemy < 30; enemy++) {
			distance = Mathf.Sqrt((tileX - EnemyX[enemy] / 10) * (tileX - EnemyX[enemy] / 10) + (tileZ - EnemyZ[enemy] / 10) * (tileZ - EnemyZ[enemy] / 10));
			if (EnemyType[enemy] > 0 && EnemyHp[enemy] > 0 && distance < nearestDistance && distance < maxDistance) {
				nearestDistance = distance;
				nearestEnemy = enemy;
			}
		}
		// When nothing qualified, nearestDistance is still 9999, so the result becomes -1 instead
		// of slot 0.
		if (nearestDistance > maxDistance) {
			nearestEnemy = -1;
		}
		return nearestEnemy;
	}
	
	/// <summary>
	/// Adds 20% of the base per level above 1, using integer division: level 1 gives the base, and
	/// ScaleByLevel(10, 2) = 60 / 5 = 12.
	/// </summary>
	public virtual int ScaleByLevel (int baseValue, int level)
	{
		return baseValue * (4 + level) / 5;
	}

	/// <summary>
	/// Reads mouse input only when GameTimer is above 0. Press either picks a new troop from the
	/// bottom bar or lifts a placed one, dragging moves it along the grid, and release validates
	/// the drop and places it.
	/// </summary>
	public virtual void Update ()
	{
		int rejectReason = 0;
		Ray ray;
		if (GameTimer > 0 && Input.GetMouseButtonDown(0)) {
			// A click while a popup is open only closes it. OnGUI then stops holding GameTimer at
			// 1.
			if (PopupMessage != string.Empty) {
				PopupMessage = string.Empty;
				return;
			}
			if (CurrentLevel == -2) {
				CurrentLevel = 0;
				return;
			}
			if (Input.mousePosition.y > ScreenHeight * 1.95f && Input.mousePosition.x > ScreenWidth * 1.9f && UpgradeMode == 0) {
				ShowPurchasePanel = 1;
			} else if (CurrentLevel > 0 || UpgradeMode > 0) {
				ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				if (Physics.Raycast(ray, out MouseHit, 100f)) {
					lastMousePosition = Input.mousePosition;
					IsDragging = 1;
					TouchX = MouseHit.point.x;
					TouchZ = MouseHit.point.z;
					print("ray:" + UnityBuiltins.parseInt(TouchX + 1.5f) + "," + UnityBuiltins.parseInt(TouchZ) + " " + TouchX + "," + TouchZ);
					// Bar slot s is drawn at world x s - 1, so adding 1.5 and truncating maps a
					// hit from s - 1.5 to s - 0.5 onto s.
					TouchX = UnityBuiltins.parseInt(TouchX + 1.5f);
					// A press below z -3 is on the troop bar. Anywhere else tries to pick up a
					// troop already on the grid.
					if (SelectedTroopType == 0 && TouchZ < -3f) {
						print("sl:" + UnityBuiltins.parseInt(TouchX) + " " + TroopCooldown[SelectedTroopType]);
						if (GameState == -1) {
							return;
						}
						// A slot still cooling down, or above this stage's unlock, only plays the
						// refuse sound.
						if (TroopCooldown[(int)TouchX] > 0 || TouchX > StageTroopUnlocks[CurrentLevel]) {
							SoundEffectSix.Play();
							return;
						}
						SoundEffectNine.Play();
						SelectedTroopType = (int)TouchX;
						SpawnGridTiles();
						// DraggedTroop is a new clone of the slot's template, and the drag code
						// moves it until release.
						DraggedTroop = (Transform)Instantiate(TroopPrefabs[SelectedTroopType], new Vector3(TouchX, 0f, UnityBuiltins.parseInt(TouchZ)), TroopPrefabs[SelectedTroopType].transform.rotation);
					}
					else {
						// On the grid the hit point is rounded to the nearest tile, so 3.6 becomes
						// 4.
						TouchX = UnityBuiltins.parseInt(MouseHit.point.x + 0.5f);
						TouchZ = UnityBuiltins.parseInt(MouseHit.point.z + 0.5f);
						print("mov:" + TouchX + "," + TouchZ);
						if (TouchX >= 0 && TouchZ >= 0 && TouchX <= 8 && TouchZ <= 10 && TroopGrid[(int)TouchZ + RowOffset, (int)TouchX] > 0) {
							// A troop is lifted only if its TroopGridState is 0 or above 10. Its
							// object is destroyed, a fresh clone follows the mouse, and the cell
							// is cleared.
							if (TroopGridState[(int)TouchZ, (int)TouchX] == 0 || TroopGridState[(int)TouchZ, (int)TouchX] > 10) {
								SelectedTroopType = TroopGrid[(int)TouchZ + RowOffset, (int)TouchX];
								SpawnGridTiles();
								RemoveTroopAt((int)TouchX, (int)TouchZ + RowOffset);
								DraggedTroop = (Transform)Instantiate(TroopPrefabs[SelectedTroopType], new Vector3(TouchX, 0f, UnityBuiltins.parseInt(TouchZ)), TroopPrefabs[SelectedTroopType].transform.rotation);
								TroopGrid[(int)TouchZ + RowOffset, (int)TouchX] = 0;
							}
						}
					}
				}
			}
		}
		if (GameTimer > 0 && Input.GetMouseButtonUp(0)) {
			print("up:" + TouchZ);
			IsDragging = 0;
			ClearGridTiles();
			if (UpgradeMode > 0) {
				return;
			}
			// A drop is refused if dollars are short, it is outside x 1 to 6 or z -1 to 11, the
			// cell is taken, or it lands on column 1 or 6 in stages 1 to 10. TouchX and TouchZ are
			// rounded with +0.5 when indexing.
			if (Dollars < TroopCost[SelectedTroopType] || TouchX < 1f || TouchX > 6f || TouchZ < -1f || TouchZ >= 11f || TroopGrid[(int)(TouchZ + 0.5f + RowOffset), (int)(TouchX + 0.5f)] > 0 || CurrentLevel <= 10 && (TouchX <= 1f || TouchX >= 6f)) {
				rejectReason = 1;
			}
			// During the tutorial wave the only accepted drop is tile (4, 5), which is
			// TroopGrid[7, 4].
			if (CurrentLevel == 1 && WaveNumber == 1) {
				if (UnityBuiltins.parseInt(TouchX + 0.5f) != 4 || UnityBuiltins.parseInt(TouchZ + 0.5f) != 5) {
					rejectReason = 1;
				}
			}
			if (GameState == -1 || CurrentLevel < 0) {
				rejectReason = 2;
			}
			// A refused drop hides both the cursor and the dragged troop at x -99. The refuse
			// sound only plays after GameTimer passes 100.
			if (rejectReason > 0) {
				SelectedTroopType = 0;
				if (rejectReason == 1 && GameTimer > 100) {
					SoundEffectSix.Play();
				}
				Vector3 hiddenCursor = CursorMarker.position;
				hiddenCursor.x = -99f;
				CursorMarker.position = hiddenCursor;
				Vector3 hiddenTroop = DraggedTroop.position;
				hiddenTroop.x = -99f;
				DraggedTroop.position = hiddenTroop;
			} else if (SelectedTroopType == 9) {
				print("remove:" + (TouchX + 0.5f) + "," + (TouchZ + 0.5f));
				Vector3 removedCursor = CursorMarker.position;
				removedCursor.x = -99f;
				CursorMarker.position = removedCursor;
				Vector3 removedTroop = DraggedTroop.position;
				removedTroop.x = -99f;
				DraggedTroop.position = removedTroop;
				RemoveTroopAt((int)((TouchX + 0.5f) * 10), (int)((TouchZ + 0.5f) * 10));
				TroopGrid[(int)(TouchZ + 0.5f + RowOffset), (int)(TouchX + 0.5f)] = 0;
			} else if (SelectedTroopType > 0 && TroopGrid[(int)(TouchZ + 0.5f + RowOffset), (int)(TouchX + 0.5f)] == 0) {
				SoundEffectFive.Play();
				Vector3 placedPosition = DraggedTroop.position;
				placedPosition.x = UnityBuiltins.parseInt(TouchX + 0.5f);
				DraggedTroop.position = placedPosition;
				placedPosition = DraggedTroop.position;
				placedPosition.z = UnityBuiltins.parseInt(TouchZ + 0.5f);
				DraggedTroop.position = placedPosition;
				DraggedTroop.name = "swo" + UnityBuiltins.parseInt(TouchX + 0.5f) + "," + UnityBuiltins.parseInt(TouchZ + 0.5f) + ",";
				Vector3 placedCursor = CursorMarker.position;
				placedCursor.z = -5f;
				CursorMarker.position = placedCursor;
				// Deploy cooldown is cost plus 300 ticks, so Infantry at 20 dollars waits 320
				// fixed steps before it can be placed again.
				TroopCooldown[SelectedTroopType] = TroopCost[SelectedTroopType] + 300;
				Dollars -= TroopCost[SelectedTroopType];
				TroopGrid[(int)(TouchZ + 0.5f + RowOffset), (int)(TouchX + 0.5f)] = SelectedTroopType;
				// Placed HP is twice the base, scaled by level: Infantry at level 2 gets
				// ScaleByLevel(100, 2) = 120.
				TroopHpGrid[(int)(TouchZ + 0.5f + RowOffset), (int)(TouchX + 0.5f)] = ScaleByLevel(TroopHp[SelectedTroopType] * 2, TroopLevels[SelectedTroopType]);
				SelectedTroopType = 0;
				// Swapping in EmptyTransform stops later drags and refusals from moving the troop
				// just placed.
				DraggedTroop = EmptyTransform;
			}
		}
		// While a troop is dragged, it and the cursor follow the mouse, snapping to tiles once
		// above z 0. The cursor turns red for a bad tile and blue for a free one.
		if (GameTimer > 0 && IsDragging > 0 && SelectedTroopType > 0) {
			ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			if (Physics.Raycast(ray, out MouseHit, 100f)) {
				TouchX = MouseHit.point.x;
				TouchZ = MouseHit.point.z + 0.5f;
				if (TouchZ > 0f) {
					TouchX = UnityBuiltins.parseInt(TouchX + 0.5f);
					TouchZ = UnityBuiltins.parseInt(TouchZ + 0.5f);
				}
				Vector3 dragPosition = DraggedTroop.position;
				dragPosition.x = TouchX;
				DraggedTroop.position = dragPosition;
				dragPosition = DraggedTroop.position;
				dragPosition.z = TouchZ;
				DraggedTroop.position = dragPosition;
				Vector3 cursorPosition = CursorMarker.position;
				cursorPosition.x = TouchX;
				CursorMarker.position = cursorPosition;
				cursorPosition = CursorMarker.position;
				cursorPosition.z = TouchZ;
				CursorMarker.position = cursorPosition;
				// Negative coordinates are tested first so the TroopGrid lookup below never gets a
				// negative index.
				if (TouchX < 0f || TouchZ + 0.5f < 0f) {
					CursorMarker.renderer.material.color = new Color(1f, 0f, 0f, 0.5f);
				} else if (TroopGrid[(int)(TouchZ + 0.5f + RowOffset), (int)(TouchX + 0.5f)] > 0) {
					CursorMarker.renderer.material.color = new Color(1f, 0f, 0f, 0.5f);
				}
				else {
					CursorMarker.renderer.material.color = new Color(0f, 0f, 1f, 0.5f);
				}
				// Matches the drop rules: stages 1 to 10 allow columns 2 to 5, and all stages
				// refuse x of 0 or less, 7 or more, or z of 11 or more.
				if (CurrentLevel <= 10) {
					if (TouchX <= 1f || TouchX >= 6f) {
						CursorMarker.renderer.material.color = new Color(1f, 0f, 0f, 0.5f);
					}
				}
				if (TouchX <= 0f || TouchX >= 7f || TouchZ >= 11f) {
					CursorMarker.renderer.material.color = new Color(1f, 0f, 0f, 0.5f);
				}
			}
		}
		// Vertical mouse movement while held becomes ScrollVelocity and scrolls the upgrade list,
		// and FixedUpdate adds inertia after release.
		if (IsDragging > 0) {
			ScrollVelocity = lastMousePosition.y - Input.mousePosition.y;
			ScrollY = ScrollY + ScrollVelocity;
			lastMousePosition.y = Input.mousePosition.y;
		}
	}

	/// <summary>
	/// Applies one hit from an enemy to the troop in a grid cell. Cells with a negative row or
	/// column, a column above GridWidth, or no troop are ignored.
	/// </summary>
	public virtual void EnemyAttackCell (int enemy, int row, int column)
	{
		if (column < 0 || (column > GridWidth) || row < 0) {
			return;
		}
		if (TroopGrid[row, column] == 0) {
			return;
		}
		print("dm: " + TroopHpGrid[row, column] + "  " + column + "," + (row - RowOffset));
		Instantiate(HitParticles, new Vector3(column, 1f, row - RowOffset), HitParticles.transform.rotation);
		// A troop is destroyed only when its HP drops below 0, so one left at exactly 0 keeps
		// standing.
		TroopHpGrid[row, column] = TroopHpGrid[row, column] - EnemyAttackDamage[EnemyType[enemy]];
		if (TroopHpGrid[row, column] < 0) {
			TroopGrid[row, column] = 0;
			RemoveTroopAt(column, row);
		}
	}

	/// <summary>
	/// Returns the troop type in a cell, or 0 for rows outside 0 to 20. Enemies still far up the
	/// field therefore always see an empty cell and keep walking.
	/// </summary>
	public virtual int GetTroopAt (int row, int column)
	{
		if (row >= 0 && row <= 20) {
			return TroopGrid[row, column];
		} else {
			return 0;
		}
	}	

	/// <summary>
	/// Runs the fixed-step simulation: purchase results, gold animation, food regeneration, camera
	/// shake, the stage timer, enemy movement and attacks, troop attacks, arrows, cooldowns and
	/// scroll inertia.
	/// </summary>
	public virtual void FixedUpdate ()
	{
		string purchaseLog = PlayerPrefs.GetString("log");
		// A purchase result is written to the "log" preference and handled once, because the key
		// is emptied. When several product strings match, the last matching check sets
		// PendingGold.
		if (purchaseLog.IndexOf("done") == 0) {
			PlayerPrefs.SetString("log", string.Empty);
			if (purchaseLog.IndexOf("suct99") >= 0) {
				PendingGold = Gold + 10;
			}
			if (purchaseLog.IndexOf("suct500") >= 0) {
				PendingGold = Gold + 520;
			}
			if (purchaseLog.IndexOf("suct1000") >= 0) {
				PendingGold = Gold + 1100;
			}
			if (purchaseLog.IndexOf("suct3000") >= 0) {
				PendingGold = Gold + 3500;
			}
			if (purchaseLog.IndexOf("suct4800") >= 0) {
				PendingGold = Gold + 6000;
			}
			if (purchaseLog.IndexOf("com.coremedia.titan.g100") >= 0) {
				PendingGold = Gold + 100;
			}
			if (purchaseLog.IndexOf("com.coremedia.titan.g520") >= 0) {
				PendingGold = Gold + 520;
			}
			if (purchaseLog.IndexOf("com.coremedia.titan.g1100") >= 0) {
				PendingGold = Gold + 1100;
			}
			if (purchaseLog.IndexOf("com.coremedia.titan.g3500") >= 0) {
				PendingGold = Gold + 3500;
			}
			if (purchaseLog.IndexOf("com.coremedia.titan.g6000") >= 0) {
				PendingGold = Gold + 6000;
			}
			ShowPurchasePanel = 0;
			ShowGoldPrompt = 0;
			SaveProgress();
		}
		// Gold moves 50 per step toward PendingGold and lands on it exactly: 100 to 520 goes 150,
		// 200 up to 500, then 520.
		if (PendingGold > Gold) {
			Gold = Gold + 50;
			if (Gold > PendingGold) {
				Gold = PendingGold;
			}
		}
		if (PendingGold < Gold) {
			Gold = Gold - 50;
			if (Gold < PendingGold) {
				Gold = PendingGold;
			}
		}
		DateTime epoch = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		TimeStamp = (int)((DateTime.UtcNow - epoch).TotalSeconds);
		// One food is added per 60 seconds of real time, up to 100, and the time is saved each
		// time food is added.
		if (TimeStamp - LastSaveTime >= 60) {
			Food++;
			LastSaveTime = TimeStamp;
			if (Food > 100) {
				Food = 100;
			}
			PlayerPrefs.SetInt("ls", LastSaveTime);
			PlayerPrefs.SetInt("fd", Food);
		}
		int enemy;
		Transform arrow;
		int arrowColumn;
		int arrowRow;
		GameObject[] arrows;
		int arrowIndex;
		int index;
		// Shake fades by 0.01 per step, so a hit of 0.3 lasts 30 steps, jittering the camera
		// around x and z 3.5.
		if (ShakeAmount > 0f) {
			ShakeAmount = ShakeAmount - 0.01f;
			Vector3 cameraPosition = Camera.main.transform.position;
			cameraPosition.x = 3.5f + UnityEngine.Random.Range(-ShakeAmount, ShakeAmount);
			Camera.main.transform.position = cameraPosition;
			cameraPosition = Camera.main.transform.position;
			cameraPosition.z = 3.5f + UnityEngine.Random.Range(-ShakeAmount, ShakeAmount);
			Camera.main.transform.position = cameraPosition;
		}
		if (CurrentLevel > 0) {
			++GameTimer;
		}
		// While a popup is showing, the timer is held at 1, so no wave spawns and Update still
		// accepts the click that closes it.
		if (PopupMessage != string.Empty && GameTimer > 1) {
			GameTimer = 1;
		}
		// One dollar is added every 50 ticks, at ticks 49, 99, 149 and so on.
		if (GameTimer % 50 == 49) {
			Dollars++;
		}
		if (GameTimer == 200) {
			SpawnWaveEnemies();
		}
		enemy = 1;
		while (enemy < 30) {
			if (EnemyType[enemy] > 0) {
				// An enemy walks while its own cell holds no troop and it has not reached z 0.
				// Otherwise it stops and attacks.
				if (GetTroopAt((int)(EnemyZ[enemy] / 10 + RowOffset), (int)(EnemyX[enemy] / 10)) == 0 && EnemyZ[enemy] > 0) {
					// In the tutorial wave the enemy stops at z 9 until a troop sits in
					// TroopGrid[7, 4].
					if (!(CurrentLevel == 1 && WaveNumber == 1 && EnemyZ[enemy] < 90 && TroopGrid[7, 4] == 0)) {
						// With FrameTick 1 the base speed is 0.1 tenths per step. Type 2 adds 1/7
						// more, and type 6 adds 0.4, making 0.5.
						EnemyZ[enemy] = EnemyZ[enemy] - FrameTick / 10f;
					}
					if (EnemyType[enemy] == 2) {
						EnemyZ[enemy] = EnemyZ[enemy] - FrameTick / 7f;
					}
					if (EnemyType[enemy] == 6) {
						EnemyZ[enemy] = EnemyZ[enemy] - FrameTick / 2.5f;
					}
				}
				else {
					// Attack interval is 100 ticks, or 50 for type 4.
					if (EnemyAttackCooldown[enemy] <= 0) {
						if (EnemyType[enemy] == 4) {
							EnemyAttackCooldown[enemy] = 50;
						}
						else {
							EnemyAttackCooldown[enemy] = 100;
						}
						EnemyTitans[enemy].animation.Play("att");
						// At z 0 or below the enemy hits the city wall instead of a troop. When
						// CastleHp reaches 0, the board is cleared, music stops and GameState
						// becomes -1.
						if (EnemyZ[enemy] <= 0f) {
							ShakeAmount = 0.3f;
							CastleHp -= EnemyAttackDamage[EnemyType[enemy]];
							print("cas <-- " + CastleHp);
							if (CastleHp <= 0) {
								ClearBoard();
								GameObject.Find("def").audio.Stop();
								GameObject.Find("edgy").audio.Stop();
								SoundEffectTen.Play();
								GameState = -1;
							}
						}
						else {
							// Enemies hit their own cell. Types 8 and 9 also hit the row one tile
							// closer to the wall, and type 9 hits all eight cells around it,
							// making a 3x3 area.
							EnemyAttackCell(enemy, (int)(EnemyZ[enemy] / 10 + RowOffset), (int)(EnemyX[enemy] / 10));
							if (EnemyType[enemy] == 8 || EnemyType[enemy] == 9) {
								EnemyAttackCell(enemy, (int)(EnemyZ[enemy] / 10 + RowOffset - 1), (int)(EnemyX[enemy] / 10));
							}
							if (EnemyType[enemy] == 9) {
								EnemyAttackCell(enemy, (int)(EnemyZ[enemy] / 10 + RowOffset - 1), (int)(EnemyX[enemy] / 10 + 1));
							}
							if (EnemyType[enemy] == 9) {
								EnemyAttackCell(enemy, (int)(EnemyZ[enemy] / 10 + RowOffset - 1), (int)(EnemyX[enemy] / 10 - 1));
							}
							if (EnemyType[enemy] == 9) {
								EnemyAttackCell(enemy, (int)(EnemyZ[enemy] / 10 + RowOffset), (int)(EnemyX[enemy] / 10 + 1));
							}
							if (EnemyType[enemy] == 9) {
								EnemyAttackCell(enemy, (int)(EnemyZ[enemy] / 10 + RowOffset), (int)(EnemyX[enemy] / 10 - 1));
							}
							if (EnemyType[enemy] == 9) {
								EnemyAttackCell(enemy, (int)(EnemyZ[enemy] / 10 + RowOffset + 1), (int)(EnemyX[enemy] / 10 + 1));
							}
							if (EnemyType[enemy] == 9) {
								EnemyAttackCell(enemy, (int)(EnemyZ[enemy] / 10 + RowOffset + 1), (int)(EnemyX[enemy] / 10 - 1));
							}
							if (EnemyType[enemy] == 9) {
								EnemyAttackCell(enemy, (int)(EnemyZ[enemy] / 10 + RowOffset + 1), (int)(EnemyX[enemy] / 10));
							}
						}
					}
				}
				// The enemy's transform is set from the stored tenths each step, whether it moved
				// or attacked.
				Vector3 enemyPosition = EnemyTitans[enemy].position;
				enemyPosition.x = EnemyX[enemy] / 10f;
				EnemyTitans[enemy].position = enemyPosition;
				enemyPosition = EnemyTitans[enemy].position;
				enemyPosition.z = EnemyZ[enemy] / 10f;
				EnemyTitans[enemy].position = enemyPosition;
				// The walk animation restarts at half speed whenever no clip is playing, including
				// after an attack ends.
				if (!EnemyTitans[enemy].transform.animation.isPlaying) {
					EnemyTitans[enemy].animation["walk"].speed = 0.5f;
					EnemyTitans[enemy].animation.Play("walk");
				}
			}
			// Cooldowns count down for every slot, so a stopped enemy strikes again 100 ticks
			// after its last attack.
			if (EnemyAttackCooldown[enemy] > 0) {
				EnemyAttackCooldown[enemy] = EnemyAttackCooldown[enemy] - 1;
			}
			++enemy;
		}
		int row;
		row = 0;
		// Scans every grid cell in columns 0 to 6 for a troop with attack power whose cell
		// cooldown is 0. Type 4 has 0 attack, so it never gets past this test.
		while (row < GridDepth) {
			int column;
			column = 0;
			while (column <= 6) {
				if (TroopGrid[row, column] > 0 && TroopAttack[TroopGrid[row, column]] > 0 && AttackCooldownGrid[row, column] == 0) {
					// Type 6 fires an arrow object from z = row - 1 and waits 99 ticks. The arrow
					// loop below resolves its damage.
					if (TroopGrid[row, column] == 6) {
						AttackCooldownGrid[row, column] = 99;
						ArrowX[0] = column;
						ArrowZ[0] = row - 1;
						ArrowActive[0] = 1;
						GameObject.Find("swo" + column + "," + (row - RowOffset) + ",").transform.animation.Play("att");
						arrow = (Transform)Instantiate(ArrowPrefab, new Vector3(ArrowX[0], 0.5f, ArrowZ[0]), ArrowPrefab.transform.rotation);
						arrow.name = "arr0";
					}
					else if (TroopGrid[row, column] == 8) {
						enemy = FindTarget(column, row - RowOffset, 1.5f);
						if (enemy >= 0) {
							AttackCooldownGrid[row, column] = 99;
							EnemyHp[enemy] = EnemyHp[enemy] - TroopAttack[TroopGrid[row, column]];
							print("mob:" + TroopGrid[row, column] + " x:" + column + " z:" + row + " e:" + enemy + " eh:" + EnemyHp[enemy]);
							GameObject.Find("swo" + column + "," + (row - RowOffset) + ",").transform.animation.Play("att");
							Vector3 troopPosition = GameObject.Find("swo" + column + "," + (row - RowOffset) + ",").transform.position;
							troopPosition.x = EnemyX[enemy] / 10f;
							GameObject.Find("swo" + column + "," + (row - RowOffset) + ",").transform.position = troopPosition;
							troopPosition = GameObject.Find("swo" + column + "," + (row - RowOffset) + ",").transform.position;
							troopPosition.z = EnemyZ[enemy] / 10f;
							GameObject.Find("swo" + column + "," + (row - RowOffset) + ",").transform.position = troopPosition;
							if (EnemyHp[enemy] <= 0) {
								KillEnemy(enemy);
							}
						}
					}
					else {
						// Other troops hit every live enemy in the same column whose row is within
						// the troop's range, damaging all of them in the same pass. Type 5 has
						// range 2.
						enemy = 1;
						while (enemy <= 30) {
							if (Mathf.Abs(EnemyX[enemy] / 10 - column) < 1f && Mathf.Abs(EnemyZ[enemy] / 10 + RowOffset - row) <= TroopRange[TroopGrid[row, column]] && EnemyHp[enemy] > 0 && TroopGrid[row, column] != 4) {
								SoundEffectFive.Play();
								AttackCooldownGrid[row, column] = 100;
								EnemyHp[enemy] = EnemyHp[enemy] - ScaleByLevel(TroopAttack[TroopGrid[row, column]], TroopLevels[TroopGrid[row, column]]);
								print("at -->" + TroopGrid[row, column] + " x:" + column + " z:" + row + " e:" + enemy + " dm:" + ScaleByLevel(TroopAttack[TroopGrid[row, column]], TroopLevels[TroopGrid[row, column]]) + " eh:" + EnemyHp[enemy]);
								GameObject.Find("swo" + column + "," + (row - RowOffset) + ",").transform.animation.Play("att");
								if (EnemyHp[enemy] <= 0) {
									KillEnemy(enemy);
								}
							}
							++enemy;
						}
					}
				}
				// The cooldown counts down every step. The check at 50 is the moment type 8
				// returns to its own tile.
				if (AttackCooldownGrid[row, column] > 0) {
					AttackCooldownGrid[row, column] = AttackCooldownGrid[row, column] - 1;
					if (AttackCooldownGrid[row, column] == 50 && TroopGrid[row, column] == 8) {
						print("ret:");
						GameObject.Find("swo" + column + "," + (row - RowOffset) + ",").transform.position = new Vector3(column, 0f, row - RowOffset);
					}
				}
				++column;
			}
			++row;
		}
		// Arrows are found by tag each step and move 0.2 tiles along z. Reaching z 10, or hitting
		// an enemy, destroys them.
		arrows = GameObject.FindGameObjectsWithTag("arr");
		arrowIndex = 1;
		while (arrowIndex < arrows.Length) {
			HasArrowHit = 0;
			Vector3 arrowPosition = arrows[arrowIndex].transform.position;
			arrowPosition.z = arrows[arrowIndex].transform.position.z + 0.2f;
			arrows[arrowIndex].transform.position = arrowPosition;
			if (arrows[arrowIndex].transform.position.z > 10f) {
				HasArrowHit = 1;
			}
			arrowColumn = (int)arrows[arrowIndex].transform.position.x;
			arrowRow = (int)arrows[arrowIndex].transform.position.z;
			enemy = 1;
			while (enemy <= 30) {
				// An arrow hits any live enemy in its column within 2 tiles of its row, for
				// ScaleByLevel(8, TroopLevels[6]) damage.
				if (Mathf.Abs(EnemyX[enemy] / 10 - arrowColumn) < 1f && Mathf.Abs(EnemyZ[enemy] / 10 + RowOffset - arrowRow) <= 2f && EnemyHp[enemy] > 0) {
					AttackCooldownGrid[arrowRow, arrowColumn] = 100;
					HasArrowHit = 1;
					EnemyHp[enemy] = EnemyHp[enemy] - ScaleByLevel(8, TroopLevels[6]);
					print("arr:" + TroopGrid[arrowRow, arrowColumn] + " x:" + arrowColumn + " z:" + arrowRow + " e:" + enemy + " eh:" + EnemyHp[enemy]);
					if (EnemyHp[enemy] <= 0) {
						KillEnemy(enemy);
					}
				}
				++enemy;
			}
			if (HasArrowHit > 0) {
				ArrowActive[arrowIndex] = 0;
				ArrowX[arrowIndex] = 0f;
				ArrowZ[arrowIndex] = 0f;
				Destroy(arrows[arrowIndex]);
			}
			++arrowIndex;
		}
		// Deploy cooldowns for troop types 0 to 9 count down here. OnGUI draws them as shrinking
		// overlays.
		for (index = 0; index < 10; ++index) {
			if (TroopCooldown[index] > 0) {
				TroopCooldown[index] = TroopCooldown[index] - 1;
			}
		}
		// The stage message slides up by deltaTime each step until it passes -0.3.
		if (MessageY > -0.3f && GameTimer > 0) {
			MessageY -= Time.deltaTime;
		}
		// Scroll velocity decays by 2 per step toward 0 and is applied only after release, giving
		// the upgrade list some inertia.
		if (ScrollVelocity < 0f) {
			ScrollVelocity = ScrollVelocity + 2f;
			if (ScrollVelocity >= 0f) {
				ScrollVelocity = 0f;
			}
		}
		if (ScrollVelocity > 0f) {
			ScrollVelocity = ScrollVelocity - 2f;
			if (ScrollVelocity <= 0f) {
				ScrollVelocity = 0f;
			}
		}
		if (IsDragging == 0) {
			ScrollY = ScrollY + ScrollVelocity;
		}
		// The list offset stays between 300 and -800 * Screen.height / 320, which is -1600 on a
		// 640-pixel screen.
		if (BaseScrollY + ScrollY > 300f) {
			ScrollY = -BaseScrollY + 300f;
		}
		if (BaseScrollY + ScrollY < -800 * Screen.height / 320) {
			ScrollY = -800 * Screen.height / 320 - BaseScrollY;
		}
	}

	/// <summary>
	/// Destroys each "swo" object whose position matches the column and the grid row converted to
	/// world z, with an explosion and a sound. It does not change TroopGrid, so callers clear the
	/// cell themselves.
	/// </summary>
	public virtual void RemoveTroopAt (int column, int row)
	{
		print("del:" + column + "," + row);
		GameObject[] troops = GameObject.FindGameObjectsWithTag("swo");
		int index;
		index = 0;
		while (index < troops.Length) {
			if (column == troops[index].transform.position.x) {
				if (row - RowOffset == troops[index].transform.position.z) {
					ExplosionEffect.transform.position = new Vector3(column, 1f, row - RowOffset);
					ExplosionEffect.particleSystem.Play();
					Destroy(troops[index]);
					SoundEffectTwo.Play();
				}
			}
			++index;
		}
	}

	/// <summary>
	/// Removes a dead enemy and pays 25 plus a fifth of its max HP, so type 5 with 250 HP gives 75
	/// dollars. It then advances the wave and checks for the stage win.
	/// </summary>
	public virtual void KillEnemy (int enemy)
	{
		print("dele:" + enemy);
		ExplosionEffect.transform.position = new Vector3(EnemyX[enemy] / 10, 1f, EnemyZ[enemy] / 10);
		ExplosionEffect.particleSystem.Play();
		Dollars = Dollars + 25 + EnemyMaxHp[EnemyType[enemy]] / 5;
		GameObject[] enemies = GameObject.FindGameObjectsWithTag("ene");
		int index;
		index = 0;
		while (index < enemies.Length) {
			if (enemies[index].name == "ene" + enemy) {
				// Spawned enemies share their "ene" names with the templates Awake looks up, so
				// only objects at x below 10 are destroyed.
				if (enemies[index].transform.position.x < 10f) {
					SoundEffectOne.Play();
					Destroy(enemies[index]);
					EnemyType[enemy] = 0;
				}
			}
			++index;
		}
		--EnemiesRemaining;
		// When the last enemy of a wave dies, GameTimer returns to 0 so the next wave spawns 200
		// ticks later. After the final wave the stage is won.
		if (EnemiesRemaining <= 0) {
			++WaveNumber;
			if (WaveNumber > MaxWaves) {
				if (CurrentLevel > HighestLevel) {
					HighestLevel = CurrentLevel;
				}
				WaveNumber = MaxWaves;
				// Reward scales with remaining wall HP: stage 4 with 800 of 1000 HP gives 800 *
				// 115 / 1000 = 92 gold.
				PendingGold = Gold + CastleHp * (95 + CurrentLevel * 5) / ScaleByLevel(1000, TroopLevels[0]);
				GameState = 2;
				GameObject.Find("edgy").audio.Stop();
				SoundEffectEight.Play();
			}
			else {
				GameTimer = 0;
			}
		}
	}

	/// <summary>
	/// Takes the next token as a number and removes it. "4,1,11," returns 4 and leaves "1,11,". An
	/// empty string, a missing comma or an empty token returns 0 and leaves the string as it is.
	/// </summary>
	public virtual int NextWaveCount ()
	{
		int count;
		if (RemainingWaveData == string.Empty) {
			count = 0;
		}
		else {
			int separator = RemainingWaveData.IndexOf(',');
			if (separator < 0) {
				count = 0;
			}
			else {
				string token = RemainingWaveData.Substring(0, separator);
				if (token.Length == 0) {
					count = 0;
				}
				else {
					RemainingWaveData = RemainingWaveData.Substring(separator + 1);
					count = UnityBuiltins.parseInt(token);
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Returns the text before the next comma and removes it with the comma. If no comma is left,
	/// it returns an empty string and spawns nothing.
	/// </summary>
	public virtual string NextWaveToken ()
	{
		string token;
		if (RemainingWaveData == string.Empty) {
			token = string.Empty;
		}
		else {
			int separator = RemainingWaveData.IndexOf(',');
			if (separator < 0) {
				token = string.Empty;
			}
			else {
				token = RemainingWaveData.Substring(0, separator);
				RemainingWaveData = RemainingWaveData.Substring(separator + 1);
			}
		}
		return token;
	}

	/// <summary>
	/// Draws the whole interface each GUI event, in this order: the in-stage HUD, the troop bar,
	/// then a popup, or else the purchase panel, the upgrade screen, or the result, title,
	/// stage-select and tutorial screens chosen by state.
	/// </summary>
	public virtual void OnGUI ()
	{
		GUI.skin = skin3;
		ScreenWidth = Screen.width;
		ScreenHeight = Screen.height;
		GUI.skin.label.fontSize = 24;
		if (CurrentLevel > 0) {
			GUI.color = new Color(1f, 1f, 1f, 0.7f);
			GUI.Button(new Rect(0, 0, ScreenWidth * 0.25f, ScreenHeight * 0.05f), string.Empty);
			GUI.Button(new Rect(ScreenWidth * 0.75f, 0, ScreenWidth * 0.25f, ScreenHeight * 0.05f), string.Empty);
			GUI.DrawTexture(new Rect(ScreenWidth * 0.3f, ScreenWidth * 0.03f, ScreenWidth * 0.4f, ScreenHeight * 0.02f), TopBarImage);
			GUI.color = new Color(1f, 1f, 1f, 1f);
			// The health bar width is 30% of the screen times the fraction of wall HP left.
			GUI.DrawTexture(new Rect(ScreenWidth * 0.35f, ScreenHeight * 0.82f, ScreenWidth * (CastleHp * 0.3f / ScaleByLevel(1000, TroopLevels[0])), ScreenHeight * 0.02f), HealthBarFill);
			GUI.DrawTexture(new Rect(ScreenWidth * 0.34f, ScreenHeight * 0.82f, ScreenWidth * 0.32f, ScreenHeight * 0.02f), HealthBarFrame);
			GUI.Label(new Rect(ScreenWidth * 0.4f, ScreenHeight * 0.82f, ScreenWidth * 0.32f, ScreenHeight * 0.04f), "City Wall " + CastleHp);
			// The wave marker creeps 0.001 per GUI call toward 0.4 times the fraction of waves
			// reached.
			if (WaveProgress < 0.4f * WaveNumber / MaxWaves) {
				WaveProgress += 0.001f;
			}
			GUI.DrawTexture(new Rect(ScreenWidth * (0.7f - WaveProgress), ScreenWidth * 0.01f, ScreenWidth * 0.08f, ScreenWidth * 0.08f), WaveProgressIcon);
			GUI.DrawTexture(new Rect(ScreenWidth * 0.27f, -ScreenWidth * 0.01f, ScreenWidth * 0.1f, ScreenWidth * 0.1f), WaveMarkerIcon);
			GUI.DrawTexture(new Rect(ScreenWidth * 0.01f, ScreenHeight * 0.01f, ScreenWidth * 0.05f, ScreenWidth * 0.05f), DollarIcon);
			GUI.Label(new Rect(ScreenWidth * 0.07f, ScreenHeight * 0.012f, ScreenWidth * 0.1f, ScreenWidth * 0.05f), string.Empty + Dollars);
			GUI.DrawTexture(new Rect(ScreenWidth * 0.77f, ScreenHeight * 0.005f, ScreenWidth * 0.06f, ScreenWidth * 0.06f), GoldIcon);
			GUI.Label(new Rect(ScreenWidth * 0.85f, ScreenHeight * 0.012f, ScreenWidth * 0.1f, ScreenWidth * 0.05f), string.Empty + Gold);
		}
		if (DebugMode == 1) {
			GUI.Label(new Rect(0, ScreenHeight * 0.1f, ScreenWidth * 0.5f, ScreenWidth * 0.1f), "Lv:" + CurrentLevel + " wv:" + WaveNumber + "/" + MaxWaves + " em:" + EnemiesRemaining + " cas:" + CastleHp);
			GUI.Label(new Rect(ScreenWidth * 0.8f, ScreenHeight * 0.1f, ScreenWidth * 0.2f, ScreenWidth * 0.1f), " tm:" + GameTimer);
		}
		int slot;
		float slotWidth;
		Vector3 slotScreen;
		float cooldownHeight;
		Array purchaseLabels;
		int productIndex;
		int troopIndex;
		Texture soundIcon;
		int stageColumn;
		int stageRow;
		float pulse;
		for (slot = 1; slot <= 8; slot++) {
			// Slot s sits at world x s - 1, z -3, and the gap between neighbouring slots on screen
			// gives the slot width.
			slotScreen = Camera.main.WorldToScreenPoint(new Vector3(-1f + slot * 1f, 0f, -3f));
			slotWidth = Camera.main.WorldToScreenPoint(new Vector3(slot * 1f, 0f, -3f)).x - Camera.main.WorldToScreenPoint(new Vector3(-1f + slot * 1f, 0f, -3f)).x;
			GUI.skin.label.fontSize = 16;
			// The overlay height shrinks with the remaining deploy cooldown: it is full right
			// after placement and gone when ready.
			cooldownHeight = slotWidth * TroopCooldown[slot] / (TroopCost[slot] + 300);
			if (TroopCooldown[slot] > 0) {
				Color overlayColor = GUI.color;
				overlayColor.a = 0.5f;
				GUI.color = overlayColor;
				GUI.DrawTexture(new Rect(slotScreen.x - slotWidth / 2, ScreenHeight * 0.9f + 8, slotWidth, cooldownHeight), CooldownOverlay);
				overlayColor = GUI.color;
				overlayColor.a = 1f;
				GUI.color = overlayColor;
			}
			if (CurrentLevel > 0 && slot <= StageTroopUnlocks[CurrentLevel]) {
				GUI.skin = skin;
				GUI.skin.box.fontSize = 20;
				GUI.DrawTexture(new Rect(slotScreen.x - slotWidth / 2, ScreenHeight * 0.9f + 8, slotWidth, slotWidth), TroopFrameImage);
				GUI.Box(new Rect(slotScreen.x - 25, ScreenHeight * 0.9f + 12, 50, 26), "Lv" + TroopLevels[slot]);
				GUI.Box(new Rect(slotScreen.x - 25, ScreenHeight * 1f - 40, 50, 26), "$" + TroopCost[slot]);
				GUI.skin = skin3;
				GUI.skin.label.fontSize = 48;
			}
		}
		if (PopupMessage != string.Empty) {
			GUI.Button(new Rect(ScreenWidth * 0.15f, ScreenHeight * 0.3f, ScreenWidth * 0.7f, ScreenHeight * 0.4f), ((UseJapanese != 0) ? (PopupMessage + "\n\n\nタップでスタート") : (PopupMessage + "\n\n\nTap to start")));
		} else {
			purchaseLabels = new Array(new object[]{string.Empty, "Buy 100 Gold", "Buy 520 Gold", "Buy 1100 Gold", "Buy 3500 Gold", "Buy 6000 Gold"});
			if (ShowPurchasePanel > 0) {
				GUI.DrawTexture(new Rect(0, 0, ScreenWidth, ScreenHeight), OverlayImage);
				productIndex = 1;
				while (productIndex <= 5) {
					// Button n shows purchase label n and buys ProductIds[n - 1]. FixedUpdate
					// applies the result when it appears in the "log" preference.
					if (GUI.Button(new Rect(ScreenWidth * 0.3f, ScreenHeight * (productIndex + 1) * 0.1f, ScreenWidth * 0.4f, ScreenHeight * 0.1f), string.Empty + purchaseLabels[productIndex])) {
						ShowPurchasePanel = productIndex + 1;
						Store.Buy(ProductIds[productIndex - 1]);
						return;
					}
					GUI.Label(new Rect(ScreenWidth * 0.3f, ScreenHeight * (productIndex + 1) * 0.1f, ScreenWidth * 0.075f, ScreenHeight * 0.075f), GoldIcon);
					++productIndex;
				}
				if (GUI.Button(new Rect(ScreenWidth * 0.4f, ScreenHeight * 0.8f, ScreenWidth * 0.2f, ScreenHeight * 0.1f), "Cancel")) {
					ShowPurchasePanel = 0;
				}
			}
			else if (UpgradeMode > 0) {
				GUI.DrawTexture(new Rect(0, 0, ScreenWidth, ScreenHeight), OverlayImage);
				if (ShowGoldPrompt > 0) {
					GUI.skin = skin3;
					GUI.Box(new Rect(ScreenWidth * 0.2f, ScreenHeight * 1 / 3, ScreenWidth * 0.6f, ScreenHeight * 0.32f), ((UseJapanese != 0) ? "\n\n\nゴールドが足りません\n\nゴールドを購入しますか？" : "\n\n\nNot enough gold\n\nBuy gold?"));
					if (GUI.Button(new Rect(ScreenWidth * 0.3f, ScreenHeight * 1 / 3 + ScreenHeight * 0.35f, ScreenWidth * 0.4f, ScreenWidth * 0.1f), ((UseJapanese != 0) ? "はい" : "Yes"))) {
						ShowPurchasePanel = 1;
					}
					if (GUI.Button(new Rect(ScreenWidth * 0.7f, ScreenHeight * 1 / 3, ScreenWidth * 0.1f, ScreenWidth * 0.1f), CancelIcon)) {
						ShowGoldPrompt = 0;
					}
				}
				else {
					troopIndex = 0;
					while (troopIndex <= 8) {
						GUI.skin.label.fontSize = 24;
						GUI.Box(new Rect(ScreenWidth * 0.1f, ScreenHeight * troopIndex / 3 + BaseScrollY + ScrollY, ScreenWidth * 0.8f, ScreenHeight * 0.32f), string.Empty);
						GUI.DrawTexture(new Rect(ScreenWidth * 0.16f - 2, ScreenHeight * troopIndex / 3 + BaseScrollY + ScrollY + ScreenHeight * 0.05f - 2, ScreenWidth * 0.2f + 4, ScreenWidth * 0.2f + 4), TroopPortraitFrame);
						if (troopIndex <= StageTroopUnlocks[HighestLevel]) {
							GUI.Label(new Rect(ScreenWidth * 0.16f - 2, ScreenHeight * troopIndex / 3 + BaseScrollY + ScrollY + ScreenHeight * 0.05f - 2, ScreenWidth * 0.2f + 4, ScreenWidth * 0.2f + 4), TroopPortraits[troopIndex]);
							// Upgrade price is cost * 10 * 2^(level - 1): Infantry at cost 20
							// costs 200 at level 1 and 800 at level 3.
							if (GUI.Button(new Rect(ScreenWidth * 0.35f, ScreenHeight * troopIndex / 3 + BaseScrollY + ScrollY + ScreenHeight * 0.25f, ScreenWidth * 0.3f, ScreenWidth * 0.1f), "  " + (TroopCost[troopIndex] * 10 * Mathf.Pow(2, TroopLevels[troopIndex] - 1)) + "  ")) {
								if (Gold < TroopCost[troopIndex] * 10 * Mathf.Pow(2, TroopLevels[troopIndex] - 1)) {
									ShowGoldPrompt = 1;
								}
								else {
									SoundEffectSeven.Play();
									// Gold is spent through PendingGold and saved at once. The
									// displayed Gold counts down in FixedUpdate.
									PendingGold = (int)(Gold - TroopCost[troopIndex] * 10 * Mathf.Pow(2, TroopLevels[troopIndex] - 1));
									TroopLevels[troopIndex] = TroopLevels[troopIndex] + 1;
									SaveProgress();
								}
							}
							GUI.DrawTexture(new Rect(ScreenWidth * 0.38f, ScreenHeight * troopIndex / 3 + BaseScrollY + ScrollY + ScreenHeight * 0.26f, ScreenWidth * 0.05f, ScreenWidth * 0.05f), GoldIcon);
							if (UseJapanese == 0) {
								GUI.Label(new Rect(ScreenWidth * 0.4f, ScreenHeight * troopIndex / 3 + BaseScrollY + ScrollY + ScreenHeight * 0.02f, ScreenWidth * 0.4f, ScreenHeight * 0.32f), EnglishTroopNames[troopIndex] + "\nLevel " + TroopLevels[troopIndex] + " → " + (TroopLevels[troopIndex] + 1) + "\n\nHitPoints\nDamagePerSecond\nAttackRange\n");
								GUI.Label(new Rect(ScreenWidth * 0.7f, ScreenHeight * troopIndex / 3 + BaseScrollY + ScrollY + ScreenHeight * 0.02f, ScreenWidth * 0.45f, ScreenHeight * 0.32f), "\n\n\n" + EnglishTroopDescriptions[troopIndex]);
							}
							else {
								GUI.Label(new Rect(ScreenWidth * 0.4f, ScreenHeight * troopIndex / 3 + BaseScrollY + ScrollY + ScreenHeight * 0.02f, ScreenWidth * 0.4f, ScreenHeight * 0.32f), JapaneseTroopNames[troopIndex] + "\nLevel " + TroopLevels[troopIndex] + " → " + (TroopLevels[troopIndex] + 1));
								GUI.Label(new Rect(ScreenWidth * 0.4f, ScreenHeight * troopIndex / 3 + BaseScrollY + ScrollY + ScreenHeight * 0.02f, ScreenWidth * 0.45f, ScreenHeight * 0.32f), "\n\n\n" + JapaneseTroopDescriptions[troopIndex]);
							}
							GUI.skin.label.fontSize = 16;
						}
						++troopIndex;
					}
					GUI.skin = skin2;
					GUI.Label(new Rect(ScreenWidth * 0.2f, 0, ScreenWidth * 0.6f, ScreenHeight * 0.075f), "Upgrade");
					GUI.Button(new Rect(ScreenWidth * 0.35f, ScreenWidth * 0.15f, ScreenWidth * 0.3f, ScreenHeight * 0.05f), string.Empty);
					GUI.DrawTexture(new Rect(ScreenWidth * 0.37f, ScreenWidth * 0.15f, ScreenWidth * 0.06f, ScreenWidth * 0.06f), GoldIcon);
					GUI.Box(new Rect(ScreenWidth * 0.2f, ScreenHeight * 0.15f, ScreenWidth * 0.6f, ScreenHeight * 0.1f), ((UseJapanese != 0) ? "ゴールドを消費して\nアップグレードできます" : "You can upgrade\nby spending gold."));
					GUI.skin = skin;
					GUI.skin.label.fontSize = 30;
					GUI.Label(new Rect(ScreenWidth * 0.45f, ScreenWidth * 0.16f, ScreenWidth * 0.15f, ScreenWidth * 0.05f), string.Empty + Gold);
					GUI.skin = skin3;
					if (GUI.Button(new Rect(0, 0, ScreenWidth * 0.15f, ScreenWidth * 0.15f), PreviousArrowIcon)) {
						UpgradeMode = 0;
						CurrentLevel = 0;
					}
					if (GUI.Button(new Rect(ScreenWidth * 0.85f, 0, ScreenWidth * 0.15f, ScreenWidth * 0.15f), NextArrowIcon)) {
						UpgradeMode = 0;
						CurrentLevel = -1;
					}
				}
			}
			else {
				// While the win state lasts, every GUI call marks the next stage unlocked and
				// saves. Continue leaves for the upgrade screen.
				if (GameState == 2 && GameMode == 0) {
					PlayerPrefs.SetInt("lv" + (CurrentLevel + 1), 1);
					SaveProgress();
					if (CurrentLevel == 20) {
						GUI.Button(new Rect(ScreenWidth * 0.15f, ScreenHeight * 0.1f, ScreenWidth * 0.7f, ScreenHeight * 0.4f), ((UseJapanese != 0) ? ("\nクリア\nおめでとうございます！\n\nこの後のステージは\nアップデートで追加予定です\nぜひチェックしてください\nGold +" + (CastleHp * (95 + CurrentLevel * 5) / ScaleByLevel(1000, TroopLevels[0]))) : "Thank you for playing!\n\nMore stages will be added\n\nPlease check for updates"));
					} else {
						GUI.Button(new Rect(ScreenWidth * 0.2f, ScreenHeight * 0.1f, ScreenWidth * 0.6f, ScreenHeight * 0.3f), "\nStage Clear !!\n\nGold +" + (CastleHp * (95 + CurrentLevel * 5) / ScaleByLevel(1000, TroopLevels[0])));
					}
					if (GUI.Button(new Rect(ScreenWidth * 0.35f, ScreenHeight * 0.6f, ScreenWidth * 0.3f, ScreenWidth * 0.15f), "Continue")) {
						GameState = 0;
						UpgradeMode = 2;
						ScrollY = 300f;
					}
				}
				if (GameState == -1) {
					GUI.Box(new Rect(ScreenWidth * 0.2f, ScreenHeight * 0.2f, ScreenWidth * 0.6f, ScreenWidth * 0.4f), "\n\n\nGame Over");
					if (GUI.Button(new Rect(ScreenWidth * 0.3f, ScreenHeight * 0.5f, ScreenWidth * 0.4f, ScreenHeight * 0.1f), "Continue")) {
						GameState = 0;
						UpgradeMode = 2;
						ScrollY = 300f;
					}
				}
				if (CurrentLevel == 0) {
					GUI.DrawTexture(new Rect(0, 0, ScreenWidth, ScreenHeight), OverlayImage);
					GUI.DrawTexture(new Rect(ScreenWidth * 0.05f, ScreenHeight * 0.2f, ScreenWidth * 0.9f, ScreenWidth * 0.4f), TitleImage);
					if (GUI.Button(new Rect(ScreenWidth * 0.25f, ScreenHeight * 0.5f, ScreenWidth * 0.5f, ScreenWidth * 0.12f), ((UseJapanese != 0) ? "プレイ" : "Play"))) {
						CurrentLevel = -1;
					}
					if (GUI.Button(new Rect(ScreenWidth * 0.25f, ScreenHeight * 0.6f, ScreenWidth * 0.5f, ScreenWidth * 0.12f), ((UseJapanese != 0) ? "アップグレード" : "Upgrade"))) {
						UpgradeMode = 2;
						GameTimer = 1;
						ScrollY = 300f;
					}
					if (SoundVolume > 0f) {
						soundIcon = SoundOnIcon;
					}
					else {
						soundIcon = SoundOffIcon;
					}
					if (GUI.Button(new Rect(0, ScreenHeight * 0.8f, ScreenWidth * 0.1f, ScreenWidth * 0.1f), soundIcon)) {
						// Toggles between 0.5 and 0 when the volume is at one of those values.
						SoundVolume = 0.5f - SoundVolume;
						ApplySoundVolume();
					}
				}
				GUI.skin.label.fontSize = 24;
				GUI.skin.box.fontSize = 24;
				if (CurrentLevel == -1) {
					GUI.DrawTexture(new Rect(0, 0, ScreenWidth, ScreenHeight), StageSelectBackground);
					GUI.skin = skin2;
					GUI.Label(new Rect(ScreenWidth * 0.2f, 0, ScreenWidth * 0.6f, ScreenHeight * 0.075f), "Stage Select");
					GUI.Box(new Rect(ScreenWidth * 0.1f, ScreenHeight * 0.08f, ScreenWidth * 0.8f, ScreenHeight * 0.12f), ((UseJapanese != 0) ? (Food + "         " + Gold + "\n\nステージを選んでください\n食料を消費します。食料は1分で1増加します") : (Food + "         " + Gold + "\n\nSelect stage by using food\nFood increases in 1 minute")));
					GUI.DrawTexture(new Rect(ScreenWidth * 0.5f - 150, ScreenHeight * 0.08f, ScreenWidth * 0.05f, ScreenWidth * 0.05f), FoodIcon);
					GUI.DrawTexture(new Rect(ScreenWidth * 0.48f, ScreenHeight * 0.08f, ScreenWidth * 0.05f, ScreenWidth * 0.05f), GoldIcon);
					GUI.skin = skin3;
					if (ShowFoodPrompt == 0) {
						stageColumn = 0;
						// Stage buttons form 4 columns by 5 rows, numbered row * 4 + column + 1,
						// so row 2, column 2 is stage 11. Stages 1 to 10 cost 20 food and 11 to 20
						// cost 25.
						while (stageColumn < 4) {
							stageRow = 0;
							while (stageRow < 5) {
								FoodCost = 20;
								if (stageRow * 4 + stageColumn + 1 > 10) {
									FoodCost = 25;
								}
								if (GUI.Button(new Rect(ScreenWidth * 0.04f + ScreenWidth * 0.25f * stageColumn, ScreenHeight * 0.2f + ScreenHeight * 0.15f * stageRow, ScreenWidth * 0.18f, ScreenHeight * 0.1f), string.Empty + (stageRow * 4 + stageColumn + 1))) {
									if (PlayerPrefs.GetInt("lv" + (stageRow * 4 + stageColumn + 1)) > 0 || DebugMode > 0) {
										// Entering a locked stage is ignored unless DebugMode is
										// on. Too little food opens the food prompt and stops
										// drawing for this call.
										if (Food < FoodCost) {
											ShowFoodPrompt = 1;
											return;
										}
										SoundEffectFour.Play();
										GameObject.Find("def").audio.Play();
										Food -= FoodCost;
										SaveProgress();
										// CurrentLevel is set before LoadStage because LoadStage
										// and BuildWaveSequence read it to build the stage.
										GameTimer = 0;
										CurrentLevel = stageRow * 4 + stageColumn + 1;
										LoadStage();
									}
								}
								if (PlayerPrefs.GetInt("lv" + (stageRow * 4 + stageColumn + 1)) == 0) {
									GUI.Label(new Rect(ScreenWidth * 0.09f + ScreenWidth * 0.25f * stageColumn, ScreenHeight * 0.22f + ScreenHeight * 0.15f * stageRow, ScreenWidth * 0.1f, ScreenHeight * 0.1f), LockIcon);
								}
								else {
									GUI.DrawTexture(new Rect(ScreenWidth * 0.06f + ScreenWidth * 0.25f * stageColumn, ScreenHeight * 0.26f + ScreenHeight * 0.15f * stageRow, ScreenWidth * 0.05f, ScreenWidth * 0.05f), FoodIcon);
									GUI.Label(new Rect(ScreenWidth * 0.12f + ScreenWidth * 0.25f * stageColumn, ScreenHeight * 0.27f + ScreenHeight * 0.15f * stageRow, ScreenWidth * 0.18f, ScreenHeight * 0.1f), "-" + FoodCost);
								}
								++stageRow;
							}
							++stageColumn;
						}
					}
					if (GUI.Button(new Rect(0, 0, ScreenWidth * 0.15f, ScreenWidth * 0.15f), PreviousArrowIcon)) {
						UpgradeMode = 0;
						CurrentLevel = 0;
					}
					if (ShowFoodPrompt > 0) {
						GUI.skin = skin3;
						GUI.Box(new Rect(ScreenWidth * 0.2f, ScreenHeight * 1 / 3, ScreenWidth * 0.6f, ScreenHeight * 0.5f), ((UseJapanese != 0) ? ("\n\n\n食料が足りません\n\n" + FoodCost + "ゴールドを使いますか？") : ("\n\n\nNot enough food\n\nGet food for " + FoodCost + " gold?")));
						if (GUI.Button(new Rect(ScreenWidth * 0.3f, ScreenHeight * 1 / 3 + ScreenHeight * 0.35f, ScreenWidth * 0.4f, ScreenWidth * 0.1f), ((UseJapanese != 0) ? "はい" : "Yes"))) {
							// Food is bought one for one with gold, FoodCost of each. Too little
							// gold opens the purchase panel instead.
							if (Gold >= FoodCost) {
								PendingGold = Gold - FoodCost;
								Food = Food + FoodCost;
								ShowFoodPrompt = 0;
								SaveProgress();
							}
							else {
								ShowPurchasePanel = 1;
							}
						}
						if (GUI.Button(new Rect(ScreenWidth * 0.7f, ScreenHeight * 1 / 3, ScreenWidth * 0.1f, ScreenWidth * 0.1f), CancelIcon)) {
							ShowFoodPrompt = 0;
						}
						return;
					}
				}
				if (CurrentLevel == -2) {
					GUI.DrawTexture(new Rect(0, 0, ScreenWidth, ScreenHeight), BackgroundImage);
					GUI.DrawTexture(new Rect(ScreenWidth * 0.2f, ScreenHeight * 0.13f, ScreenWidth * 0.6f, ScreenWidth * 0.2f), TitleImage);
					GUI.color = new Color(0f, 0f, 0f);
					GUI.skin.label.fontSize = 32;
					GUI.Label(new Rect(ScreenWidth * 0.1f, ScreenHeight * 0.2f, ScreenWidth * 0.8f, ScreenWidth * 0.95f), "Objective\n\nPut out all fires\n\n\nRules\n\nShuriken can put out the fire\n\nKatana(Sword) reflects Shuriken\n\nRusted katana will be broken when hits Shuriken");
					GUI.color = new Color(1f, 0f, 0f);
				}
				// The tutorial hint cycles once a second: the arrow sits at the troop bar, sweeps
				// toward the target tile, then rests near the target.
				pulse = Time.time % 1f;
				if (CurrentLevel == 1 && WaveNumber == 1 && TroopGrid[7, 4] == 0) {
					Vector3 hintPosition;
					if (pulse < 0.2f) {
						hintPosition = Camera.main.WorldToScreenPoint(new Vector3(-0.5f, 0f, -3f));
						GUI.DrawTexture(new Rect(hintPosition.x, ScreenHeight * (0.8f + pulse / 10), ScreenWidth / 8f, ScreenWidth / 8f), ArrowImage);
					}
					else if (pulse < 0.7f) {
						hintPosition = Camera.main.WorldToScreenPoint(new Vector3(pulse * 5, 0f, 9f - pulse * 11));
						GUI.DrawTexture(new Rect(hintPosition.x, hintPosition.y, ScreenWidth / 8f, ScreenWidth / 8f), ArrowImage);
					}
					else {
						hintPosition = Camera.main.WorldToScreenPoint(new Vector3(3.5f, 0f, -3f));
						GUI.DrawTexture(new Rect(hintPosition.x, ScreenHeight * (0.35f - pulse / 10), ScreenWidth / 8f, ScreenWidth / 8f), ArrowImage);
					}
					if (pulse % 0.3f < 0.2f) {
						GUI.DrawTexture(new Rect(ScreenWidth * 0.5f, ScreenHeight * 0.36f, ScreenWidth / 9f, ScreenWidth / 9f), TroopFrameImage);
					}
					GUI.Button(new Rect(ScreenWidth * 0.65f, ScreenHeight * 0.32f, ScreenWidth / 4f, ScreenWidth / 4f), ((UseJapanese != 0) ? "部隊配備\n←ここに\nドラッグ" : "Drag\nto\nhere"));
				}
				GUI.skin = skin;
				GUI.skin.label.fontSize = 60;
				GUI.color = new Color(1f, 0f, 0f);
				// When MessageY is between 0.3 and 0.7 the message moves at a tenth of its speed,
				// holding near the middle of the screen before it leaves.
				if (MessageY > 0.3f && MessageY < 0.7f) {
					GUI.Label(new Rect(0, ScreenHeight * (0.4f + MessageY / 10), ScreenWidth * 1f, ScreenHeight * 0.2f), MessageText);
				}
				else {
					GUI.Label(new Rect(0, ScreenHeight * MessageY, ScreenWidth * 1f, ScreenHeight * 0.2f), MessageText);
				}
			}
		}
	}

	/// <summary>
	/// Fills the stat tables. Enemy tables use type codes 1 to 10, and troop tables use type 0 for
	/// the city wall. StageTroopUnlocks and StageEnemyCounts have one entry per stage from 0 to 20.
	/// </summary>
	public virtual void Main ()
	{
		EnemyMaxHp = (int[])(new Array(new object[]{0, 30, 40, 100, 60, 250, 60, 100, 120, 110, 300})).ToBuiltin(typeof(int));
		EnemyAttackDamage = (int[])(new Array(new object[]{0, 15, 20, 20, 15, 30, 25, 50, 36, 24, 72})).ToBuiltin(typeof(int));
		TroopHp = (int[])(new Array(new object[]{1000, 50, 100, 60, 50, 70, 30, 150, 60, 60, 0, 0})).ToBuiltin(typeof(int));
		TroopAttack = (int[])(new Array(new object[]{0, 10, 12, 25, 0, 20, 10, 30, 15, 0, 0})).ToBuiltin(typeof(int));
		TroopCost = (int[])(new Array(new object[]{250, 20, 40, 50, 30, 200, 300, 400, 500, 120, 0, 0})).ToBuiltin(typeof(int));
		TroopRange = (int[])(new Array(new object[]{0, 1, 1, 1, 1, 2, 1, 1, 1, 1, 1, 1, 1})).ToBuiltin(typeof(int));
		StageTroopUnlocks = (int[])(new Array(new object[]{0, 1, 2, 2, 3, 3, 4, 4, 4, 4, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 8})).ToBuiltin(typeof(int));
		StageEnemyCounts = (int[])(new Array(new object[]{0, 1, 1, 2, 2, 3, 3, 4, 4, 4, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 8})).ToBuiltin(typeof(int));
	}
}
