/*
 * Shows the scenarios from 0 to GameMaxScenario inclusive, each list item tagged with its index,
 * next to a text panel and a lock image that show either the selected scenario's briefing or why
 * it is locked. Changing the selection or reactivating the scene refreshes the panel. Pressing an
 * item does one of three things: nothing, opening the purchase screen in trial mode, or storing
 * the scenario in GameInfo and moving on to play or to game creation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using TelnoVel.Lotus.Gui;

namespace TelnoVel.Lotus.Scenes
{
public class GameSelectScenarioScene : MenuSceneBase
{
	private GuiList _listMission;
	private GuiText _textMission;
	private GuiImage _lock;

	public GameSelectScenarioScene()
	{
	    GameInfo info = GameMain.Instance.Info;
	    StringTable strings = GameMain.Instance.Strings;
	    
		SetMenuTitle(GetGameTypeText() + strings.Get("HeaderSpacer") + strings.Get("HeaderMissions"));
		SetMenuButton(220, 635, "Buttons/buttonA", strings.Get("ButtonSelect"));
		SetMenuButton(420, 635, "Buttons/buttonB", strings.Get("ButtonBack"));
		
		_textMission = new GuiText();
		_textMission.SetPosition(675, 225);
		_textMission.SetSize(350, 400);
		_textMission.TextColor = Color.White;
		AddChild(_textMission);

		_lock = new GuiImage();
		_lock.ImageName = "lock";
		_lock.SetPosition(786, 350);
		_lock.SetSize(128, 128);
		_lock.Opacity = 0.5f;
  		AddChild(_lock);
		
  		GuiImage imgListUp = new GuiImage();
  		imgListUp.ImageName = "scroll_up";
  		imgListUp.ImageColor = GameColors.ScrollEnd;
  		imgListUp.SetPosition(581, 610);
  		imgListUp.SetSize(32, 16);
  		AddChild(imgListUp);
  		
  		GuiImage imgListDown = new GuiImage();
  		imgListDown.ImageName = "scroll_down";
  		imgListDown.ImageColor = GameColors.ScrollEnd;
  		imgListDown.SetPosition(618, 610);
  		imgListDown.SetSize(32, 16);
  		AddChild(imgListDown);
  		
		_listMission = new GuiList();
		_listMission.SetPosition(250, 225);
		_listMission.SetSize(400, 390);
		for (int i = 0; i <= info.GameMaxScenario; ++i)
			_listMission.AddListItem(info.GetScenarioName(i), i);
		_listMission.ListScrollPrev = imgListUp;
		_listMission.ListScrollNext = imgListDown;
		_listMission.UpdateListItems();
		_listMission.Selected = 0;
		_listMission.OnPressed += new GuiListPressedEventHandler(list_OnPressed);
		_listMission.OnSelectionChanged += new GuiListSelectionChangedEventHandler(list_OnSelectionChanged);
		AddChildWithFocus(_listMission);
		
		UpdateMissionDetails(0);
    }
	
	public override void Activate(Scene.NavigateDir navDir)
	{
		// The panel is recomputed from the current selection on every activation rather than kept
		// from construction, so unlock and trial state are read afresh.
		UpdateMissionDetails((int)_listMission.SelectedListItem.Tag);
		base.Activate(navDir);
	}
	
	private void UpdateMissionDetails(int scenario)
	{
	    GameInfo info = GameMain.Instance.Info;
	    StringTable strings = GameMain.Instance.Strings;
	    
	    // The trial check comes first, so a scenario beyond both limits shows the trial text. For
	    // example, with trial max 2 and unlocked 5, scenario 3 shows the trial message.
	    if (Guide.IsTrialMode && scenario > info.GameTrialMaxScenario) {
    	    _textMission.Text = strings.Get("LabelMissionLockedTrial");
    		_lock.IsShown = true;
	    } else if (scenario > info.GameScenarioUnlocked) {
    	    _textMission.Text = strings.Get("LabelMissionLocked");
    		_lock.IsShown = true;
		} else {
    		_textMission.Text = strings.Get(info.GetScenarioBriefingKey(scenario));
    		_lock.IsShown = false;
		}
	}
	
	private void list_OnSelectionChanged(GuiListItem oldSelItem, GuiListItem newSelItem)
	{
		UpdateMissionDetails((int)newSelItem.Tag);
	}
	
	private void list_OnPressed(GuiListItem item, PlayerIndex idx)
	{
	    GameInfo info = GameMain.Instance.Info;
	    
	    // Here the unlock check comes first, so a locked scenario is ignored, and only unlocked
	    // scenarios past the trial limit lead to the purchase screen.
	    int scenario = (int)item.Tag;

	    // check to make sure player has unlocked scenario
	    if (scenario > info.GameScenarioUnlocked) {
    		return;
	    } if (Guide.IsTrialMode && scenario > info.GameTrialMaxScenario) {
    		_sceneMgr.NavigateForward(new GameSellScene(false));
    		return;
	    }
	    
	    // set the scenario we are playing
	    info.GameScenario = scenario;
  
        // Single player starts play directly; otherwise the game goes through the creation screen
        // first.
        if (info.IsSinglePlayer)
		    _sceneMgr.NavigateForward(new GamePlayScene());
		else
			_sceneMgr.NavigateForward(new GameCreateScene());
	}	
}

}
