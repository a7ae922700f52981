////////////////////////////////////////////////////////////////////////////////
// Lotus

using System;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework.Net;

namespace TelnoVel.Lotus
{

#region GameStats
/// <summary>
/// Plain counters kept once for the campaign and once for skirmish. The derived properties below
/// add the AI and human counts together.
/// </summary>
public class GameStats
{
	public float	totalPlayTime;
	public int		scenariosPlayed;
	public int		scenariosWon;
	public int		playerDeaths;
	public int		enemyShipsAiDestroyed;
	public int		enemyShipsAiAssists;
	public int		enemyShipsHumanDestroyed;
	public int		enemyShipsHumanAssists;

	public int enemyShipsTotalDestroyed
	{
		get { return enemyShipsAiDestroyed + enemyShipsHumanDestroyed; }
	}

	public int enemyShipsTotalAssists
	{
		get { return enemyShipsAiAssists + enemyShipsHumanAssists; }
	}

	public int scenariosWonPercent
	{
		get
		{
			// Integer division truncates the percentage. For example, 2 wins out of 3 played gives
			// 200 / 3 = 66. With no scenarios played it reports 100 and so never divides by zero.
			if (scenariosPlayed > 0)
			{
				return (100 * scenariosWon) / scenariosPlayed;
			}
			else
			{
				return 100;
			}
		}
	}
};
#endregion

#region GameInfo
/// <summary>
/// Holds the current game setup and the saved progress. Most scenario properties pick between
/// campaign and skirmish fields through IsCampaign, so gameType must be set before reading or
/// writing them.
/// </summary>
public class GameInfo
{
	#region Private Constants
	/// <summary>
	/// Per-mode scenario limits, chosen by GameTrialMaxScenario and GameMaxScenario depending on
	/// IsCampaign.
	/// </summary>
	protected const int campaignTrialMaxScenario =  2;
	protected const int campaignMaxScenario      = 10;
	protected const int skirmishTrialMaxScenario =  0;
	protected const int skirmishMaxScenario      =  2;
	#endregion

	#region Variables
	// Network
	public NetworkSessionType sessionType;
	/// <summary>
	/// Honoured only for PlayerMatch sessions; GameCreateScene combines this flag with the session
	/// type before hosting.
	/// </summary>
	public bool privateSession;

	// Game type
	public GameType gameType;

	// Controls
	public GameControls	gameControls;
	public InputMode	inputMode;

	// Audio
	public float volumeSoundEffects = 0.1f;
	public float volumeVoice = 0.6f;
	public float volumeMusic = 0.2f;

	// Player Options
	public bool vibrate = true;
	public bool voice = true;
	public bool music = true;
	public GameDifficulty gameDifficulty = GameDifficulty.Normal;

	// Scenario
	public int gameVersion = 1;
	/// <summary>
	/// Current campaign scenario, reached through GameScenario. A separate skirmish value means
	/// switching mode does not lose either position.
	/// </summary>
	protected int campaignScenario;
	/// <summary>
	/// Highest campaign scenario reached. It starts at 1, is raised by NextScenario, and is the
	/// only progress value written by Save.
	/// </summary>
	protected int campaignScenarioUnlocked = 1;
	protected int skirmishScenario;

	// Campaign game stats
	public GameStats campaignGameStats = new GameStats();

	// Skirmish game players and stats
	public int skirmishNumPlayers = 8;
	public GameStats skirmishGameStats = new GameStats();
	#endregion

	#region Properties
	public bool GameControlsSimple
	{
		get { return gameControls == GameControls.Simple; }
	}

	/// <summary>
	/// Reads and writes the campaign or skirmish field depending on gameType, so changing gameType
	/// changes which value this returns.
	/// </summary>
	public int GameScenario
	{
		get { return IsCampaign ? campaignScenario : skirmishScenario; }
		set { if (IsCampaign) campaignScenario = value; else skirmishScenario = value; }
	}

	public int GameScenarioUnlocked
	{
		// Skirmish always reports skirmishMaxScenario and the setter ignores skirmish writes, so
		// every skirmish scenario counts as unlocked.
		get { return IsCampaign ? campaignScenarioUnlocked : skirmishMaxScenario; }
		set { if (IsCampaign) campaignScenarioUnlocked = value; }
	}

	public int GameTrialMaxScenario
	{
		get { return IsCampaign ? campaignTrialMaxScenario : skirmishTrialMaxScenario; }
	}

	public int GameMaxScenario
	{
		get { return IsCampaign ? campaignMaxScenario : skirmishMaxScenario; }
	}

