////////////////////////////////////////////////////////////////////////////////
// Lotus

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{

#region ZoneServerPacket
/// <summary>
/// Execute, Pack and Unpack are all empty here, so a subclass that overrides none of them sends no
/// bytes and does nothing when executed; subclasses with fields override Pack and Unpack as a
/// mirrored pair.
/// </summary>
public class ZoneServerPacket : NetworkPacket
{
	public virtual void Execute(ZoneServer server)
	{
	}

	public override void Pack(NetworkPacketWriter pw)
	{
	}

	public override void Unpack(NetworkPacketReader pr)
	{
	}
}
#endregion

#region ZoneServerUpdatePacket
/// <summary>
/// Overrides only Execute: gameTime is never written or read, so an instance rebuilt by Unpack
/// keeps gameTime null and passes null to ZoneServer.Update. A set value reaches Update only when
/// the instance whose field was set is itself executed.
/// </summary>
public class ZoneServerUpdatePacket : ZoneServerPacket
{
	public GameTime	gameTime;

	public override void Execute(ZoneServer server)
	{
		server.Update(gameTime);
	}
}
#endregion

#region ZoneServerCommandPacket
public class ZoneServerCommandPacket : ZoneServerPacket
{
	public int		entityId;
	public Command	command;

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.WritePackedInt(entityId);
		pw.WritePacket(command);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		entityId = pr.ReadPackedInt();
		// The nested packet is cast to Command; a packet of another type would throw
		// InvalidCastException here.
		command = (Command) pr.ReadPacket();
	}

	public override void Execute(ZoneServer server)
	{
		server.ProcessCommand(entityId, command);
	}
}
#endregion

#region ZoneServerSetTargetPacket
public class ZoneServerSetTargetPacket : ZoneServerPacket
{
	public int		entityId;
	public int		targetEntityId;
	public int		subTargetId;

	public override void Pack(NetworkPacketWriter pw)
	{
		// Three packed ints in the fixed order entity, target, sub-target; Unpack must read them
		// in that order or the ids trade places.
		pw.WritePackedInt(entityId);
		pw.WritePackedInt(targetEntityId);
		pw.WritePackedInt(subTargetId);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		entityId = pr.ReadPackedInt();
		targetEntityId = pr.ReadPackedInt();
		subTargetId = pr.ReadPackedInt();
	}

	public override void Execute(ZoneServer server)
	{
		server.EntitySetTarget(entityId, targetEntityId, subTargetId);
	}
}
#endregion

#region ZoneServerSetWaypointPacket
public class ZoneServerSetWaypointPacket : ZoneServerPacket
{
	public int	entityId;
	public int	waypointEntityId;

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.WritePackedInt(entityId);
		pw.WritePackedInt(waypointEntityId);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		entityId = pr.ReadPackedInt();
		waypointEntityId = pr.ReadPackedInt();
	}

	public override void Execute(ZoneServer server)
	{
		server.ProcessSetWaypoint(entityId, waypointEntityId);
	}
}
#endregion

#region ZoneServerWeaponTriggerPacket
public class ZoneServerWeaponTriggerPacket : ZoneServerPacket
{
	public int			entityId;
	public List<bool>	trigger = new List<bool>();

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.WritePackedInt(entityId);
		pw.WriteBoolList(trigger);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		entityId = pr.ReadPackedInt();
		// Replaces the initial list with the one ReadBoolList returns.
		trigger = pr.ReadBoolList();
	}

	public override void Execute(ZoneServer server)
	{
		// List.ToArray copies the flags into a new array, so ProcessWeaponTrigger gets a snapshot
		// that later edits to trigger do not change.
		server.ProcessWeaponTrigger(entityId, trigger.ToArray());
	}
}
#endregion

#region ZoneServerSetEnergyDistributionPacket
public class ZoneServerSetEnergyDistributionPacket : ZoneServerPacket
{
	public int		entityId;
	public Vector3	energyDistribution;

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.WritePackedInt(entityId);
		// WriteVector3 pairs with ReadVector3 below; the vector is handed to
		// ProcessSetEnergyDistribution as received.
		pw.WriteVector3(energyDistribution);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		entityId = pr.ReadPackedInt();
		energyDistribution = pr.ReadVector3();
	}

	public override void Execute(ZoneServer server)
	{
		server.ProcessSetEnergyDistribution(entityId, energyDistribution);
	}
}
#endregion

#region ZoneServerAfterburnerPacket
public class ZoneServerAfterburnerPacket : ZoneServerPacket
{
	public int		entityId;
	public float	afterburner;

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.WritePackedInt(entityId);
		// afterburner is a float written with Write(float) and read back with ReadSingle.
		pw.Write(afterburner);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		entityId = pr.ReadPackedInt();
		afterburner = pr.ReadSingle();
	}

	public override void Execute(ZoneServer server)
	{
		server.ProcessAfterburner(entityId, afterburner);
	}
}
#endregion

#region ZoneServerDebugCommandPacket
public class ZoneServerDebugCommandPacket : ZoneServerPacket
{
	public int		entityId;
	public string	debugCommand;

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.WritePackedInt(entityId);
		pw.Write(debugCommand);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		entityId = pr.ReadPackedInt();
		debugCommand = pr.ReadString();
	}

	public override void Execute(ZoneServer server)
	{
		// The command text is passed on as received; this packet does no parsing of it.
		server.ProcessDebugCommand(entityId, debugCommand);
	}
}
#endregion

#region ZoneServerNextStatePacket
public class ZoneServerNextStatePacket : ZoneServerPacket
{
	public ZoneState state;

	public override void Execute(ZoneServer server)
	{
		server.ProcessNextState(state);
	}

	public override void Pack(NetworkPacketWriter pw)
	{
		// As in ZoneClientUpdateStatePacket, the state travels as an Int32 cast from and back to
		// ZoneState, so the numbering must match on both ends; here it is executed on the server
		// through ProcessNextState.
		pw.Write((int) state);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		state = (ZoneState) pr.ReadInt32();
	}
}
#endregion

}

////////////////////////////////////////////////////////////////////////////////
// End of File
