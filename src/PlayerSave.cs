/*
 * Holds the player's settings and progress in one static instance and stores it as a fixed-order
 * binary file in the persistent data folder. init creates the instance once and loads the file if
 * it exists. flush writes the file and hands a copy of the same bytes to Services for the cloud.
 * readSave and writeSave must keep the same field order and sizes, because the format stores no
 * field names. Of the helpers here, only saveFaceLevel writes to disk right away.
 */
using UnityEngine;
using System;
using System.IO;

public class PlayerSave
{
	/// <summary>
	/// Null until init; the other members read it without checking, so init must run first.
	/// </summary>
	public static PlayerSave current = null;

	public const string SAVE_FILE_NAME = "Birdcage-v14.sav";

	const int GAME_SAVE_VERSION = 1;

	public bool musicEnabled = true;
	public bool soundEnabled = true;

	public short qualityLevel = 1;

	public double playTime = 0;

	public const int MAX_LEVELS = 900;

	/// <summary>
	/// One byte per level, 1 meaning finished. Face levels use their number minus
	/// SAVE_OFFSET_FOR_FACE_LEVELS.
	/// </summary>
	public byte[] levelsFinished = new byte[MAX_LEVELS];

	const int SAVE_OFFSET_FOR_FACE_LEVELS = 200;

	public bool tutorialFinished = false;

	public bool tutorialFinishedAR = false;
	public bool tutorialFinishedFD = false;
	public bool secretFinished = false;

	/// <summary>
	/// Three times MAX_LEVELS entries; the gem helpers use only the first getMaxGemCount of them.
	/// </summary>
	public byte[] gemsCollected = new byte[2700];
	public byte[] notesCollected = new byte[MAX_LEVELS];

	public uint useGameServices = 0;

	public bool hapticFeedback = true;

	const int MAX_BONUS = 100;
	public byte[] bonusUnlocked = new byte[MAX_BONUS];

	public bool vipUnlocked = false;
	public bool noAdsUnlocked = false;
	public bool gemsUnlocked = false;

	public GameMode gameMode = GameMode.None;
	public byte[] secretNotesCollected = new byte[MAX_LEVELS];
	public byte[] secretIngredientsCollected = new byte[5];

	public bool playSuitcaseParticles = false;

	public static void readSave(BinaryReader reader){
		int fileVersion = reader.ReadInt32();
		// A newer version is only logged, and the fields are still read in this layout.
		if(fileVersion > GAME_SAVE_VERSION){
			Debug.Log("Save file version mismatch disk: v" + fileVersion + " engine v" + GAME_SAVE_VERSION);
		}

		current.musicEnabled = reader.ReadBoolean();
		current.soundEnabled = reader.ReadBoolean();

		current.qualityLevel = reader.ReadInt16();

		current.playTime = reader.ReadDouble();
		// Read fills the existing array in place, so the array must already hold MAX_LEVELS bytes.
		reader.Read(current.levelsFinished, 0, MAX_LEVELS);

		current.tutorialFinished = reader.ReadBoolean();

		current.tutorialFinishedAR = reader.ReadBoolean();
		current.secretFinished = reader.ReadBoolean();

		reader.Read(current.gemsCollected, 0, 2700);
		reader.Read(current.notesCollected, 0, MAX_LEVELS);

		current.useGameServices = reader.ReadUInt32();

		current.hapticFeedback = reader.ReadBoolean();

		reader.Read(current.bonusUnlocked, 0, MAX_BONUS);

		current.vipUnlocked = reader.ReadBoolean();
		current.noAdsUnlocked = reader.ReadBoolean();
		current.gemsUnlocked = reader.ReadBoolean();

		current.gameMode = (GameMode)reader.ReadByte();
		reader.Read(current.secretNotesCollected, 0, MAX_LEVELS);
		reader.Read(current.secretIngredientsCollected, 0, 5);

		// tutorialFinishedFD sits near the end of the layout, apart from the other tutorial flags,
		// to match writeSave's order.
		current.tutorialFinishedFD = reader.ReadBoolean();

		current.playSuitcaseParticles = reader.ReadBoolean();
	}

	public static void writeSave(BinaryWriter writer){

		// The version goes first so readSave can check it before any field.
		writer.Write(GAME_SAVE_VERSION);

		writer.Write(current.musicEnabled);
		writer.Write(current.soundEnabled);

		writer.Write(current.qualityLevel);

		writer.Write(current.playTime);
		writer.Write(current.levelsFinished, 0, MAX_LEVELS);

		writer.Write(current.tutorialFinished);

		writer.Write(current.tutorialFinishedAR);
		writer.Write(current.secretFinished);

		writer.Write(current.gemsCollected, 0, 2700);
		writer.Write(current.notesCollected, 0, MAX_LEVELS);

		writer.Write(current.useGameServices);

		writer.Write(current.hapticFeedback);

		writer.Write(current.bonusUnlocked, 0, MAX_BONUS);

		writer.Write(current.vipUnlocked);
		writer.Write(current.noAdsUnlocked);
		writer.Write(current.gemsUnlocked);

		writer.Write((byte)current.gameMode);
		writer.Write(current.secretNotesCollected, 0, MAX_LEVELS);
		writer.Write(current.secretIngredientsCollected, 0, 5);

		writer.Write(current.tutorialFinishedFD);

		writer.Write(current.playSuitcaseParticles);
    }