	public int GameScenarioNumPlayers
	{
		// Campaign is fixed at two players; skirmish uses the configurable skirmishNumPlayers.
		get { return IsCampaign ? 2 : skirmishNumPlayers; }
	}

	public int GameScenarioNumTeams
	{
		get
		{
			// Campaign puts all players on one team. Skirmish scenario 2 gives every player a team
			// of their own, and other skirmish scenarios use two teams.
			if (IsCampaign)
			{
				return 1;
			}
			else if (skirmishScenario == 2)
			{
				return skirmishNumPlayers;
			}
			else
			{
				return 2;
			}
		}
	}

	public int GameScenarioNumPlayersPerTeam
	{
		// Ceiling division, so an uneven split rounds up. For example, 7 players in 2 teams gives
		// (7+2-1)/2 = 4, 8 players in 8 teams gives 1, and campaign gives 2 players in 1 team = 2.
		get { return (GameScenarioNumPlayers + GameScenarioNumTeams - 1)/GameScenarioNumTeams; }
	}
	#endregion

	#region Save
	/// <summary>
	/// Sets text only when value is non-empty, so passing null builds an empty container element.
	/// It returns the new element so callers can nest children under it.
	/// </summary>
	private XmlElement AddXmlElem(XmlDocument doc, XmlElement parent, string name, string value)
	{
		XmlElement elem = doc.CreateElement(name);

		if (!string.IsNullOrEmpty(value))
		{
			elem.InnerText = value;
		}

		parent.AppendChild(elem);
		return elem;
	}

	/// <summary>
	/// Element names here must match the "Stats/..." paths read back by LoadXmlGameStats, or those
	/// values load as 0.
	/// </summary>
	private void AddXmlGameStats(XmlDocument doc, XmlElement parent, GameStats stats)
	{
		XmlElement statsElem = AddXmlElem(doc, parent, "Stats", null);
		// Invariant culture keeps the decimal separator as '.' on every locale, matching the
		// invariant Convert calls used when loading.
		AddXmlElem(doc, statsElem, "TotalPlayTime",				stats.totalPlayTime.ToString(CultureInfo.InvariantCulture));
		AddXmlElem(doc, statsElem, "ScenariosPlayed",			stats.scenariosPlayed.ToString(CultureInfo.InvariantCulture));
		AddXmlElem(doc, statsElem, "ScenariosWon",				stats.scenariosWon.ToString(CultureInfo.InvariantCulture));
		AddXmlElem(doc, statsElem, "PlayerDeaths",				stats.playerDeaths.ToString(CultureInfo.InvariantCulture));
		AddXmlElem(doc, statsElem, "EnemyShipsAiDestroyed",		stats.enemyShipsAiDestroyed.ToString(CultureInfo.InvariantCulture));
		AddXmlElem(doc, statsElem, "EnemyShipsAiAssists",		stats.enemyShipsAiAssists.ToString(CultureInfo.InvariantCulture));
		AddXmlElem(doc, statsElem, "EnemyShipsHumanDestroyed",	stats.enemyShipsHumanDestroyed.ToString(CultureInfo.InvariantCulture));
		AddXmlElem(doc, statsElem, "EnemyShipsHumanAssists",	stats.enemyShipsHumanAssists.ToString(CultureInfo.InvariantCulture));
	}

