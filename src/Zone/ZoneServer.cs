/*
 * Runs the authoritative simulation for one play session. It builds a scenario and a player list
 * from the game settings, then steps a pre-game state sequence into play. Each frame it updates
 * every entity, resolves swept collisions with impulse bounces, and drives the shield, weapon,
 * engine, link and lifetime timers. Client input arrives through the Process methods, which look
 * entities up by id and change them. Every change goes out as a ZoneClient packet to all gamers,
 * to one gamer, or over loopback when there is no session. Entity ids come from one increasing
 * counter, which keeps the list in the id order that the binary search relies on, and
 * ScenarioStart must run before ProcessNextState because the state steps query the scenario.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
  /// <summary>
  /// Holds the players, the entities and the current scenario for the session. Entities are created
  /// with this instance passed to Entity.Create, and damage comes back through EntityDamageEvent.
  /// </summary>
  public class ZoneServer
    : IEntityEventSink
  {
    //
    // State

    private List<ZonePlayer> _players = new List<ZonePlayer>();

    /// <summary>
    /// Kept in ascending id order. AddEntity and weapon spawns append ids taken from _newEntityId,
    /// and UpdateEntities removes with RemoveAt, which keeps the remaining order, so
    /// FindEntityWithId can binary search.
    /// </summary>
    private List<Entity> _entities = new List<Entity>();

    /// <summary>
    /// The fixed seed makes the decoy rolls in UpdateEntities, and any scenario draws through the
    /// Random property, produce the same sequence each run when the calls are the same.
    /// </summary>
    private Random _random = new Random(100);

    /// <summary>
    /// Next id to hand out. It is incremented on every AddEntity call, even when Entity.Create
    /// returns null, and for every spawned projectile, so ids are not reused within a server
    /// instance.
    /// </summary>
    private int _newEntityId;

    private Scenario _scenario;

    public Random Random
    {
      get { return _random; }
    }

    public Scenario Scenario
    {
      get { return _scenario; }
    }

    public List<ZonePlayer> Players
    {
      get { return _players; }
    }

    //
    // Senario start/completion

    public void ScenarioStart()
    {
      // The scenario is picked by index: campaign accepts 0 to 10 and skirmish accepts 0 to 2. The
      // skirmish check runs second, so it replaces the campaign choice if both flags are set. Any
      // other combination leaves _scenario null and throws below.
      GameInfo info = GameMain.Instance.Info;
      _scenario = null;
      if (info.IsCampaign)
      {
        switch (info.GameScenario)
        {
          case 0: _scenario = new Mission00Scenario(this); break;
          case 1: _scenario = new Mission01Scenario(this); break;
          case 2: _scenario = new Mission02Scenario(this); break;
          case 3: _scenario = new Mission03Scenario(this); break;
          case 4: _scenario = new Mission04Scenario(this); break;
          case 5: _scenario = new Mission05Scenario(this); break;
          case 6: _scenario = new Mission06Scenario(this); break;
          case 7: _scenario = new Mission07Scenario(this); break;
          case 8: _scenario = new Mission08Scenario(this); break;
          case 9: _scenario = new Mission09Scenario(this); break;
          case 10: _scenario = new Mission10Scenario(this); break;
        }
      }
      if (info.IsSkirmish)
      {
        switch (info.GameScenario)
        {
          case 0: _scenario = new Skirmish00Scenario(this); break;
          case 1: _scenario = new Skirmish01Scenario(this); break;
          case 2: _scenario = new Skirmish02Scenario(this); break;
        }
      }
      if (_scenario == null)
        throw new Exception("invalid scenario");
      // Single player gets one default ZonePlayer. In a network session each gamer becomes a
      // player carrying the gamer's Id, gamertag and the team stored in the NetworkGamerInfo on
      // the gamer's Tag. Outside both cases no players are added here.
      if (info.IsSinglePlayer)
      {
        _players.Add(new ZonePlayer());
      }
      else if (GameMain.Instance.Network.IsInSession)
      {
        ZonePlayer player;
        foreach (NetworkGamer gamer in GameMain.Instance.Network.Session.AllGamers)
        {
          player = new ZonePlayer();
          player.Id = gamer.Id;
          player.Name = gamer.Gamertag;
          player.TeamId = (gamer.Tag as NetworkGamerInfo).team;
          _players.Add(player);
        }
      }
      // Every player gets fresh stats, and an add-player packet goes to all clients, before the
      // scenario's own ScenarioStart runs, so the player list and stats are already in place for
      // it.
      ZoneClientAddPlayerPacket packet;
      foreach (ZonePlayer player in _players)
      {
        player.Stats = new ZonePlayerStats();
        packet = new ZoneClientAddPlayerPacket();
        packet.playerId = player.Id;
        packet.playerName = player.Name;
        packet.playerTeamId = player.TeamId;
        SendPacketToAll(packet);
      }
      _scenario.ScenarioStart();
      // Passing the current state lets the guard in ProcessNextState pass, so the first pre-game
      // stage (or GamePlay) is chosen and broadcast.
      ProcessNextState(_state);
    }

    /// <summary>
    /// Counts live fighters and bombers on a team. Entities already flagged Terminate but still
    /// waiting in the list for removal are skipped. Used for the start and end tallies of the
    /// friendly-ship stats.
    /// </summary>
    private int CountShipsForTeam(int team)
    {
      int c = 0;
      foreach (Entity e in _entities)
        if (!e.Terminate && e.Team == team)
          if (e.Category == Entity.CategoryEnum.Bomber || e.Category == Entity.CategoryEnum.Fighter)
            c += 1;
      return c;
    }

    /// <summary>
    /// Fixes the state at GameComplete, sends each player that has stats its own stats packet, then
    /// broadcasts the state. The max keeps the possible count at least the surviving count; for
    /// example, 4 ships at the start of play and 6 surviving gives 6. Clearing _scenario stops
    /// scenario updates and damage callbacks, while Update keeps stepping entities in GameComplete.
    /// </summary>
    public void ScenarioComplete(float timeToComplete)
    {
      _state = ZoneState.GameComplete;
      ZoneClientPlayerStatsPacket packet;
      foreach (ZonePlayer p in _players)
      {
        if (p.Stats != null)
        {
          p.Stats.scenarioTimeToComplete = timeToComplete;
          p.Stats.survivingFriendlyShips = CountShipsForTeam(p.TeamId);
          p.Stats.possibleSurvivingFriendlyShips = Math.Max(p.Stats.survivingFriendlyShips, p.Stats.possibleSurvivingFriendlyShips);
          packet = new ZoneClientPlayerStatsPacket();
          packet.stats = p.Stats;
          SendPacketToPlayer(p, packet);
        }
      }
      ZoneClientUpdateStatePacket statePacket = new ZoneClientUpdateStatePacket();
      statePacket.state = _state;
      SendPacketToAll(statePacket);
      _scenario = null;
    }

    //
    // State

    private ZoneState _state;

    /// <summary>
    /// Update the zone state by looking for the next unprocessed state.
    /// </summary>
    public void ProcessNextState(ZoneState prevState)
    {
      // Callers pass the state they last saw, and the call is ignored if the state has already
      // moved on. If two requests to leave PreGame_Briefing arrive, the first moves to Objectives
      // and the second returns here, so no stage is skipped.
      if (prevState != _state)
        return;

      // Each pre-game stage moves to the next one the scenario provides, in the order Story,
      // Briefing, Objectives, GamePlay, skipping any the scenario reports it lacks. In GamePlay or
      // GameComplete nothing changes and nothing is sent.
      if (_state == ZoneState.Idle)
      {
        if (_scenario.HasStory())
          _state = ZoneState.PreGame_Story;
        else if (_scenario.HasBriefing())
          _state = ZoneState.PreGame_Briefing;
        else if (_scenario.HasObjectives())
          _state = ZoneState.PreGame_Objectives;
        else
          _state = ZoneState.GamePlay;
      }
      else if (_state == ZoneState.PreGame_Story)
      {
        if (_scenario.HasBriefing())
          _state = ZoneState.PreGame_Briefing;
        else if (_scenario.HasObjectives())
          _state = ZoneState.PreGame_Objectives;
        else
          _state = ZoneState.GamePlay;
      }
      else if (_state == ZoneState.PreGame_Briefing)
      {
        if (_scenario.HasObjectives())
          _state = ZoneState.PreGame_Objectives;
        else
          _state = ZoneState.GamePlay;
      }
      else if (_state == ZoneState.PreGame_Objectives)
      {
        _state = ZoneState.GamePlay;
      }

      if (prevState != _state)
      {
        // The baseline for possibleSurvivingFriendlyShips is taken at the moment play begins, from
        // the ships alive at that point.
        if (_state == ZoneState.GamePlay)
          foreach (ZonePlayer p in _players)
            if (p.Stats != null)
              p.Stats.possibleSurvivingFriendlyShips = CountShipsForTeam(p.TeamId);
        // The state is broadcast, and the scenario notified, only on an actual change.
        ZoneClientUpdateStatePacket packet = new ZoneClientUpdateStatePacket();
        packet.state = _state;
        SendPacketToAll(packet);
        _scenario.OnStateChange(_state);
      }
    }

    //
    // Entities

    public List<Entity> Entities
    {
      get { return _entities; }
    }

    /// <summary>
    /// These overloads default the angle to 0 and the command to null.
    /// </summary>
    public Entity AddEntity(int team, string entityName, Vector3 entityPos)
    {
      return AddEntity(team, entityName, entityPos, 0, null);
    }

    public Entity AddEntity(int team, string entityName, Vector3 entityPos, float entityAngPos)
    {
      return AddEntity(team, entityName, entityPos, entityAngPos, null);
    }

    /// <summary>
    /// The id is taken before creation, so a create that returns null still uses up an id.
    /// Position, angle and command are set before SendAddEntity so the add packet carries them, and
    /// appending keeps _entities in id order.
    /// </summary>
    public Entity AddEntity(int team, string entityName, Vector3 entityPos, float entityAngPos, Command command)
    {
      int entityId = _newEntityId++;
      Entity entity = Entity.Create(entityId, team, entityName, this);
      if (entity != null)
      {
        entity.Position = entityPos;
        entity.AngularPos = entityAngPos;
        entity.Command = command;
        _entities.Add(entity);
        SendAddEntity(entity);
      }
      return entity;
    }

    public void AssignEntityToPlayer(ZonePlayer player, Entity entity)
    {
      // A null entity unassigns the player, and -1 is sent as its entity id.
      player.EntityId = entity != null ? entity.Id : -1;
      if (entity != null)
        entity.Player = player;
      ZoneClientAssignEntityToPlayerPacket packet = new ZoneClientAssignEntityToPlayerPacket();
      packet.playerId = player.Id;
      packet.entityId = player.EntityId;
      SendPacketToAll(packet);
    }

    /// <summary>
    /// Negative ids, used throughout as "none", return null at once. Example with ids [0,1,3,7],
    /// searching for 3: low 0 and high 3 give mid 1, and id 1 &lt; 3 so low becomes 2; mid 2 holds
    /// id 3 and is returned. A missing id ends with low &gt; high and returns null.
    /// </summary>
    public Entity FindEntityWithId(int id)
    {
      if (id >= 0)
      {
        // binary search -- _entities should be sorted by id.
        int mid, low = 0, high = _entities.Count - 1;
        Entity entity;
        while (low <= high)
        {
          mid = (low + high) / 2;
          entity = _entities[mid];
          if (entity.Id == id)
            return entity;
          else if (entity.Id > id)
            high = mid - 1;
          else
            low = mid + 1;
        }
      }
      return null;
    }

    /// <summary>
    /// Unknown ids are ignored. A known entity gets the command, and an entity update goes to all
    /// clients.
    /// </summary>
    public void ProcessCommand(int entityId, Command cmd)
    {
      Entity entity = FindEntityWithId(entityId);
      if (entity != null)
      {
        entity.Command = cmd;
        SendUpdateEntity(entity);
      }
    }

    public void EntitySetTarget(int entityId, int targetEntityId, int subTargetId)
    {
      Entity entity = FindEntityWithId(entityId);
      if (entity != null)
      {
        // The old target, sub-target and lock are saved so a packet goes out only when one of them
        // changes.
        Entity oldTarget = entity.Target;
        Entity.HardPoint oldSubTarget = entity.SubTarget;
        bool oldTargetLocked = entity.TargetLocked;

        entity.Target = FindEntityWithId(targetEntityId);
        // The sub-target index must fall inside the new target's hardpoint list. A missing target,
        // a negative index or an index past the end gives no sub-target; with 3 hardpoints, index
        // 3 gives null.
        entity.SubTarget = entity.Target != null && subTargetId >= 0 && subTargetId < entity.Target.HardPoints.Count ? entity.Target.HardPoints[subTargetId] : null;
        entity.TargetLocked = CheckTargetLock(entity);

        if (entity.Target != oldTarget || entity.SubTarget != oldSubTarget || entity.TargetLocked != oldTargetLocked)
          SendUpdateTarget(entity);
      }
    }

    /// <summary>
    /// The entity is locked when it has a target and at least one weapon that requires a target
    /// passes the arc and range check. Weapons without requireTarget never count toward the lock.
    /// </summary>
    public bool CheckTargetLock(Entity entity)
    {
      if (entity.Target != null)
      {
        foreach (Entity.Weapon weapon in entity.Weapons)
        {
          if (weapon.requireTarget && Helpers.CheckWeaponArcAndRange(entity, weapon))
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Stores the trigger array as given, and no packet is sent. UpdateEntities reads it by each
    /// weapon's trigger index.
    /// </summary>
    public void ProcessWeaponTrigger(int entityId, bool[] trigger)
    {
      Entity entity = FindEntityWithId(entityId);
      if (entity != null)
      {
        entity.Trigger = trigger;
      }
    }

    /// <summary>
    /// Unknown ids are ignored. A known entity gets the new distribution, and an energy packet
    /// carries it to all clients.
    /// </summary>
    public void ProcessSetEnergyDistribution(int entityId, Vector3 energyDistribution)
    {
      Entity entity = FindEntityWithId(entityId);
      if (entity != null)
      {
        entity.EnergyDistribution = energyDistribution;
        SendUpdateEnergy(entity);
      }
    }

    /// <summary>
    /// The afterburner value rides on the general entity update packet.
    /// </summary>
    public void ProcessAfterburner(int entityId, float afterburner)
    {
      Entity entity = FindEntityWithId(entityId);
      if (entity != null)
      {
        entity.Afterburner = afterburner;
        SendUpdateEntity(entity);
      }
    }

    public void ProcessDebugCommand(int entityId, string debugCommand)
    {
      // no-op
    }

    /// <summary>
    /// A waypoint id that finds nothing clears the waypoint, and the update is sent in either case.
    /// </summary>
    public void ProcessSetWaypoint(int entityId, int waypointEntityId)
    {
      Entity entity = FindEntityWithId(entityId);
      if (entity != null)
      {
        entity.Waypoint = FindEntityWithId(waypointEntityId);
        SendUpdateWaypoint(entity);
      }
    }

    //
    // Packets

    #region Packets

    private void SendPacketToAll(NetworkPacket packet)
    {
      GameMain.Instance.Network.SendToAll(packet);
    }

    /// <summary>
    /// A null player gets nothing. In a session the packet goes only to the gamer whose Id matches
    /// the player, so nothing is sent if none matches. Outside a session, as in single player, it
    /// goes through loopback.
    /// </summary>
    private void SendPacketToPlayer(ZonePlayer player, NetworkPacket packet)
    {
      if (player == null)
        return;
      NetworkManager network = GameMain.Instance.Network;
      if (network.IsInSession)
      {
        foreach (NetworkGamer g in network.Session.AllGamers)
        {
          if (player.Id == g.Id)
          {
            network.SendToGamer(g, packet);
            break;
          }
        }
      }
      else
      {
        network.SendToLoopback(packet);
      }
    }

    /// <summary>
    /// Packets built in this region use -1 for any absent related entity or list index, matching
    /// the "none" id that FindEntityWithId rejects.
    /// </summary>
    public void SendUpdateParent(Entity entity)
    {
      ZoneClientUpdateParentPacket packet = new ZoneClientUpdateParentPacket();
      packet.entityId = entity.Id;
      packet.parentEntityId = entity.Parent != null ? entity.Parent.Id : -1;
      packet.parentRelativePos = entity.ParentRelativePos;
      SendPacketToAll(packet);
    }

    public void SendUpdateLeader(Entity entity)
    {
      ZoneClientUpdateLeaderPacket packet = new ZoneClientUpdateLeaderPacket();
      packet.entityId = entity.Id;
      packet.leaderEntityId = entity.Leader != null ? entity.Leader.Id : -1;
      SendPacketToAll(packet);
    }

    public void SendUpdateLaunchLand(Entity entity)
    {
      ZoneClientUpdateLaunchLandPacket packet = new ZoneClientUpdateLaunchLandPacket();
      packet.entityId = entity.Id;
      packet.launchLandHostEntityId = entity.LaunchLandHost != null ? entity.LaunchLandHost.Id : -1;
      SendPacketToAll(packet);
    }

    public void SendUpdateVisible(Entity entity)
    {
      ZoneClientUpdateVisiblePacket packet = new ZoneClientUpdateVisiblePacket();
      packet.entityId = entity.Id;
      packet.visible = entity.Visible;
      packet.stealth = entity.Stealth;
      SendPacketToAll(packet);
    }

    /// <summary>
    /// Sends one packet per link. The link id is the link's position in Links, and the target link
    /// id is its position in the target's Links; it is -1 when either the target or the target link
    /// is missing.
    /// </summary>
    public void SendUpdateLinks(Entity entity)
    {
      foreach (Entity.Link link in entity.Links)
      {
        ZoneClientUpdateLinkPacket packet = new ZoneClientUpdateLinkPacket();
        packet.entityId = entity.Id;
        packet.linkId = entity.Links.IndexOf(link);
        packet.targetEntityId = link.target != null ? link.target.Id : -1;
        packet.targetLinkId = link.target != null && link.targetLink != null ? link.target.Links.IndexOf(link.targetLink) : -1;
        SendPacketToAll(packet);
      }
    }

    /// <summary>
    /// Carries the full initial state of a new entity, with the sub-target given as an index into
    /// the target's hardpoints.
    /// </summary>
    private void SendAddEntity(Entity entity)
    {
      ZoneClientAddEntityPacket packet = new ZoneClientAddEntityPacket();
      packet.entityId = entity.Id;
      packet.entityType = entity.Name;
      packet.position = entity.Position;
      packet.velocity = entity.Velocity;
      packet.angularPos = entity.AngularPos;
      packet.angularVel = entity.AngularVel;
      packet.command = entity.Command;
      packet.afterburner = entity.Afterburner;
      packet.targetEntityId = entity.Target != null ? entity.Target.Id : -1;
      packet.subTargetId = entity.Target != null && entity.SubTarget != null ? entity.Target.HardPoints.IndexOf(entity.SubTarget) : -1;
      packet.ownerEntityId = entity.Owner != null ? entity.Owner.Id : -1;
      packet.team = entity.Team;
      SendPacketToAll(packet);
    }

    public void SendUpdateEntity(Entity entity)
    {
      ZoneClientUpdateEntityPacket packet = new ZoneClientUpdateEntityPacket();
      packet.entityId = entity.Id;
      packet.position = entity.Position;
      packet.velocity = entity.Velocity;
      packet.angularPos = entity.AngularPos;
      packet.angularVel = entity.AngularVel;
      packet.command = entity.Command;
      packet.afterburner = entity.Afterburner;
      SendPacketToAll(packet);
    }

    public void SendUpdateTarget(Entity entity)
    {
      ZoneClientUpdateTargetPacket packet = new ZoneClientUpdateTargetPacket();
      packet.entityId = entity.Id;
      packet.targetEntityId = entity.Target != null ? entity.Target.Id : -1;
      packet.subTargetId = entity.Target != null && entity.SubTarget != null ? entity.Target.HardPoints.IndexOf(entity.SubTarget) : -1;
      packet.targetLocked = entity.TargetLocked;
      SendPacketToAll(packet);
    }

    public void SendUpdateWeapon(Entity entity, Entity.Weapon weapon)
    {
      ZoneClientUpdateWeaponPacket packet = new ZoneClientUpdateWeaponPacket();
      packet.entityId = entity.Id;
      packet.weaponId = entity.Weapons.IndexOf(weapon);
      packet.weaponTargetId = weapon.target != null ? weapon.target.Id : -1;
      packet.weaponState = weapon.state;
      packet.weaponReloadTime = weapon.currentReloadTime;
      packet.weaponAmmo = weapon.currentAmmo;
      packet.weaponEmitterIndex = weapon.emitterIndex;
      SendPacketToAll(packet);
    }

    public void SendUpdateShield(Entity entity, Entity.Shield shield)
    {
      ZoneClientUpdateShieldPacket packet = new ZoneClientUpdateShieldPacket();
      packet.entityId = entity.Id;
      packet.shieldId = entity.Shields.IndexOf(shield);
      packet.shieldState = shield.state;
      packet.shieldRechargeTime = shield.rechargeTime;
      SendPacketToAll(packet);
    }

    public void SendUpdateWaypoint(Entity entity)
    {
      ZoneClientUpdateWaypointPacket packet = new ZoneClientUpdateWaypointPacket();
      packet.entityId = entity.Id;
      packet.waypointEntityId = entity.Waypoint != null ? entity.Waypoint.Id : -1;
      SendPacketToAll(packet);
    }

    public void SendUpdateEnergy(Entity entity)
    {
      ZoneClientUpdateEnergyPacket packet = new ZoneClientUpdateEnergyPacket();
      packet.entityId = entity.Id;
      packet.currentEnergy = entity.CurrentEnergy;
      packet.energyDistribution = entity.EnergyDistribution;
      SendPacketToAll(packet);
    }

    /// <summary>
    /// Sends the entity's hit points plus one value per hardpoint, in HardPoints order, so clients
    /// can match values by position.
    /// </summary>
    public void SendUpdateHitPoints(Entity entity)
    {
      ZoneClientUpdateHitPointsPacket packet = new ZoneClientUpdateHitPointsPacket();
      packet.entityId = entity.Id;
      packet.hitPoints = entity.CurrentHitPoints;
      foreach (Entity.HardPoint hardpoint in entity.HardPoints)
        packet.hpHitPoints.Add(hardpoint.currentHitPoints);
      SendPacketToAll(packet);
    }

    /// <summary>
    /// Default targets are sent as indices into HardPoints; IndexOf gives -1 for a hardpoint not
    /// found there.
    /// </summary>
    public void SendUpdateHardPointDefaultTargets(Entity entity)
    {
      ZoneClientUpdateHardPointDefaultTargetsPacket packet = new ZoneClientUpdateHardPointDefaultTargetsPacket();
      packet.entityId = entity.Id;
      foreach (Entity.HardPoint hardpoint in entity.HardPointDefaultTargets)
        packet.hpDefaultTargets.Add(entity.HardPoints.IndexOf(hardpoint));
      SendPacketToAll(packet);
    }

    /// <summary>
    /// These overloads fill in an empty parameter and entity id -1.
    /// </summary>
    public void SendLogMessage(string message)
    {
      SendLogMessage(message, string.Empty, -1);
    }

    public void SendLogMessage(string message, string param)
    {
      SendLogMessage(message, param, -1);
    }

    public void SendLogMessage(string message, string param, int entityId)
    {
      ZoneClientLogMessagePacket packet = new ZoneClientLogMessagePacket();
      packet.message = message;
      packet.param = param;
      packet.entityId = entityId;
      SendPacketToAll(packet);
    }

    public void SendLogMessageToPlayer(ZonePlayer player, string message)
    {
      SendLogMessageToPlayer(player, message, string.Empty, -1);
    }

    public void SendLogMessageToPlayer(ZonePlayer player, string message, string param)
    {
      SendLogMessageToPlayer(player, message, param, -1);
    }

    public void SendLogMessageToPlayer(ZonePlayer player, string message, string param, int entityId)
    {
      ZoneClientLogMessagePacket packet = new ZoneClientLogMessagePacket();
      packet.message = message;
      packet.param = param;
      packet.entityId = entityId;
      SendPacketToPlayer(player, packet);
    }

    public void SendShowTimer(string format, float seconds)
    {
      ZoneClientShowTimerPacket packet = new ZoneClientShowTimerPacket();
      packet.format = format;
      packet.seconds = seconds;
      SendPacketToAll(packet);
    }

    public void SendShowTimerToPlayer(ZonePlayer player, string format, float seconds)
    {
      ZoneClientShowTimerPacket packet = new ZoneClientShowTimerPacket();
      packet.format = format;
      packet.seconds = seconds;
      SendPacketToPlayer(player, packet);
    }

    public void SendShowProgress(string format, int remaining, int total)
    {
      ZoneClientShowProgressPacket packet = new ZoneClientShowProgressPacket();
      packet.format = format;
      packet.remaining = remaining;
      packet.total = total;
      SendPacketToAll(packet);
    }

    public void SendShowProgressToPlayer(ZonePlayer player, string format, int remaining, int total)
    {
      ZoneClientShowProgressPacket packet = new ZoneClientShowProgressPacket();
      packet.format = format;
      packet.remaining = remaining;
      packet.total = total;
      SendPacketToPlayer(player, packet);
    }

    public void SendVibrateToPlayer(ZonePlayer player, float time, float left, float right)
    {
      ZoneClientVibratePacket packet = new ZoneClientVibratePacket();
      packet.time = time;
      packet.left = left;
      packet.right = right;
      SendPacketToPlayer(player, packet);
    }

    #endregion // Packets

    //
    // Update

    #region Update

    private List<Line> _myCollisionPaths = new List<Line>();
    /// <summary>
    /// Both path lists are fields that are cleared before each use, so the same lists are reused
    /// across entities and frames.
    /// </summary>
    private List<Line> _entityCollisionPaths = new List<Line>();

    /// <summary>
    /// Entities move only in GamePlay and GameComplete. The scenario is stepped first; after
    /// completion it is null, so only the entities keep running.
    /// </summary>
    public void Update(GameTime gameTime)
    {
      if (_state != ZoneState.GamePlay && _state != ZoneState.GameComplete)
        return;

      if (_scenario != null)
        _scenario.Update(gameTime);

      UpdateEntities(gameTime);
    }

    /// <summary>
    /// Makes one pass per frame. Each entity updates itself, then its swept collision, target lock,
    /// shields, weapons, engines, links and lifetime are handled, and terminated entities are
    /// removed in place. Projectiles appended during the pass are reached later in the same loop,
    /// because the Count condition is checked on every iteration.
    /// </summary>
    private void UpdateEntities(GameTime gameTime)
    {
      float totalTime = (float)gameTime.TotalGameTime.TotalSeconds;
      float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
      for (int i0 = 0; i0 < _entities.Count; i0++)
      {
        Entity e0 = _entities[i0];
        // The pre-update pose and transforms are kept so the collision can sweep from old to new,
        // and a hit can restore the old pose.
        Vector3 oldPosition = e0.Position;
        float oldAngularPos = e0.AngularPos;
        Matrix oldTransformNoRotate = e0.TransformNoRotate;
        Matrix oldTransformNoRotateInv = e0.TransformNoRotateInv;

        e0.Update(gameTime);

        // Compute collisions.
        if (e0.Collide)
        {
          // Only a moving or turning entity runs the sweep; a still entity can only be hit by one
          // that moves.
          if (e0.Velocity.X != 0 || e0.Velocity.Z != 0 || e0.AngularVel != 0)
          {
            Matrix myTransform = e0.TransformNoRotate;
            Matrix myTransformInv = e0.TransformNoRotateInv;
            bool hitEntity = false;
            float hitTime = 1;
            Vector3 hitNormal = Vector3.Zero;
            Vector3 hitLocation = Vector3.Zero;
            Entity hitTarget = null;
            BoundingSphere myBoundingSphere = e0.TransformedBounds;

            // Each hull point, plus each shield point while shields are raised, gives a line from
            // its old world position to its new one.
            _myCollisionPaths.Clear();
            {
              foreach (EntityBounds bounds in e0.EntityBounds)
              {
                if (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Hull || 
                    (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Shields && e0.ShieldsRaised))
                {
                  foreach (Vector3 boundsPoint in bounds.BoundsPoints)
                    _myCollisionPaths.Add(new Line(Vector3.Transform(boundsPoint, oldTransformNoRotate), Vector3.Transform(boundsPoint, myTransform)));
                }
              }
            }

            // A pair is skipped when both are the same entity, the other does not collide, either
            // owns the other, either is the other's parent or launch host, or both share the same
            // parent or host. The parent falls back to LaunchLandHost.
            Entity parent0 = e0.Parent != null ? e0.Parent : e0.LaunchLandHost;
            Entity owner0 = e0.Owner;
            foreach (Entity e1 in _entities)
            {
              Entity parent1 = e1.Parent != null ? e1.Parent : e1.LaunchLandHost;
              if (e0 == e1 || !e1.Collide || owner0 == e1 || e1.Owner == e0 || parent0 == e1 || parent1 == e0)
                continue;
              if (parent0 != null && parent0 == parent1)
                continue;
              {
                // Bounding spheres act as a cheap first test; only overlapping pairs go on to the
                // line tests.
                if (myBoundingSphere.Contains(e1.TransformedBounds) != ContainmentType.Disjoint)
                {
                  Matrix transform1 = e1.TransformNoRotate;
                  _entityCollisionPaths.Clear();
                  {
                    foreach (EntityBounds bounds in e1.EntityBounds)
                    {
                      if (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Hull ||
                          (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Shields && e1.ShieldsRaised))
                      {
                        List<Line> otherLines = bounds.GetTransformedLines(transform1);
                        // Intersect mine with other lines.
                        foreach (Line l0 in _myCollisionPaths)
                        {
                          foreach (Line l1 in otherLines)
                          {
                            // A crossing counts only when the point moves against the other edge's
                            // normal. The earliest crossing along the path (smallest t0) across
                            // all other entities wins.
                            if (Line.Intersect(l0, l1, out float t0, out float t1) && Vector3.Dot(l0.p2 - l0.p1, l1.Normal()) < 0)
                            {
                              if (!hitEntity || t0 < hitTime)
                              {
                                hitEntity = true;
                                hitTime = t0;
                                hitNormal = l1.Normal();
                                hitLocation = l0.At(t0);
                                hitTarget = e1;
                              }
                            }
                          }
                        }
                        // Intersect other with mine lines moving at my velocity (t1/t0 flipped)
                        int count = bounds.BoundsPoints.Count;
                        for (int i = 0; i < count; i++)
                        {
                          // The normals of line i and line i-1 are summed, wrapping so index 0
                          // pairs with count-1 (with count 4, i 0 pairs with 3). Points whose
                          // summed normal faces against this entity's velocity are the only ones
                          // it can run into.
                          Vector3 n = otherLines[i].Normal() + otherLines[(i + count - 1) % count].Normal();
                          if (Vector3.Dot(n, e0.Velocity) < 0)
                          {
                            Vector3 p1 = bounds.BoundsPoints[i];
                            // The other entity's point is taken into this entity's old and new
                            // local frames. That gives its path relative to this entity, so a
                            // still corner sweeps across this entity's shape as it moves.
                            _entityCollisionPaths.Add(new Line(Vector3.Transform(p1, transform1 * oldTransformNoRotateInv), Vector3.Transform(p1, transform1 * myTransformInv)));
                          }
                        }
                      }
                    }
                  }
                  foreach (EntityBounds bounds in e0.EntityBounds)
                  {
                    if (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Hull ||
                        (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Shields && e0.ShieldsRaised))
                    {
                      List<Line> otherLines = bounds.GetLines();
                      // Intersect mine with other lines.
                      foreach (Line l0 in _entityCollisionPaths)
                      {
                        foreach (Line l1 in otherLines)
                        {
                          if (Line.Intersect(l0, l1, out float t0, out float t1) && Vector3.Dot(l0.p2 - l0.p1, l1.Normal()) < 0)
                          {
                            if (!hitEntity || t0 < hitTime)
                            {
                              hitEntity = true;
                              hitTime = t0;
                              // These hits are in this entity's local frame, so they are mapped
                              // back to world space with its old transform.
                              hitNormal = Vector3.TransformNormal(l1.Normal(), oldTransformNoRotate);
                              hitLocation = Vector3.Transform(l0.At(t0), oldTransformNoRotate);
                              hitTarget = e1;
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }

            // Behaviors on both sides are told of the hit in every case. The physical response
            // below runs only when neither entity has an owner and the mover has no parent.
            if (hitEntity)
            {
              foreach (Behavior b0 in e0.Behaviors)
                b0.OnCollision(hitTarget, hitLocation);
              foreach (Behavior b1 in hitTarget.Behaviors)
                b1.OnCollision(e0, hitLocation);

              if (e0.Owner == null && hitTarget.Owner == null && e0.Parent == null)
              {
                // The impulse goes to the top of the target's parent chain.
                while (hitTarget.Parent != null)
                  hitTarget = hitTarget.Parent;
                // Perform step.
                e0.Position = oldPosition;
                e0.AngularPos = oldAngularPos;

                // Bounce.
                float CoefficientOfRestitution = 1.0f;
                // The normal is turned to point from the contact toward this entity. Example with
                // no spin (rdan and rdbn are 0) and both InvMass 1: a closing speed of -4 along
                // the normal gives denom 2 and j = -2 * -4 / 2 = 4. The mover loses that 4 and the
                // target gains it, a fully elastic exchange at restitution 1.
                if (Vector3.Dot(hitNormal, e0.Position - hitLocation) < 0)
                  hitNormal = -hitNormal;
                // rda and rdb are each centre's offset to the contact point turned a quarter turn
                // in the XZ plane. Multiplying by angular velocity gives that point's velocity due
                // to spin.
                Vector3 rda = new Vector3(e0.Position.Z - hitLocation.Z, 0, hitLocation.X - e0.Position.X);
                Vector3 rdb = new Vector3(hitTarget.Position.Z - hitLocation.Z, 0, hitLocation.X - hitTarget.Position.X);
                Vector3 vapda = e0.Velocity - e0.AngularVel * rda;
                Vector3 vbpdb = hitTarget.Velocity - hitTarget.AngularVel * rdb;
                Vector3 vab = vapda - vbpdb;
                float rdan = Vector3.Dot(rda, hitNormal);
                float rdbn = Vector3.Dot(rdb, hitNormal);
                float vabn = Vector3.Dot(vab, hitNormal);
                float denom = e0.InvMass + hitTarget.InvMass + rdan * rdan * e0.InvMoment + rdbn * rdbn * hitTarget.InvMoment;
                float j = -(1f + CoefficientOfRestitution) * vabn / denom;
                e0.Velocity = e0.Velocity + j * e0.InvMass * hitNormal;
                hitTarget.Velocity = hitTarget.Velocity - j * hitTarget.InvMass * hitNormal;
                e0.AngularVel = e0.AngularVel - j * rdan * e0.InvMoment;
                hitTarget.AngularVel = hitTarget.AngularVel + j * rdbn * hitTarget.InvMoment;

                // Damage is a tenth of the relative contact speed, so a speed of 4 gives 0.4 to
                // each side. It is zero if either entity's name starts with crate.
                float squishDamage = vab.Length() * 0.1f;
                if (e0.Name.StartsWith("crate") || hitTarget.Name.StartsWith("crate"))
                {
                  squishDamage = 0.0f;
                }

                ZoneClientEntityCollisionPacket packet = new ZoneClientEntityCollisionPacket();
                packet.entityId = e0.Id;
                packet.position = e0.Position;
                packet.velocity = e0.Velocity;
                packet.angularPos = e0.AngularPos;
                packet.angularVel = e0.AngularVel;
                packet.entityId2 = hitTarget.Id;
                packet.position2 = hitTarget.Position;
                packet.velocity2 = hitTarget.Velocity;
                packet.angularPos2 = hitTarget.AngularPos;
                packet.angularVel2 = hitTarget.AngularVel;
                packet.collidePoint = hitLocation;
                packet.collideDamage = squishDamage;
                SendPacketToAll(packet);

                if (squishDamage > 0)
                {
                  // Each side takes the same amount, with the other entity as the source.
                  e0.DoDamage(hitTarget, null, 0, Entity.DamageType.Collision, squishDamage);
                  hitTarget.DoDamage(e0, null, 0, Entity.DamageType.Collision, squishDamage);
                }
              }
            }
          }
        }

        // The lock is checked again every frame because movement can take targets in or out of arc
        // and range; only changes are sent.
        bool oldTargetLocked = e0.TargetLocked;
        e0.TargetLocked = CheckTargetLock(e0);
        if (oldTargetLocked != e0.TargetLocked)
          SendUpdateTarget(e0);

        foreach (Entity.Shield shield in e0.Shields)
        {
          Entity.Shield.State oldShieldState = shield.state;

          // A terminated shield becomes Destroyed and stays that way. A lowered shield counts
          // rechargeTime down and, once it runs out, rises only when energy Y is above 15. A
          // raised shield drops when Y falls below 5, so between 5 and 15 a shield keeps its
          // current state.
          if (shield.Terminate)
            shield.state = Entity.Shield.State.Destroyed;
          else if (shield.state == Entity.Shield.State.Destroyed)
          { }
          else if (shield.state == Entity.Shield.State.Lowered)
          {
            // When the frame is longer than the time left, the timer is set to zero instead of
            // going negative. The shield then waits at zero for enough energy.
            if (elapsedTime > shield.rechargeTime)
            {
              shield.rechargeTime = 0;
              if (e0.CurrentEnergy.Y > 15)
                shield.state = Entity.Shield.State.Raised;
            }
            else
            {
              shield.rechargeTime -= elapsedTime;
            }
          }
          else if (shield.state == Entity.Shield.State.Raised)
          {
            if (e0.CurrentEnergy.Y < 5)
              shield.state = Entity.Shield.State.Lowered;
          }

          if (oldShieldState != shield.state)
            SendUpdateShield(e0, shield);
        }

        foreach (Entity.Weapon weapon in e0.Weapons)
        {
          Entity.Weapon.State oldWeaponState = weapon.state;
          int oldAmmo = weapon.currentAmmo;
          int oldEmitterIndex = weapon.emitterIndex;

          // A weapon fires only while the trigger for its slot is held and that slot last fired
          // more than 0.2 s ago; a last fire at 10.0 blocks it until total time passes 10.2. All
          // weapons on the same slot share that timer.
          bool triggerActive = e0.Trigger[(int)weapon.trigger] && ((e0.TriggerLastFire[(int)weapon.trigger] + 0.2f) < totalTime);
          if (weapon.Terminate)
            weapon.state = Entity.Weapon.State.Destroyed;
          else if (weapon.state == Entity.Weapon.State.Destroyed)
          { }
          else if (weapon.state == Entity.Weapon.State.Idle)
          {
            if (triggerActive && Helpers.CheckWeaponArcAndRange(e0, weapon))
            {
              Entity entityTarget = e0.WeaponTarget(weapon);
              Entity.HardPoint entitySubTarget = e0.WeaponSubTarget(weapon);
              bool combat = false;

              if (weapon.type == Entity.Weapon.Type.Entity || weapon.type == Entity.Weapon.Type.Launcher)
              {
                // Ammo of 0 blocks firing. Negative ammo is never decremented below, so it never
                // runs out.
                if (weapon.currentAmmo != 0)
                {
                  Vector3 weaponEmitter = Vector3.Zero;
                  // counter keeps track of the entities that are spawned
                  if (weapon.type == Entity.Weapon.Type.Launcher)
                    weaponEmitter = weapon.emitters[weapon.emitterIndex++];
                  // Projectiles take ids from the same counter and are appended, which keeps the
                  // list in id order for lookups.
                  int entityTempId = _newEntityId++;
                  Entity entity = Entity.Create(entityTempId, e0.Team, weapon.entityName, this);
                  // The emitter offset (zero for non-launchers) is rotated by the weapon angle,
                  // moved to the weapon position, then placed by the shooter's transform. The
                  // projectile's velocity is the shooter's plus fireVelocity along the new
                  // heading.
                  entity.Position = Vector3.Transform(weaponEmitter, (Matrix.CreateRotationY(weapon.angle) * Matrix.CreateTranslation(weapon.position) * e0.Transform));
                  entity.AngularPos = e0.AngularPos + weapon.angle;
                  entity.Velocity = e0.Velocity + Helpers.AngleToDirection(entity.AngularPos) * weapon.fireVelocity;
                  entity.Target = entityTarget;
                  entity.SubTarget = entitySubTarget;
                  entity.Owner = e0;
                  // Missiles, torpedoes and anti-shield rounds steer by MissileMoveCommand and
                  // deal their damage through MissileBehavior. They also update launch stats, join
                  // the target's threat history and mark the shot as combat.
                  if (weapon.category == Entity.Weapon.Category.Missile ||
                      weapon.category == Entity.Weapon.Category.Torpedo ||
                      weapon.category == Entity.Weapon.Category.AntiShield)
                  {
                    entity.Command = new MissileMoveCommand();
                    entity.Behaviors.Add(new MissileBehavior(this, entity, weapon.category == Entity.Weapon.Category.AntiShield ? Entity.DamageType.AntiShieldWeapon : Entity.DamageType.ExplosiveWeapon, weapon.damage));

                    if(e0.Player != null && e0.Player.Stats != null)
                      e0.Player.Stats.missilesLaunched++;
                    if (entityTarget.Player != null && entityTarget.Player.Stats != null)
                      entityTarget.Player.Stats.incomingMissilesLaunched++;

                    entityTarget.AddToThreatHistory(entity);
                    combat = true;
                  }
                  else if (weapon.category == Entity.Weapon.Category.Mine)
                  {
                    entity.Behaviors.Add(new MineBehavior(this, entity, weapon.damage));
                  }
                  _entities.Add(entity);
                  SendAddEntity(entity);
                  // A decoy gives each missile or torpedo aimed at the shooter its own roll
                  // against the rate for the current control mode. Each missile pulled away is
                  // retargeted to the decoy, dropped from the shooter's threat history and
                  // broadcast. decoysSuccessful rises once per launch if any roll succeeds.
                  if (weapon.category == Entity.Weapon.Category.Decoy)
                  {
                    if (e0.Player != null && e0.Player.Stats != null)
                      e0.Player.Stats.decoysLaunched++;
                    bool decoySuccess = false;
                    float decoyRate = GameMain.Instance.Info.GameControlsSimple ? GameConstants.DecoyRate_Simple : GameConstants.DecoyRate_Advanced;
                    foreach (Entity e1 in _entities)
                    {
                      if (e1.Target == e0)
                      {
                        if (e1.Category == Entity.CategoryEnum.Torpedo || e1.Category == Entity.CategoryEnum.Missile)
                        {
                          if (_random.NextDouble() < decoyRate)
                          {
                            decoySuccess = true;
                            if (e0.Player != null && e0.Player.Stats != null)
                              e0.Player.Stats.incomingMissilesDecoyed++;
                            e1.Target = entity;
                            // Remove missile from our threat history
                            e0.RemoveFromThreatHistory(e1);
                            SendUpdateTarget(e1);
                          }
                        }
                      }
                    }
                    if (decoySuccess)
                    {
                      if (e0.Player != null && e0.Player.Stats != null)
                        e0.Player.Stats.decoysSuccessful++;
                    }
                  }
                  // A launcher uses one emitter per shot and spends ammo and reloads only after
                  // its last emitter. With 2 emitters, shot one uses emitter 0 and leaves the
                  // index at 1; shot two uses emitter 1, the index reaches 2, ammo drops and the
                  // index resets. Other weapons spend ammo on every shot, and at zero ammo the
                  // weapon stays Idle without reloading.
                  if (weapon.type != Entity.Weapon.Type.Launcher || weapon.emitterIndex >= weapon.emitters.Count)
                  {
                    if (weapon.currentAmmo > 0) weapon.currentAmmo--;
                    if (weapon.currentAmmo > 0)
                    {
                      weapon.state = Entity.Weapon.State.Reloading;
                      weapon.currentReloadTime = weapon.maxReloadTime;
                    }
                    weapon.emitterIndex = 0;
                  }
                  e0.TriggerLastFire[(int)weapon.trigger] = totalTime;
                }
              }
              // A beam starts firing when energy Z is above half its consumption. It stops when Z
              // falls below a tenth of it, or when the trigger or the arc check fails.
              if ((weapon.type == Entity.Weapon.Type.Beam) && (e0.CurrentEnergy.Z > weapon.energyConsumption * 0.5f))
              {
                weapon.state = Entity.Weapon.State.Firing;
                combat = true;
              }
              // Combat shots record both histories; the target's threat history is what
              // EntityDamageEvent reads to credit assists.
              if (combat)
              {
                e0.AddToAttackHistory(entityTarget);
                entityTarget.AddToThreatHistory(e0);
              }
            }
          }
          else if (weapon.state == Entity.Weapon.State.Firing)
          {
            if (!triggerActive || !Helpers.CheckWeaponArcAndRange(e0, weapon) || e0.CurrentEnergy.Z < weapon.energyConsumption * 0.1f)
              weapon.state = Entity.Weapon.State.Idle;
          }
          else if (weapon.state == Entity.Weapon.State.Reloading)
          {
            // When the frame outlasts the remaining reload time, the leftover is dropped and the
            // weapon is ready at once.
            if (elapsedTime > weapon.currentReloadTime)
            {
              weapon.currentReloadTime = 0;
              weapon.state = Entity.Weapon.State.Idle;
            }
            else
            {
              weapon.currentReloadTime -= elapsedTime;
            }
          }

          // A weapon packet goes out when the state, the ammo or the emitter index changed this
          // frame.
          if (oldWeaponState != weapon.state || oldAmmo != weapon.currentAmmo || oldEmitterIndex != weapon.emitterIndex)
            SendUpdateWeapon(e0, weapon);
        }

        foreach (Entity.Engine engine in e0.Engines)
        {
          Entity.Engine.State oldEngineState = engine.state;

          // An engine's only change here is to Destroyed once it is terminated, and only that
          // change is broadcast.
          if (engine.Terminate)
            engine.state = Entity.Engine.State.Destroyed;

          if (oldEngineState != engine.state)
          {
            ZoneClientUpdateEnginePacket packet = new ZoneClientUpdateEnginePacket();
            packet.entityId = e0.Id;
            packet.engineId = e0.Engines.IndexOf(engine);
            packet.engineState = engine.state;
            SendPacketToAll(packet);
          }
        }

        foreach (Entity.Link e0myLink in e0.Links)
        {
          // Each linked pair is handled once, from the end with the smaller id, and only when both
          // link ends are set.
          if (e0myLink.target != null && e0.Id < e0myLink.target.Id && e0myLink.targetLink != null)
          {
            Line e0myLinkLine = e0.GetLinkLine(e0myLink);
            foreach (Entity e1 in _entities)
            {
              bool e1HitByLinkLine = false;
              if (e1 != e0 && e1 != e0myLink.target && e1.Collide)
              {
                // Only moving entities are tested against the link line. Any crossing of their
                // hull, or of raised shields, deals link damage per second scaled by the frame
                // time.
                if (e1.Velocity.X != 0 || e1.Velocity.Z != 0 || e1.AngularVel != 0)
                {
                  foreach (EntityBounds bounds in e1.EntityBounds)
                  {
                    if (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Hull ||
                        (bounds.BoundsType == EntityBounds.BoundsTypeEnum.Shields && e1.ShieldsRaised))
                    {
                      List<Line> lines = bounds.GetTransformedLines(e1.TransformNoRotate);
                      foreach (Line l in lines)
                      {
                        if (Line.Intersect(e0myLinkLine, l, out float t0, out float t1))
                        {
                          e1HitByLinkLine = true;
                          break;
                        }
                      }
                    }
                    if (e1HitByLinkLine)
                      break;
                  }
                }
              }
              if (e1HitByLinkLine)
              {
                e1.DoDamage(e0, null, 0.0f, Entity.DamageType.BeamWeapon, GameConstants.LotusLinkDamage * elapsedTime);
              }
            }
          }
        }

        // A positive Lifetime counts down, and the entity is terminated when a frame exceeds what
        // is left. Zero or less never expires.
        if (e0.Lifetime > 0)
        {
          if (elapsedTime > e0.Lifetime)
          {
            e0.Lifetime = 0;
            e0.Terminate = true;
          }
          else
          {
            e0.Lifetime -= elapsedTime;
          }
        }

        // Children are flagged too. Those later in the list are removed in this pass and earlier
        // ones in the next. The i0-- offsets RemoveAt so the entity that shifts into this index is
        // not skipped.
        if (e0.Terminate)
        {
          foreach (Entity e1 in _entities)
          {
            if(e1.Parent == e0)
              e1.Terminate = true;
          }
          if (e0.LaunchLandHost != null)
          {
            e0.LaunchLandHost.RemoveFromLaunchQueue(e0);
          }
          _entities.RemoveAt(i0--);
          ZoneClientTerminateEntityPacket packet = new ZoneClientTerminateEntityPacket();
          packet.entityId = e0.Id;
          SendPacketToAll(packet);
        }
      }
    }

    #endregion

    //
    // Callbacks

    #region Callbacks

    public void EntityDamageEvent(
      Entity damagedEntity, 
      Entity sourceEntity,
      Entity.DamageType damageType, 
      float damageToShields, 
      float damageToHull,
      float damageToHardpoints,
      int hardpointsDestroyed)
    {
      // Hit point and energy packets go out only for explosive or anti-shield damage, a kill, or a
      // destroyed hardpoint. Other damage, such as beams and collisions, sends none from here.
      if (damageType == Entity.DamageType.ExplosiveWeapon || damageType == Entity.DamageType.AntiShieldWeapon || damagedEntity.CurrentHitPoints <= 0 || hardpointsDestroyed > 0)
      {
        if (damageToHull > 0 || damageToHardpoints > 0)
          SendUpdateHitPoints(damagedEntity);
        if (damageToShields > 0)
          SendUpdateEnergy(damagedEntity);
      }
      // A player hit by explosive damage gets a half-second vibration at full strength on both
      // sides.
      if (damagedEntity.Player != null && damageType == Entity.DamageType.ExplosiveWeapon)
        SendVibrateToPlayer(damagedEntity.Player, 0.5f, 1, 1);

      if (damagedEntity.Player != null && damagedEntity.Player.Stats != null)
      {
        damagedEntity.Player.Stats.damageToShields += damageToShields;
        damagedEntity.Player.Stats.damageToHull += damageToHull;
        damagedEntity.Player.Stats.damageToHardpoints += damageToHardpoints;
      }

      // Hardpoint kills are credited only to a player's entity on another team hitting an unowned
      // entity.
      if (hardpointsDestroyed > 0 && damagedEntity.Owner == null && sourceEntity != null && sourceEntity.Team != damagedEntity.Team && sourceEntity.Player != null && sourceEntity.Player.Stats != null)
      {
        sourceEntity.Player.Stats.enemyHardpointsDestroyed += hardpointsDestroyed;
      }

      // The Terminate check makes a kill count once, even if damage keeps arriving before removal.
      // Unowned, non-crate kills credit the killing player, split by whether the victim was human
      // or AI. Every other enemy player entity in the victim's threat history gets an assist.
      if (!damagedEntity.Terminate && damagedEntity.CurrentHitPoints <= 0)
      {
        damagedEntity.Terminate = true;
        if (damagedEntity.Owner == null && !damagedEntity.Name.StartsWith("crate"))
        {
          if (sourceEntity != null && sourceEntity.Team != damagedEntity.Team && sourceEntity.Player != null && sourceEntity.Player.Stats != null)
          {
            if (damagedEntity.Player != null)
              sourceEntity.Player.Stats.enemyShipsHumanDestroyed++;
            else
              sourceEntity.Player.Stats.enemyShipsAiDestroyed++;
          }
          foreach (Entity e in damagedEntity.ThreatHistory)
          {
            if (e != sourceEntity && e.Team != damagedEntity.Team && e.Player != null && e.Player.Stats != null)
            {
              if (damagedEntity.Player != null)
                e.Player.Stats.enemyShipsHumanAssists++;
              else
                e.Player.Stats.enemyShipsAiAssists++;
            }
          }
        }
        // The victim's player records a death whether or not the entity was owned or a crate.
        if (damagedEntity.Player != null && damagedEntity.Player.Stats != null)
        {
          damagedEntity.Player.Stats.playerDeaths++;
        }
      }

      // The scenario hears of every damage event while one is running.
      if (_scenario != null)
        _scenario.OnEntityDamaged(damagedEntity, sourceEntity);
    }

    #endregion
  }
}
