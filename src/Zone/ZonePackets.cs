/*
 * Defines the packets the zone client receives and registers every zone packet type under a
 * numeric id. Register hands out consecutive ids from 1 in call order, so a type's id depends only
 * on its position in that list. Each client packet holds plain fields. Pack writes them and Unpack
 * reads them back in the same order and encoding, and Execute passes them to the matching
 * ZoneClient Process method. The add-entity packet extends the entity-update packet: it writes its
 * own fields first and then the inherited update fields.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
	//----------------------------------------
	// Register all zone packets.
	//----------------------------------------
    public class ZonePackets
    {
		/// <summary>
		/// Ids follow call order: the ten move commands get 1 to 10, the eight server packets 11 to
		/// 18, the twenty-six client packets 19 to 44, and ZonePlayerStats gets 45. Inserting,
		/// removing or reordering a line shifts the id of every type after it.
		/// </summary>
		public static void Register()
		{
			// Starting at 1 means this method never assigns id 0.
			int index = 1;

            // Post-increment passes the current value and then advances it: TargetedMoveCommand
            // gets 1 and index becomes 2.
            NetworkPacketRegistrar.Register(index++, typeof(TargetedMoveCommand));
            NetworkPacketRegistrar.Register(index++, typeof(RawMoveCommand));
            NetworkPacketRegistrar.Register(index++, typeof(DirectionalMoveCommand));
            NetworkPacketRegistrar.Register(index++, typeof(FollowMoveCommand));
            NetworkPacketRegistrar.Register(index++, typeof(LaunchMoveCommand));
			NetworkPacketRegistrar.Register(index++, typeof(LandMoveCommand));
            NetworkPacketRegistrar.Register(index++, typeof(MissileMoveCommand));
			NetworkPacketRegistrar.Register(index++, typeof(SpringMoveCommand));
            NetworkPacketRegistrar.Register(index++, typeof(WingmanMoveCommand));
			NetworkPacketRegistrar.Register(index++, typeof(FlagMoveCommand));

            // Server-bound packets continue the same counter, starting at 11.
            NetworkPacketRegistrar.Register(index++, typeof(ZoneServerCommandPacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneServerSetTargetPacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneServerWeaponTriggerPacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneServerSetEnergyDistributionPacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneServerAfterburnerPacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneServerSetWaypointPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneServerDebugCommandPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneServerNextStatePacket));

			// Client-bound packets continue from 19, in this exact order.
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientAddPlayerPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientRemovePlayerPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientAddEntityPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateEntityPacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneClientEntityCollisionPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientAssignEntityToPlayerPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientTerminateEntityPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateShieldPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateEnginePacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateWeaponPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateTargetPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateLinkPacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateHitPointsPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateEnergyPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateWaypointPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateParentPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateLeaderPacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateVisiblePacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateHardPointDefaultTargetsPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateStatePacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientPlayerStatsPacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneClientLogMessagePacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneClientShowTimerPacket));
            NetworkPacketRegistrar.Register(index++, typeof(ZoneClientShowProgressPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientUpdateLaunchLandPacket));
			NetworkPacketRegistrar.Register(index++, typeof(ZoneClientVibratePacket));

			// Registered last with id 45, after all the packet classes.
			NetworkPacketRegistrar.Register(index++, typeof(ZonePlayerStats));
		}
    }

	//--------------------------------------------
	// Base class for zone client packets.
	//--------------------------------------------
	public class ZoneClientPacket : NetworkPacket
	{
		/// <summary>
		/// Defaults do nothing, so a subclass that overrides none of these writes and reads no
		/// fields and has no effect when executed.
		/// </summary>
		public virtual void Execute(ZoneClient client)							{ }
		public override void Pack(NetworkPacketWriter pw)						{ }
		public override void Unpack(NetworkPacketReader pr)						{ }
	}

	//--------------------------------------------
	// Add new player packet.
	//--------------------------------------------
	public class ZoneClientAddPlayerPacket : ZoneClientPacket
	{
		/// <summary>
		/// Sent as one byte, so player ids range from 0 to 255.
		/// </summary>
		public byte playerId;
		public string playerName;
        public int playerTeamId;

		public override void Execute(ZoneClient client)							{ client.ProcessAddPlayer(playerId, playerName, playerTeamId); }
		/// <summary>
		/// Order on the wire is id byte, name string, then team as a packed int; Unpack reads the
		/// same three in the same order.
		/// </summary>
		public override void Pack(NetworkPacketWriter pw)						{ pw.Write(playerId); pw.Write(playerName); pw.WritePackedInt(playerTeamId); }
		public override void Unpack(NetworkPacketReader pr)						{ playerId = pr.ReadByte(); playerName = pr.ReadString(); playerTeamId = pr.ReadPackedInt(); }
	}

	//--------------------------------------------
	// Remove player packet.
	//--------------------------------------------
	public class ZoneClientRemovePlayerPacket : ZoneClientPacket
	{
		public byte playerId;

		/// <summary>
		/// Only the player id is sent.
		/// </summary>
		public override void Execute(ZoneClient client)							{ client.ProcessRemovePlayer(playerId); }
		public override void Pack(NetworkPacketWriter pw)						{ pw.Write(playerId); }
		public override void Unpack(NetworkPacketReader pr)						{ playerId = pr.ReadByte(); }
	}

	//--------------------------------------------
	// Entity update packet.
	//--------------------------------------------
	public class ZoneClientUpdateEntityPacket : ZoneClientPacket
	{
		/// <summary>
		/// Shared by updates and, through the subclass, by entity creation; all these fields are
		/// sent in both cases.
		/// </summary>
		public int entityId;
		public Vector3 position;
		public Vector3 velocity;
		public float angularPos;
		public float angularVel;
		public Command command;
		public float afterburner;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessUpdateEntity(entityId, position, velocity, angularPos, angularVel, command, afterburner);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{
			// Wire order is id, position, velocity, angular position, angular velocity, nested
			// command, afterburner; Unpack must keep this order.
			pw.WritePackedInt(entityId);
			pw.WriteVector3(position);
			pw.WriteVector3(velocity);
			pw.Write(angularPos);
			pw.Write(angularVel);
			// The command travels as a nested packet. On reading, the result of ReadPacket is cast
			// to Command, so a nested packet of any other type throws InvalidCastException.
			pw.WritePacket(command);
			pw.Write(afterburner);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId		= pr.ReadPackedInt();
			position		= pr.ReadVector3();
			velocity		= pr.ReadVector3();
			angularPos		= pr.ReadSingle();
			angularVel		= pr.ReadSingle();
			// Cast mirrors the nested write in Pack; the nested packet is read between the angular
			// velocity and the afterburner value.
			command			= (Command)pr.ReadPacket();
			afterburner		= pr.ReadSingle();
		}
	}

	//--------------------------------------------
	// Add entity packet.
	//--------------------------------------------
    public class ZoneClientAddEntityPacket : ZoneClientUpdateEntityPacket
	{
		/// <summary>
		/// Sent only on creation, ahead of the inherited update fields.
		/// </summary>
		public string entityType;
		public int targetEntityId;      // Entity id of whole-entity target
        public int subTargetId;         // Sub-target id of whole-entity target
		public int ownerEntityId;
		public int team;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessAddEntity(entityId, entityType, position, velocity, angularPos, angularVel, command, afterburner, targetEntityId, subTargetId, ownerEntityId, team);
		}

		/// <summary>
		/// Writes the five creation fields and then calls the base Pack. Moving the base call would
		/// also require moving it in Unpack, or the fields would be read at the wrong offsets.
		/// </summary>
		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.Write(entityType);
			pw.WritePackedInt(targetEntityId);
            pw.WritePackedInt(subTargetId);
			pw.WritePackedInt(ownerEntityId);
			pw.WritePackedInt(team);
			base.Pack(pw);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityType		= pr.ReadString();
			targetEntityId	= pr.ReadPackedInt();
            subTargetId     = pr.ReadPackedInt();
			ownerEntityId	= pr.ReadPackedInt();
			team			= pr.ReadPackedInt();
			// Called last so it reads the update fields that follow the creation fields, matching
			// Pack.
			base.Unpack(pr);
		}
	}

    //--------------------------------------------
    // Entity collision packet.
    //--------------------------------------------
    public class ZoneClientEntityCollisionPacket : ZoneClientPacket
    {
        /// <summary>
        /// Carries the full motion state of both colliding entities, then the contact point and
        /// damage.
        /// </summary>
        public int entityId;
        public Vector3 position;
        public Vector3 velocity;
        public float angularPos;
        public float angularVel;
        public int entityId2;
        public Vector3 position2;
        public Vector3 velocity2;
        public float angularPos2;
        public float angularVel2;
        public Vector3 collidePoint;
        public float collideDamage;

        public override void Execute(ZoneClient client) { client.ProcessEntityCollision(entityId, position, velocity, angularPos, angularVel, entityId2, position2, velocity2, angularPos2, angularVel2, collidePoint, collideDamage); }
        public override void Pack(NetworkPacketWriter pw)
        {
            // Order per entity is id, position, velocity, angular position, angular velocity; the
            // first entity comes before the second.
            pw.WritePackedInt(entityId);
            pw.WriteVector3(position);
            pw.WriteVector3(velocity);
            pw.Write(angularPos);
            pw.Write(angularVel);

            pw.WritePackedInt(entityId2);
            pw.WriteVector3(position2);
            pw.WriteVector3(velocity2);
            pw.Write(angularPos2);
            pw.Write(angularVel2);
            // The contact point and the damage come after both entity states, and Unpack reads
            // them in that order.
            pw.WriteVector3(collidePoint);

            pw.Write(collideDamage);
        }
        public override void Unpack(NetworkPacketReader pr)
        {
            entityId = pr.ReadPackedInt();
            position = pr.ReadVector3();
            velocity = pr.ReadVector3();
            angularPos = pr.ReadSingle();
            angularVel = pr.ReadSingle();
            entityId2 = pr.ReadPackedInt();
            position2 = pr.ReadVector3();
            velocity2 = pr.ReadVector3();
            angularPos2 = pr.ReadSingle();
            angularVel2 = pr.ReadSingle();
            collidePoint = pr.ReadVector3();
            collideDamage = pr.ReadSingle();
        }
    }

	//--------------------------------------------
	// Assign entity to player packet.
	//--------------------------------------------
	public class ZoneClientAssignEntityToPlayerPacket : ZoneClientPacket
	{
		/// <summary>
		/// Byte id as in the add-player packet, paired with a packed-int entity id.
		/// </summary>
		public byte playerId;
		public int  entityId;

		public override void Execute(ZoneClient client)							{ client.ProcessAssignEntityToPlayer(playerId, entityId); }
		public override void Pack(NetworkPacketWriter pw)						{ pw.Write(playerId); pw.WritePackedInt(entityId); }
		public override void Unpack(NetworkPacketReader pr)						{ playerId = pr.ReadByte(); entityId = pr.ReadPackedInt(); }
	}


	//--------------------------------------------
	// Terminate entity packet.
	//--------------------------------------------
	public class ZoneClientTerminateEntityPacket : ZoneClientPacket
	{
		public int  entityId;

		/// <summary>
		/// Only the entity id is sent.
		/// </summary>
		public override void Execute(ZoneClient client)							{ client.ProcessTerminateEntity(entityId); }
		public override void Pack(NetworkPacketWriter pw)						{ pw.WritePackedInt(entityId); }
		public override void Unpack(NetworkPacketReader pr)						{ entityId = pr.ReadPackedInt(); }
	}

	//--------------------------------------------
	// Shield update packet.
	//--------------------------------------------
	public class ZoneClientUpdateShieldPacket : ZoneClientPacket
	{
		public int entityId;
		public int shieldId;
		/// <summary>
		/// Carried on the wire as a packed int.
		/// </summary>
		public Entity.Shield.State shieldState;
		public float shieldRechargeTime;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessUpdateShield(entityId, shieldId, shieldState, shieldRechargeTime);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.WritePackedInt(entityId);
			pw.WritePackedInt(shieldId);
			pw.WritePackedInt((int)shieldState);
			pw.Write(shieldRechargeTime);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId			= pr.ReadPackedInt();
			shieldId			= pr.ReadPackedInt();
			// Any integer read is cast to the enum as is, including values with no named member.
			shieldState			= (Entity.Shield.State)pr.ReadPackedInt();
			shieldRechargeTime	= pr.ReadSingle();
		}
	}
	//--------------------------------------------
	// Engine update packet.
	//--------------------------------------------
	public class ZoneClientUpdateEnginePacket : ZoneClientPacket
	{
		public int entityId;
		public int engineId;
		public Entity.Engine.State engineState;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessUpdateEngine(entityId, engineId, engineState);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.WritePackedInt(entityId);
			pw.WritePackedInt(engineId);
			// Enum state sent as a packed int, cast back in Unpack the same way as the shield
			// state.
			pw.WritePackedInt((int)engineState);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId	= pr.ReadPackedInt();
			engineId	= pr.ReadPackedInt();
			engineState	= (Entity.Engine.State)pr.ReadPackedInt();
		}
	}
	//--------------------------------------------
	// Weapon update packet.
	//--------------------------------------------
	public class ZoneClientUpdateWeaponPacket : ZoneClientPacket
	{
		public int entityId;
		public int weaponId;
		public int weaponTargetId;
		public Entity.Weapon.State weaponState;
		public float weaponReloadTime;
		public int weaponAmmo;
        public int weaponEmitterIndex;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessUpdateWeapon(entityId, weaponId, weaponTargetId, weaponState, weaponReloadTime, weaponAmmo, weaponEmitterIndex);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.WritePackedInt(entityId);
			pw.WritePackedInt(weaponId);
			pw.WritePackedInt(weaponTargetId);
			pw.WritePackedInt((int)weaponState);

			// The reload time is written only in the Reloading state, and Unpack uses the state it
			// has just decoded to decide whether to read it, so both sides agree. Reloading gives
			// four ints, a float and two ints; any other state gives six ints.
			if(weaponState == Entity.Weapon.State.Reloading)
			{
				pw.Write(weaponReloadTime);
			}
			pw.WritePackedInt(weaponAmmo);
            pw.WritePackedInt(weaponEmitterIndex);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId			= pr.ReadPackedInt();
			weaponId			= pr.ReadPackedInt();
			weaponTargetId		= pr.ReadPackedInt();
			weaponState			= (Entity.Weapon.State)pr.ReadPackedInt();

			// When the float is not read, weaponReloadTime keeps its previous value (0 on a fresh
			// packet), and Execute still passes that value on.
			if(weaponState == Entity.Weapon.State.Reloading)
			{
				weaponReloadTime = pr.ReadSingle();
			}
			weaponAmmo = pr.ReadPackedInt();
            // The emitter index is always last, after the ammo count, in both Pack and Unpack.
            weaponEmitterIndex = pr.ReadPackedInt();
		}
	}

	//--------------------------------------------
	// Link update packet.
	//--------------------------------------------
	public class ZoneClientUpdateLinkPacket : ZoneClientPacket
	{
		public int entityId;
		public int linkId;
		public int targetEntityId;
		public int targetLinkId;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessUpdateLink(entityId, linkId, targetEntityId, targetLinkId);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.WritePackedInt(entityId);
			// The target entity and the target link are sent as a pair after the source entity and
			// link.
			pw.WritePackedInt(linkId);
			pw.WritePackedInt(targetEntityId);
			pw.WritePackedInt(targetLinkId);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId		= pr.ReadPackedInt();
			linkId			= pr.ReadPackedInt();
			targetEntityId	= pr.ReadPackedInt();
			targetLinkId	= pr.ReadPackedInt();
		}
	}

	//--------------------------------------------
	// Target update packet.
	//--------------------------------------------
	public class ZoneClientUpdateTargetPacket : ZoneClientPacket
	{
		public int entityId;
		public int targetEntityId;
        public int subTargetId;
		public bool targetLocked;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessUpdateTarget(entityId, targetEntityId, subTargetId, targetLocked);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.WritePackedInt(entityId);
			pw.WritePackedInt(targetEntityId);
            pw.WritePackedInt(subTargetId);
			// The lock flag is written as a boolean after the three packed ints.
			pw.Write(targetLocked);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId		= pr.ReadPackedInt();
			targetEntityId	= pr.ReadPackedInt();
            subTargetId     = pr.ReadPackedInt();
			targetLocked	= pr.ReadBoolean();
		}
	}

	//--------------------------------------------
	// Zone client update hitpoints packet.
	//--------------------------------------------
	public class ZoneClientUpdateHitPointsPacket : ZoneClientPacket
	{
		public int entityId;
		public float hitPoints;
        /// <summary>
        /// Starts as an empty list, so Pack has a list to write even when none was filled in;
        /// Unpack replaces it with the list the reader returns.
        /// </summary>
        public List<float> hpHitPoints = new List<float>();

		public override void Execute(ZoneClient client)							
		{ 
			// Passes the overall hit points and the list as separate values.
			client.ProcessUpdateHitPoints(entityId, hitPoints, hpHitPoints);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.WritePackedInt(entityId);
			pw.Write(hitPoints);
            pw.WriteFloatList(hpHitPoints);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId	= pr.ReadPackedInt();
			hitPoints	= pr.ReadSingle();
            hpHitPoints = pr.ReadFloatList();
		}
	}

	//--------------------------------------------
	// Zone client update energy packet.
	//--------------------------------------------
	public class ZoneClientUpdateEnergyPacket : ZoneClientPacket
	{
		public int entityId;
		public Vector3 currentEnergy;
		/// <summary>
		/// Both vectors are sent after the entity id, current energy first.
		/// </summary>
		public Vector3 energyDistribution;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessUpdateEnergy(entityId, currentEnergy, energyDistribution);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.WritePackedInt(entityId);
			pw.WriteVector3(currentEnergy);
			pw.WriteVector3(energyDistribution);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId			= pr.ReadPackedInt();
			currentEnergy		= pr.ReadVector3();
			energyDistribution	= pr.ReadVector3();
		}
	}

	//--------------------------------------------
	// Zone client update waypoint packet.
	//--------------------------------------------
	public class ZoneClientUpdateWaypointPacket : ZoneClientPacket
	{
		public int entityId;
		public int waypointEntityId;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessUpdateWaypoint(entityId, waypointEntityId);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.WritePackedInt(entityId);
			// Only the two ids are sent.
			pw.WritePackedInt(waypointEntityId);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId			= pr.ReadPackedInt();
			waypointEntityId	= pr.ReadPackedInt();
		}
	}

	//--------------------------------------------
	// Zone client update parent packet.
	//--------------------------------------------
	public class ZoneClientUpdateParentPacket : ZoneClientPacket
	{
		public int entityId;
		public int parentEntityId;
		/// <summary>
		/// Position relative to the parent entity, sent after the parent id.
		/// </summary>
		public Vector3 parentRelativePos;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessUpdateParent(entityId, parentEntityId, parentRelativePos);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.WritePackedInt(entityId);
			pw.WritePackedInt(parentEntityId);
			pw.WriteVector3(parentRelativePos);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId			= pr.ReadPackedInt();
			parentEntityId		= pr.ReadPackedInt();
			parentRelativePos	= pr.ReadVector3();
		}
	}

	//--------------------------------------------
	// Zone client update leader packet.
	//--------------------------------------------
    public class ZoneClientUpdateLeaderPacket : ZoneClientPacket
	{
        public int entityId;
        public int leaderEntityId;

        public override void Execute(ZoneClient client)
		{ 
			client.ProcessUpdateLeader(entityId, leaderEntityId);
		}

        public override void Pack(NetworkPacketWriter pw)
		{ 
			pw.WritePackedInt(entityId);
			// The entity id comes first, then the leader's id; Unpack reads them in that order.
			pw.WritePackedInt(leaderEntityId);
		}
        public override void Unpack(NetworkPacketReader pr)
		{ 
			entityId			= pr.ReadPackedInt();
			leaderEntityId		= pr.ReadPackedInt();
		}
    }

	//--------------------------------------------
	// Zone client update launch/land packet.
	//--------------------------------------------
	public class ZoneClientUpdateLaunchLandPacket : ZoneClientPacket
	{
		public int entityId;
		/// <summary>
		/// Id of the entity involved in the launch or landing, sent after the entity's own id.
		/// </summary>
		public int launchLandHostEntityId;

		public override void Execute(ZoneClient client)							
		{ 
			client.ProcessUpdateLaunchLand(entityId, launchLandHostEntityId);
		}

		public override void Pack(NetworkPacketWriter pw)						
		{ 
			pw.WritePackedInt(entityId);
			pw.WritePackedInt(launchLandHostEntityId);
		}
		public override void Unpack(NetworkPacketReader pr)						
		{ 
			entityId				= pr.ReadPackedInt();
			launchLandHostEntityId	= pr.ReadPackedInt();
		}
	}
}