	public void Save(XmlDocument doc)
	{
		// Create the Lotus element
		XmlElement lotusElem = doc.CreateElement("Lotus");
		// An XmlDocument accepts only one document element, so Save expects an empty document.
		doc.AppendChild(lotusElem);

		// Create the SaveGame element
		XmlElement saveGameElem = AddXmlElem(doc, lotusElem, "SaveGame", null);

		// Settings
		XmlElement settingsElem = AddXmlElem(doc, saveGameElem, "Settings", null);
		// Booleans are written as "True"/"False", which Convert.ToBoolean reads back on load.
		AddXmlElem(doc, settingsElem, "Vibrate", vibrate.ToString(CultureInfo.InvariantCulture));
		AddXmlElem(doc, settingsElem, "Voice", voice.ToString(CultureInfo.InvariantCulture));
		AddXmlElem(doc, settingsElem, "Music", music.ToString(CultureInfo.InvariantCulture));
		// An enum value not listed in the switch leaves the string empty, which writes an empty
		// element; Load then falls back to its default for that setting.
		string valueStr = string.Empty;
		switch (gameControls)
		{
		case GameControls.Simple:		valueStr = "Simple"; break;
		case GameControls.Advanced:		valueStr = "Advanced"; break;
		}
		AddXmlElem(doc, settingsElem, "Controls", valueStr);
		valueStr = string.Empty;
		switch (gameDifficulty)
		{
		case GameDifficulty.Easy:		valueStr = "Easy"; break;
		case GameDifficulty.Normal:		valueStr = "Normal"; break;
		case GameDifficulty.Hard:		valueStr = "Hard"; break;
		}
		AddXmlElem(doc, settingsElem, "Difficulty", valueStr);

		// Campaign
		XmlElement campaignElem = AddXmlElem(doc, saveGameElem, "Campaign", null);
		AddXmlElem(doc, campaignElem, "ScenarioUnlocked", campaignScenarioUnlocked.ToString(CultureInfo.InvariantCulture));
		AddXmlGameStats(doc, campaignElem, campaignGameStats);

		// Skirmish
		XmlElement skirmishElem = AddXmlElem(doc, saveGameElem, "Skirmish", null);
		AddXmlGameStats(doc, skirmishElem, skirmishGameStats);
	}
	#endregion

	#region Load
	/// <summary>
	/// Each loader runs a relative XPath query under parent and returns the default when the node
	/// is absent. Text that is present but cannot be parsed makes Convert throw FormatException.
	/// </summary>
	private bool LoadXmlBool(XmlNode parent, string name)
	{
		return LoadXmlBool(parent, name, false);
	}

	private bool LoadXmlBool(XmlNode parent, string name, bool def)
	{
		XmlNode node = parent.SelectSingleNode(name);
		return (node != null) ? Convert.ToBoolean(node.InnerText, CultureInfo.InvariantCulture) : def;
	}

	private int LoadXmlInt(XmlNode parent, string name)
	{
		return LoadXmlInt(parent, name, 0);
	}

	private int LoadXmlInt(XmlNode parent, string name, int def)
	{
		XmlNode node = parent.SelectSingleNode(name);
		return (node != null) ? Convert.ToInt32(node.InnerText, CultureInfo.InvariantCulture) : def;
	}

	private float LoadXmlFloat(XmlNode parent, string name)
	{
		return LoadXmlFloat(parent, name, 0.0f);
	}

	private float LoadXmlFloat(XmlNode parent, string name, float def)
	{
		XmlNode node = parent.SelectSingleNode(name);
		return (node != null) ? Convert.ToSingle(node.InnerText, CultureInfo.InvariantCulture) : def;
	}

	private string LoadXmlString(XmlNode parent, string name)
	{
		return LoadXmlString(parent, name, string.Empty);
	}

	private string LoadXmlString(XmlNode parent, string name, string def)
	{
		XmlNode node = parent.SelectSingleNode(name);
		return (node != null) ? node.InnerText : def;
	}

	private void LoadXmlGameStats(XmlNode parent, GameStats stats)
	{
		stats.totalPlayTime					= LoadXmlFloat(parent, "Stats/TotalPlayTime");
		stats.scenariosPlayed				= LoadXmlInt(parent, "Stats/ScenariosPlayed");
		stats.scenariosWon					= LoadXmlInt(parent, "Stats/ScenariosWon");
		stats.playerDeaths					= LoadXmlInt(parent, "Stats/PlayerDeaths");
		stats.enemyShipsAiDestroyed			= LoadXmlInt(parent, "Stats/EnemyShipsAiDestroyed");
		stats.enemyShipsAiAssists			= LoadXmlInt(parent, "Stats/EnemyShipsAiAssists");
		stats.enemyShipsHumanDestroyed		= LoadXmlInt(parent, "Stats/EnemyShipsHumanDestroyed");
		stats.enemyShipsHumanAssists		= LoadXmlInt(parent, "Stats/EnemyShipsHumanAssists");
	}