	public static void init(){
		if(current != null)
		{
			return;
		}

		current = new PlayerSave();

		var saveFile = Path.Combine (Application.persistentDataPath, SAVE_FILE_NAME);

		if(File.Exists(saveFile)){
			using (BinaryReader reader = new BinaryReader(File.Open(saveFile, FileMode.Open))){
				readSave(reader);
			}
		}else{
			Debug.Log("Save file not found: " + saveFile);
		}
	}

	public static void flush(){

		var saveFile = Path.Combine (Application.persistentDataPath, SAVE_FILE_NAME);
		try {
			// FileMode.Create replaces any existing file.
			using(FileStream outStream = File.Open(saveFile, FileMode.Create)){
				using(BinaryWriter writer = new BinaryWriter(outStream)){
					writeSave(writer);
				}
			}

			// The fields are written a second time into memory so the cloud copy matches the file
			// byte for byte.
			byte[] bytearray;
			using (MemoryStream outStream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(outStream))
				{
					writeSave(writer);
					bytearray = outStream.ToArray();
				}
			}

			Services.dataToWriteToCloud = bytearray;
			Services.dataToWriteToCloudPlayTime = current.playTime;

		} catch {
			Debug.Log("Saving file failed: " + saveFile);
		}
	}

	/// <summary>
	/// Resets progress in memory only; audio, quality, haptics and game mode stay, and nothing
	/// reaches disk until the next flush.
	/// </summary>
	public static void clearAllProgress(){
		current.playTime = 0;
		current.levelsFinished = new byte[MAX_LEVELS];
		current.tutorialFinished = false;
		current.tutorialFinishedAR = false;
		current.tutorialFinishedFD = false;
		current.secretFinished = false;
		current.gemsCollected = new byte[2700];
		current.notesCollected = new byte[MAX_LEVELS];
		current.bonusUnlocked = new byte[MAX_BONUS];
		current.vipUnlocked = true;
		current.noAdsUnlocked = false;
		current.gemsUnlocked = true;
		current.secretNotesCollected = new byte[MAX_LEVELS];
		current.secretIngredientsCollected = new byte[5];
	}

	public static void finishAllProgress(){
		unlockAllLevels();

		for(int i = 0; i < current.gemsCollected.Length; i++){
			current.gemsCollected[i] = 1;
		}

		for(int i = 0; i < current.notesCollected.Length; i++){
			current.notesCollected[i] = 1;
		}

		for(int i = 0; i < current.secretNotesCollected.Length; i++){
			current.secretNotesCollected[i] = 1;
		}

		for(int i = 0; i < current.secretIngredientsCollected.Length; i++){
			current.secretIngredientsCollected[i] = 1;
		}
	}

	/// <summary>
	/// Marks every level and bonus finished and resets play time, without touching gems or notes.
	/// </summary>
	public static void unlockAllLevels(){
		current.playTime = 0;
		current.tutorialFinished = true;
		current.tutorialFinishedAR = true;
		current.tutorialFinishedFD = true;
		current.secretFinished = true;

		for(int i = 0; i < current.levelsFinished.Length; i++){
			current.levelsFinished[i] = 1;
		}

		for(int i = 0; i < current.bonusUnlocked.Length; i++){
			current.bonusUnlocked[i] = 1;
		}
	}


	/// <summary>
	/// Counts the nonzero entries among the first getMaxGemCount slots.
	/// </summary>
	public static int getCollectedGemCount(){
		int maxGems = getMaxGemCount();
		int collectedGems = 0;

		for(int i = 0; i < maxGems; i++)
		{
			if(Convert.ToBoolean(current.gemsCollected[i]))
			{
				collectedGems ++;
			}
		}

		return collectedGems;
	}

	public static void collectAllGems(){
		int maxGems = getMaxGemCount();
		for(int i = 0; i < maxGems; i++)
		{
			current.gemsCollected[i] = 1;
		}

		Services.saveAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
	}

	/// <summary>
	/// Fixed at 5 worlds of 5 levels, which gives 25; getMaxGemCount then gives 25 × 3 = 75.
	/// </summary>
	public static int getMaxLevelCount(){
		int worldCount = 5;
		int levelCount = 5;

		return worldCount * levelCount;
	}

	public static int getMaxGemCount(){
		int levelCount = getMaxLevelCount();
		int gemCount = 3;

		return levelCount * gemCount;
	}

	/// <summary>
	/// Checks only the first getMaxLevelCount entries; a single zero among them gives false.
	/// </summary>
	public static bool allLevelsFinished(){
		int levelCount = getMaxLevelCount();
		bool allLevelsFinished = true;
		for(int i = 0; i < levelCount; i++)
		{
			if(current.levelsFinished[i] == 0)
			{
				allLevelsFinished = false;
				break;
			}

		}

		return allLevelsFinished;
	}

	public static bool isEpilogueLevelUnlocked()
	{
		return true;
	}

	/// <summary>
	/// Face level numbers are shifted down by 200 to find their slot; example: level 205 uses slot
	/// 5. The change is saved at once.
	/// </summary>
	public static void saveFaceLevel(int levelIndex){
		current.levelsFinished[levelIndex - SAVE_OFFSET_FOR_FACE_LEVELS] = 1;
		flush();
	}

	public static bool isFaceLevelFinished(int levelIndex){
		return current.levelsFinished[levelIndex - SAVE_OFFSET_FOR_FACE_LEVELS] == 1;
	}
}