	/// <summary>
	/// Every path is relative to the document root. A missing ScenarioUnlocked element loads as 0,
	/// not the field's initial 1.
	/// </summary>
	public void Load(XmlDocument doc)
	{
		// Campaign
		campaignScenarioUnlocked	= LoadXmlInt(doc,  "Lotus/SaveGame/Campaign/ScenarioUnlocked");

		// Settings
		vibrate						= LoadXmlBool(doc, "Lotus/SaveGame/Settings/Vibrate", true);
		voice						= LoadXmlBool(doc, "Lotus/SaveGame/Settings/Voice", true);
		music						= LoadXmlBool(doc, "Lotus/SaveGame/Settings/Music", true);

		// Lower-casing makes the match case-insensitive. A missing element yields an empty string,
		// which selects Advanced.
		switch (LoadXmlString(doc, "Lotus/SaveGame/Settings/Controls").ToLower(CultureInfo.InvariantCulture))
		{
		case "simple":		gameControls = GameControls.Simple; break;
		case "advanced":	gameControls = GameControls.Advanced; break;
		default:			gameControls = GameControls.Advanced; break;
		}

		// A missing or unknown difficulty falls back to Normal.
		switch (LoadXmlString(doc, "Lotus/SaveGame/Settings/Difficulty").ToLower(CultureInfo.InvariantCulture))
		{
		case "easy":		gameDifficulty = GameDifficulty.Easy; break;
		case "hard":		gameDifficulty = GameDifficulty.Hard; break;
		default:			gameDifficulty = GameDifficulty.Normal; break;
		}

		// Campaign
		LoadXmlGameStats(doc.SelectSingleNode("Lotus/SaveGame/Campaign"), campaignGameStats);

		// Skirmish
		LoadXmlGameStats(doc.SelectSingleNode("Lotus/SaveGame/Skirmish"), skirmishGameStats);
	}
	#endregion

	#region General Methods
	/// <summary>
	/// Advances only in the campaign and only below the maximum. Going past the highest unlocked
	/// scenario records it and saves at once. For example, at scenario 3 with 3 unlocked this moves
	/// to 4, sets unlocked to 4 and saves; at scenario 10 nothing happens.
	/// </summary>
	public void NextScenario()
	{
		if (IsCampaign && GameScenario < GameMaxScenario)
		{
			GameScenario++;

			if (GameScenario > GameScenarioUnlocked)
			{
				GameScenarioUnlocked = GameScenario;
				GameMain.Instance.Storage.Save();
			}
		}
	}

	public string GetScenarioName(int scenario)
	{
		// Campaign keys use the "M" prefix and skirmish keys "S", each with a two-digit
		// zero-padded number. Scenario 3 in the campaign becomes "M03_Name", which is looked up in
		// the string table.
		string s = IsCampaign ? "M{0:00}_Name" : "S{0:00}_Name";
		return GameMain.Instance.Strings.Get(string.Format(s, scenario));
	}

	public string GetScenarioShortName(int scenario)
	{
		string s = IsCampaign ? "M{0:00}_ShortName" : "S{0:00}_ShortName";
		return GameMain.Instance.Strings.Get(string.Format(s, scenario));
	}

	public string GetScenarioStoryKey(int scenario)
	{
		// Unlike the name getters, the Story, Briefing and Objectives getters return only the key
		// and leave the lookup to the caller.
		string s = IsCampaign ? "M{0:00}_Story" : "S{0:00}_Story";
		return string.Format(s, scenario);
	}

	public string GetScenarioBriefingKey(int scenario)
	{
		string s = IsCampaign ? "M{0:00}_Briefing" : "S{0:00}_Briefing";
		return string.Format(s, scenario);
	}

	public string GetScenarioObjectivesKey(int scenario)
	{
		string s = IsCampaign ? "M{0:00}_Objectives" : "S{0:00}_Objectives";
		return string.Format(s, scenario);
	}
	#endregion

	#region Game Type Methods
	public bool IsCampaign
	{
		// IsCampaign/IsSkirmish and IsSinglePlayer/IsMultiplayer split GameType along two
		// different axes. Each of the four listed types satisfies exactly one property in each
		// pair.
		get { return (gameType == GameType.SinglePlayerCampaign) || (gameType == GameType.CooperativeCampaign); }
	}

	public bool IsSkirmish
	{
		get { return (gameType == GameType.SinglePlayerSkirmish) || (gameType == GameType.MultiplayerSkirmish); }
	}

	public bool IsSinglePlayer
	{
		get { return (gameType == GameType.SinglePlayerCampaign) || (gameType == GameType.SinglePlayerSkirmish); }
	}

	public bool IsMultiplayer
	{
		get { return (gameType == GameType.CooperativeCampaign) || (gameType == GameType.MultiplayerSkirmish); }
	}

	public bool IsXboxLive
	{
		// True only for PlayerMatch and Ranked sessions; every other session type returns false.
		get { return (sessionType == NetworkSessionType.PlayerMatch) || (sessionType == NetworkSessionType.Ranked); }
	}
	#endregion
};
#endregion

}

////////////////////////////////////////////////////////////////////////////////
// End of File
